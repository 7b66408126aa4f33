/*
 * Event data for DefaultCore's events: StartWorking and PluginNotify carry a message, while
 * PluginsLoaded and WorkFinished carry nothing.
 */
using System;

namespace BravatoHelper.Core
{
    public class PluginsLoadedEventArgs : EventArgs
    {
    }

    public class StartWorkingEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class WorkFinishedEventArgs : EventArgs
    {
    }

    public class PluginNotificationEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
