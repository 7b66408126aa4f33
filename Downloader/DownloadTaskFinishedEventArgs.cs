using System;

namespace Downloader
{
    /// <summary>
    /// Tells whether the finished download task got all its files, each checked.
    /// </summary>
    public class DownloadTaskFinishedEventArgs : EventArgs
    {
        public bool Succeed { get; set; }

        public DownloadTaskFinishedEventArgs()
        {
        }
    }
}
