// Stand-in for the phone SDK's error and WP8 isolated-store types (Microsoft.SmartDevice.Connectivity),
// which no registry serves. A store is the "IsolatedStore" folder of an app's folder on the stand-in phone.
using System;
using System.IO;

namespace Microsoft.SmartDevice.Connectivity
{
    public class SmartDeviceException : Exception
    {
        public SmartDeviceException(string message)
            : base(message)
        {
        }
    }

    public class RemoteIsolatedStorageFile
    {
        internal readonly string Root;

        internal RemoteIsolatedStorageFile(string root)
        {
            this.Root = root;
        }

        /// <summary>A device path ("\Shared\a.txt", "Shared/a.txt", "") as a path under the store folder.</summary>
        internal string Map(string devicePath)
        {
            string path = this.Root;
            foreach (string part in devicePath.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
                path = Path.Combine(path, part);
            return path;
        }

        public void DeleteFile(string deviceFile)
        {
            string path = this.Map(deviceFile);
            if (!File.Exists(path))
                throw new SmartDeviceException("File not found: " + deviceFile);
            File.Delete(path);
        }
    }
}
