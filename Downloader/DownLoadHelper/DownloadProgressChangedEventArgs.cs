/*
 * Carries one download progress snapshot (bytes received, expected total and a speed figure) as
 * event data; each value is fixed once the constructor sets it, because every setter is private.
 */
using System;
using System.Runtime.CompilerServices;

namespace Downloader.DownLoadHelper
{
    public class DownloadProgressChangedEventArgs : EventArgs
    {
        private long _receivedSize;
        private long _totalSize;
        private int _downloadSpeed;

        public long ReceivedSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _receivedSize; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { _receivedSize = value; }
        }

        public long TotalSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _totalSize; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { _totalSize = value; }
        }

        /// <summary>
        /// The speed is an int while both sizes are long, so the caller must fit it within int
        /// range before constructing.
        /// </summary>
        public int DownloadSpeed
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _downloadSpeed; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { _downloadSpeed = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DownloadProgressChangedEventArgs(long receivedSize, long totalSize, int downloadSpeed) 
        {
            // The values are stored without checks, so a zero total or a received size above the
            // total reaches handlers unchanged, and any percentage they compute must guard against
            // dividing by zero.
            ReceivedSize = receivedSize;
            TotalSize = totalSize;
            DownloadSpeed = downloadSpeed;
        }
    }
}
