namespace SDKDownloader.Pages
{
    /// <summary>
    /// 下载并安装 SDK 7.1
    /// </summary>
    public class DownloadSDK7 : DownLoadDotNet
    {
        public DownloadSDK7()
            : base("7.1")
        {
        }
    }
}
