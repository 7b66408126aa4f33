/*
 * Tests whether a file exists, taking from the base class either a plain path or a special folder
 * name and a relative path separated by "<".
 */
using System;
using System.IO;
using System.Xml;
using BravatoHelper.Core.Logger;

namespace BravatoHelper.Requirement.Requirement
{
  public class FileRequirement : BravatoHelper.Requirement.Requirement.RequirementBase
  {
    #region méthodes

    public FileRequirement(System.Xml.XmlNode node): base(node)
    {
    }
    /// <summary>
    /// Implementaion de la vérification du fichier
    /// </summary>
    public override bool Check()
    {
      string filePath;

      if (_valueToCheck.Contains(@"<"))
      {
        string[] splitTab = _valueToCheck.Split(new string[] { @"<" }, StringSplitOptions.RemoveEmptyEntries);
        // For example "Desktop<a.txt" gives the desktop folder path combined with a.txt; an
        // unknown folder name makes Enum.Parse throw.
        filePath = Path.Combine(Environment.GetFolderPath((Environment.SpecialFolder)Enum.Parse(typeof(Environment.SpecialFolder), splitTab[0])), splitTab[1]);
      }
      else {
        filePath = _valueToCheck;
      }
      return File.Exists(filePath);
    }
    #endregion
  }
}
