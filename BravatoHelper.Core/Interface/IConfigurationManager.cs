/*
 * Settings contract: core settings are found by key alone, plug-in settings by plug-in, section
 * and key. Each read takes a default for when nothing is stored, and ConfigurationChanged tells
 * listeners which key was set.
 */
using System;

namespace BravatoHelper.Core.Interface
{
    public delegate void ConfigurationChangedHandler(object sender, ConfigurationChangedEventArgs e);

    public class ConfigurationChangedEventArgs : EventArgs
    {
        public string Key { get; set; }
    }

    /// <summary>
    /// The settings of the core and the plug-ins.
    /// </summary>
    public interface IConfigurationManager
    {
        event ConfigurationChangedHandler ConfigurationChanged;

        T GetPluginConfiguration<T>(string plugin, string section, string key, T defaultValue);

        T GetPluginConfiguration<T>(string key, T defaultValue);

        void SetPluginConfiguration<T>(string plugin, string section, string key, T value);

        T GetCoreConfiguration<T>(string key, T defaultValue);

        void SetCoreConfiguration<T>(string key, T value);
    }
}
