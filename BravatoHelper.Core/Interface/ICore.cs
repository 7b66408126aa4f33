using System;
using System.Collections.Generic;
using BravatoHelper.Core.Helper;
using BravatoHelper.Core.Model;

namespace BravatoHelper.Core.Interface
{
    /// <summary>
    /// The host's core: loads the plug-ins and carries services and notifications between them.
    /// </summary>
    public interface ICore
    {
        event EventHandler<PluginsLoadedEventArgs> PluginsLoaded;

        event EventHandler<StartWorkingEventArgs> StartWorking;

        event EventHandler<WorkFinishedEventArgs> WorkFinished;

        event EventHandler<PluginNotificationEventArgs> PluginNotify;

        event EventHandler PluginAndLibDownloaded;

        /// <summary>
        /// The notifications in BBCode.
        /// </summary>
        List<string> Notifications { get; }

        List<LinkGroup> LinkGroups { get; }

        List<Link> ConfigurationPages { get; }

        Uri DefaultLink { get; }

        Encrypter Encrypter { get; }

        void LoadPlugins();

        void LoadPluginsFromList();

        void UnloadPlugins();

        void LoadNotifications();

        SerializableDictionary<string, string> GetPluginResult(string serviceName, ServiceArg arg);

        SerializableDictionary<string, string> MakeServicesResult(bool succeed, string message, SerializableDictionary<string, string> data);

        void SendNotification(object sender, string message);

        /// <summary>
        /// Tells whether the file's MD5 is the one expected.
        /// </summary>
        bool HashCheck(string filePath, string md5);
    }
}
