using System;
using System.IO;
using System.Windows.Media.Imaging;
using Microsoft.SmartDevice.Connectivity.Interface;

namespace TorriVex.ViewsModel
{
    /// <summary>
    /// One file or folder of an app's isolated store, as listed in the file grid. FileName is its
    /// path from the store root, ISOFile the store it belongs to.
    /// </summary>
    public class WPAppFiles
    {
        public string FileName { get; set; }

        /// <summary>KB, 0 for folders.</summary>
        public double FileSize { get; set; }

        public BitmapImage FileIco { get; set; }

        public DateTime LastAccessTime { get; set; }

        public FileAttributes FileAttributes { get; set; }

        public string FileType { get; set; }

        public bool IsDirectory { get; set; }

        public bool CanLoad { get; set; }

        public IRemoteIsolatedStorageFile ISOFile { get; set; }
    }
}
