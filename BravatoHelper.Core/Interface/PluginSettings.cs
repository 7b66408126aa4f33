namespace BravatoHelper.Core.Interface
{
    /// <summary>
    /// Setting keys the plug-ins share.
    /// </summary>
    public static class PluginSettings
    {
        public const string ExtractIconFilePath = "ExtractIconFilePath";

        public const string PluginWorkingFolder = "PluginWorkingFolder";
    }
}
