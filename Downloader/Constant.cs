namespace Downloader
{
    public static class Constant
    {
        /// <summary>
        /// Separates the entries of a file list; each entry is "url|60|md5" or "path|60|md5".
        /// </summary>
        public const string URL_SPLITER = "|70|";
    }
}
