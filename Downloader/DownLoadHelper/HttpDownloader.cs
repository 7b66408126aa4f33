using System;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace Downloader.DownLoadHelper
{
    /// <summary>
    /// Downloads one file over HTTP into its local file, from StartPoint on.
    /// </summary>
    public class HttpDownloader : IDownloader
    {
        public Uri Url { get; private set; }

        public ICredentials Credentials { get; private set; }

        public IWebProxy Proxy { get; private set; }

        public bool IsRangeSupported { get; set; }

        public long TotalSize { get; set; }

        public long StartPoint { get; set; }

        public long EndPoint { get; set; }

        public string DownloadPath { get; private set; }

        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;

        public HttpDownloader(Uri url, IWebProxy proxy)
        {
            this.Url = url;
            this.Proxy = proxy;
            this.StartPoint = 0;
            this.EndPoint = long.MaxValue;
        }

        /// <summary>
        /// Done once per file: reads the size from the server, then creates the local file in the
        /// folder, named by the server's ETag or else by the URL.
        /// </summary>
        public void Check(string folder, object fileLocker)
        {
            string realFileName = DownloaderHelper.CheckUrl(this);
            if (realFileName == string.Empty)
            {
                realFileName = Path.GetFileName(Uri.UnescapeDataString(this.Url.AbsolutePath));
            }
            Directory.CreateDirectory(folder);
            this.DownloadPath = Path.Combine(folder, realFileName);
            DownloaderHelper.CheckFileOrCreateFile(this, fileLocker);
        }

        /// <summary>
        /// Writes the body into the file at its offset until the end or until cancelled; true when
        /// the whole file is written. A server without ranges sends the whole body again.
        /// </summary>
        public bool Download(Func<bool> cancelled)
        {
            HttpWebRequest request = DownloaderHelper.InitializeHttpWebRequest(this);
            if (!this.IsRangeSupported)
            {
                this.StartPoint = 0;
            }
            else if (this.StartPoint > 0)
            {
                request.AddRange(this.StartPoint);
            }

            using (WebResponse response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            using (FileStream fs = new FileStream(this.DownloadPath, FileMode.Open, FileAccess.Write, FileShare.Read))
            {
                fs.Seek(this.StartPoint, SeekOrigin.Begin);
                byte[] buffer = new byte[4096];
                long startedAt = this.StartPoint;
                Stopwatch watch = Stopwatch.StartNew();
                int length;
                while (!cancelled() && (length = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    fs.Write(buffer, 0, length);
                    this.StartPoint += length;
                    var handler = this.DownloadProgressChanged;
                    if (handler != null)
                    {
                        int speed = (int)((this.StartPoint - startedAt) * 1000 / (watch.ElapsedMilliseconds + 1));
                        handler(this, new DownloadProgressChangedEventArgs(this.StartPoint, this.TotalSize, speed));
                    }
                }
            }

            if (this.StartPoint < this.TotalSize && !cancelled())
            {
                throw new ApplicationException("【服务端连接中断！】");
            }
            return this.StartPoint >= this.TotalSize;
        }
    }
}
