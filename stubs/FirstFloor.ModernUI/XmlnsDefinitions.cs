// Stand-in for the customised Modern UI library's XML namespace mapping: the views' `mui:` prefix
// (http://firstfloorsoftware.com/ModernUI) reaches the controls namespace.

using System.Windows.Markup;

[assembly: XmlnsDefinition("http://firstfloorsoftware.com/ModernUI", "FirstFloor.ModernUI.Windows.Controls")]
