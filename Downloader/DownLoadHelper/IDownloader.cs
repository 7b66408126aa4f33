using System;
using System.Net;

namespace Downloader.DownLoadHelper
{
    /// <summary>
    /// What DownloaderHelper reads and sets while it checks a URL and its local file.
    /// </summary>
    public interface IDownloader
    {
        Uri Url { get; }

        ICredentials Credentials { get; }

        IWebProxy Proxy { get; }

        bool IsRangeSupported { get; set; }

        long TotalSize { get; set; }

        long StartPoint { get; set; }

        long EndPoint { get; set; }

        string DownloadPath { get; }
    }
}
