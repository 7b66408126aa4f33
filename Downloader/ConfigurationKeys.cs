namespace Downloader
{
    /// <summary>
    /// The plug-in, section and key RomDownloadConfig saves the download folder under.
    /// </summary>
    public static class ConfigurationKeys
    {
        public const string DownloadConfigurationKey = "RomDownloadConfig";
        public const string DownloadPathConfigurationKey = "Download";
        public const string DownloadConfigurationPath = "DownloadPath";
    }
}
