namespace SDKDownloader.Pages
{
    /// <summary>
    /// 下载并安装 SDK 8.0
    /// </summary>
    public class DownloadSDK8 : DownLoadDotNet
    {
        public DownloadSDK8()
            : base("8.0")
        {
        }
    }
}
