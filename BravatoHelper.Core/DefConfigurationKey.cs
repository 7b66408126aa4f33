namespace BravatoHelper.Core
{
    /// <summary>
    /// Keys and default values of the core's settings.
    /// </summary>
    public static class DefConfigurationKey
    {
        public const string D_isTipShow = "ShowNotifications";

        public const string D_UpdateForceUrl = "http://onlinedownload2.com/";

        public const string P_elementColor = "ElementColor";

        public const string P_elementColorDefValue = "27,161,226";
    }
}
