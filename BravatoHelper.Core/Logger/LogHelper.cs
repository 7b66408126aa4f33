using System;
using System.IO;
using log4net;
using log4net.Config;

namespace BravatoHelper.Core.Logger
{
    /// <summary>
    /// The log set-up the core and the plug-ins log through: log4net, configured once from the
    /// log4net.config file beside the exe.
    /// </summary>
    public static class LogHelper
    {
        public const string ConfigFile = "log4net.config";

        static LogHelper()
        {
            FileInfo file = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigFile));
            if (file.Exists)
            {
                XmlConfigurator.Configure(file);
            }
        }

        public static ILog GetLogger(Type type)
        {
            return LogManager.GetLogger(type);
        }
    }
}
