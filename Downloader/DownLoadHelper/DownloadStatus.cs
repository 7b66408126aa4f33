/*
 * States of a DownloadTask. Pausing lasts from a Pause request until the worker actually stops.
 */
namespace Downloader.DownLoadHelper
{
    public enum DownloadStatus
    {
        Waiting,
        Downloading,
        Pausing,
        Paused,
        Completed,
        Canceled
    }
}
