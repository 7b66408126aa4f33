/*
 * Implements the action interface with a settable XML node and a DoAction method whose empty body
 * does nothing.
 */
using System;
using System.Xml;
using BravatoHelper.Core.Helper;
using BravatoHelper.Core.Logger;

namespace BravatoHelper.Requirement.Action
{
  public class ActionBase : Core.Interface.IAction
  {
    #region Propriétés
    public System.Xml.XmlNode ActioNode { get; set; }
    #endregion

    #region Méthodes
    public void DoAction()
    {

    }

    public ActionBase()
    {
      // vide
    }

    #endregion    
  }
}
