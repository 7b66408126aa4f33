using System;
using System.IO;
using System.Xml;
using BravatoHelper.Requirement.Requirement;
using Xunit;

namespace BravatoHelper.Tests
{
    public class RequirementTests
    {
        private static FileRequirement Make(string value)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<Requirement />");
            // A null value leaves the attribute off entirely, which the construction-failure test
            // relies on.
            if (value != null)
            {
                XmlAttribute attribute = doc.CreateAttribute("Value");
                attribute.Value = value;
                doc.DocumentElement.Attributes.Append(attribute);
            }

            return new FileRequirement(doc.DocumentElement);
        }

        [Fact]
        public void PlainPathExistsOrNot()
        {
            // GetTempFileName creates an empty file, so the first Check sees an existing path.
            string file = Path.GetTempFileName();
            Assert.True(Make(file).Check());
            File.Delete(file);
            Assert.False(Make(file).Check());
        }

        [Fact]
        public void SpecialFolderValueResolvesUnderTheFolder()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // The folder is made in case it does not yet exist on the test machine.
            Directory.CreateDirectory(folder);
            string name = Guid.NewGuid() + ".txt";
            File.WriteAllText(Path.Combine(folder, name), "");
            Assert.True(Make("LocalApplicationData<" + name).Check());
            File.Delete(Path.Combine(folder, name));
        }

        [Fact]
        public void UnknownFolderNameThrows()
        {
            // "NoSuchFolder" is not an Environment.SpecialFolder member, and the error surfaces
            // from Check, not construction.
            Assert.Throws<ArgumentException>(() => Make("NoSuchFolder<a.txt").Check());
        }

        [Fact]
        public void NodeWithoutValueThrowsAtConstruction()
        {
            // Construction itself throws when Value is absent.
            Assert.Throws<NullReferenceException>(() => Make(null));
        }
    }
}
