/*
 * Keeps every setting as an element under one Configuration root in an XML file. Core settings are
 * Core elements with a Key; plug-in settings are Plugin elements with Name, Section and Key; each
 * holds its text in Value. Reads use the document loaded by the constructor, while each write
 * reloads the file, changes one element, saves it and then raises ConfigurationChanged. All
 * instances in the process share one lock, so separate instances on the same file never read or
 * save it at the same moment.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BravatoHelper.Core.Interface;

namespace BravatoHelper.Core.Services
{
    /// <summary>
    /// Every setting of the core and the plug-ins, in one XML file beside the exe.
    /// </summary>
    public class ConfigurationManager : IConfigurationManager
    {
        public const string FileName = "Configuration.xml";

        /// <summary>
        /// Static, so every instance is kept out while any other reads or saves.
        /// </summary>
        private static readonly object FileLock = new object();

        private readonly string filePath;

        /// <summary>
        /// Loaded at construction and replaced on each Set. Get reads only this copy, so a value
        /// another instance saves later is seen here only after this instance's own next Set.
        /// </summary>
        private XDocument document;

        public event ConfigurationChangedHandler ConfigurationChanged;

        public ConfigurationManager()
        {
            this.filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);
            lock (FileLock)
            {
                this.document = this.Read();
            }
        }

        public T GetPluginConfiguration<T>(string plugin, string section, string key, T defaultValue)
        {
            return this.Get(plugin, section, key, defaultValue);
        }

        /// <summary>
        /// A plug-in setting under no plug-in and no section.
        /// </summary>
        public T GetPluginConfiguration<T>(string key, T defaultValue)
        {
            // Empty strings, not null, so this searches the Plugin elements whose Name and Section
            // are empty, as written by SetPluginConfiguration(string.Empty, string.Empty, key,
            // value).
            return this.Get(string.Empty, string.Empty, key, defaultValue);
        }

        public void SetPluginConfiguration<T>(string plugin, string section, string key, T value)
        {
            this.Set(plugin, section, key, value);
        }

        public T GetCoreConfiguration<T>(string key, T defaultValue)
        {
            return this.Get(null, null, key, defaultValue);
        }

        public void SetCoreConfiguration<T>(string key, T value)
        {
            this.Set(null, null, key, value);
        }

        private XDocument Read()
        {
            // A missing file gives an empty Configuration root and is created only by the first
            // Save in Set.
            return File.Exists(this.filePath) ? XDocument.Load(this.filePath) : new XDocument(new XElement("Configuration"));
        }

        /// <summary>
        /// Core settings are Core elements, plug-in settings Plugin elements.
        /// </summary>
        private XElement Find(string plugin, string section, string key)
        {
            // Core elements have no Name or Section attributes, so the null plugin and section
            // passed for core settings match those missing attributes. Matching is exact and
            // case-sensitive, and the first match wins if the file holds duplicates.
            return this.document.Root.Elements(plugin == null ? "Core" : "Plugin").FirstOrDefault(e =>
                (string)e.Attribute("Name") == plugin && (string)e.Attribute("Section") == section && (string)e.Attribute("Key") == key);
        }

        private T Get<T>(string plugin, string section, string key, T defaultValue)
        {
            XElement element;
            lock (FileLock)
            {
                element = this.Find(plugin, section, key);
            }

            // The stored text is converted with the invariant culture, so 1.5 reads back as a
            // double under any system locale. Text that does not fit T throws instead of returning
            // the default.
            return element == null ? defaultValue : (T)Convert.ChangeType(element.Attribute("Value").Value, typeof(T), CultureInfo.InvariantCulture);
        }

        private void Set<T>(string plugin, string section, string key, T value)
        {
            lock (FileLock)
            {
                // Read again, so what other instances saved meanwhile is kept.
                this.document = this.Read();
                XElement element = this.Find(plugin, section, key);
                if (element == null)
                {
                    element = plugin == null
                        ? new XElement("Core", new XAttribute("Key", key))
                        : new XElement("Plugin", new XAttribute("Name", plugin), new XAttribute("Section", section), new XAttribute("Key", key));
                    this.document.Root.Add(element);
                }

                // Written with the invariant culture, so Get reads it back the same way.
                element.SetAttributeValue("Value", Convert.ToString(value, CultureInfo.InvariantCulture));
                this.document.Save(this.filePath);
            }

            // Raised outside the lock and carrying only the key; handlers read the new value back
            // themselves.
            if (this.ConfigurationChanged != null)
            {
                this.ConfigurationChanged(this, new ConfigurationChangedEventArgs { Key = key });
            }
        }
    }
}
