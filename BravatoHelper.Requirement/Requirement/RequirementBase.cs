using System.Xml;
using BravatoHelper.Core.Logger;

namespace BravatoHelper.Requirement.Requirement
{
  public abstract class RequirementBase : Core.Interface.IRequirement
  {

    #region Propriétés
    private System.Xml.XmlNode _requirementNode;

    /// <summary>
    /// Permet de récupérer la noeud XML de la requirement
    /// </summary>
    public System.Xml.XmlNode RequirementNode
    {
      private get { return _requirementNode; }
      set
      {
        // Init runs only when the node changes, so a null node never triggers it and leaves
        // _valueToCheck null.
        if (value != _requirementNode)
        {
          _requirementNode = value;
          Init();
        }
      }
    }
    protected string _valueToCheck;
    #endregion


    #region méthodes
    /// <summary>
    /// Constructeur de la classe
    /// </summary>
    protected RequirementBase(System.Xml.XmlNode node)
    {
      // Runs Init inside the base constructor, before any derived constructor body.
      RequirementNode = node;
    }

    private void Init()
    {
      // Throws if the node lacks this attribute.
      _valueToCheck = RequirementNode.Attributes[BravatoHelper.Core.Common.Constants.IndexOfValueCheck].Value;
    }

    /// <summary>
    /// Permet de vérifier la requirement
    /// </summary>
    public abstract bool Check();
    #endregion

  }
}
