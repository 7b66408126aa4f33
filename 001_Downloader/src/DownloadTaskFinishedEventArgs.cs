using System;

namespace Downloader
{
    /// <summary>
    /// Carries no data; raising it only signals a finished download task.
    /// </summary>
    public class DownloadTaskFinishedEventArgs : EventArgs
    {
        public DownloadTaskFinishedEventArgs()
        {
        }
    }
}
