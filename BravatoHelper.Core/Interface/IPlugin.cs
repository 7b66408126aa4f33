namespace BravatoHelper.Core.Interface
{
    /// <summary>
    /// A plug-in the host loads: the core hands it its services, settings and logger, then starts it.
    /// </summary>
    public interface IPlugin
    {
        ICore CoreServices { get; set; }

        IConfigurationManager ConfigurationManager { get; set; }

        log4net.ILog Logger { get; set; }

        void Start();

        void End();
    }
}
