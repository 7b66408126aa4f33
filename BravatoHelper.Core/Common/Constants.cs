namespace BravatoHelper.Core.Common
{
    public static class Constants
    {
        /// <summary>
        /// The attribute of a requirement node that holds the value to check.
        /// </summary>
        public const string IndexOfValueCheck = "Value";
    }
}
