// Stand-in for the phone SDK's objects behind the device interfaces (Microsoft.SmartDevice.Connectivity.Wrapper),
// which no registry serves. A device folder holds "SystemInfo.txt" (Key=Value lines: OSMajor, OSMinor,
// OSBuildNo, AvailPhys, TotalPhys, ProcessorArchitecture, NumberOfProcessors) and one folder per installed
// app, named by its product id, holding "Package.xap", the "IsolatedStore" folder and, while it runs, "Running".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SmartDevice.Connectivity.Interface;

namespace Microsoft.SmartDevice.Connectivity.Wrapper
{
    internal class DeviceObject : IDevice
    {
        private readonly string folder;
        private bool connected = true;

        internal DeviceObject(string folder)
        {
            this.folder = folder;
        }

        public void Activate()
        {
            // This stub connects nothing: Activate only throws when Disconnect was called before
            // or the device folder is gone, whereas the SDK's Activate opens the connection to the
            // phone.
            if (!this.connected || !Directory.Exists(this.folder))
                throw new SmartDeviceException("Device is not connected: " + Path.GetFileName(this.folder));
        }

        public void Disconnect()
        {
            this.connected = false;
        }

        public bool IsApplicationInstalled(Guid productId)
        {
            return Directory.Exists(Path.Combine(this.folder, productId.ToString()));
        }

        public IRemoteApplication GetApplication(Guid productId)
        {
            if (!this.IsApplicationInstalled(productId))
                throw new SmartDeviceException("Application not installed: " + productId);
            return new RemoteApplicationObject(Path.Combine(this.folder, productId.ToString()), productId);
        }

        /// <summary>
        /// instanceId, genre and iconPath are ignored here and only the package is copied into a
        /// new app folder, unlike the SDK, which hands them to the phone when installing.
        /// </summary>
        public IRemoteApplication InstallApplication(Guid productId, Guid instanceId, string genre, string iconPath, string xapPackage)
        {
            if (this.IsApplicationInstalled(productId))
                throw new SmartDeviceException("Application already installed: " + productId);
            string appFolder = Path.Combine(this.folder, productId.ToString());
            Directory.CreateDirectory(Path.Combine(appFolder, "IsolatedStore"));
            File.Copy(xapPackage, Path.Combine(appFolder, "Package.xap"));
            return new RemoteApplicationObject(appFolder, productId);
        }

        public List<IRemoteApplication> GetInstalledApplications()
        {
            var apps = new List<IRemoteApplication>();
            foreach (string appFolder in Directory.GetDirectories(this.folder))
            {
                Guid productId;
                if (Guid.TryParse(Path.GetFileName(appFolder), out productId))
                    apps.Add(new RemoteApplicationObject(appFolder, productId));
            }
            return apps;
        }

        public ISystemInfo GetSystemInfo()
        {
            string file = Path.Combine(this.folder, "SystemInfo.txt");
            if (!File.Exists(file))
                throw new SmartDeviceException("No system information on " + Path.GetFileName(this.folder));
            return new SystemInfoObject(File.ReadAllLines(file).Where(l => l.Contains("="))
                .ToDictionary(l => l.Substring(0, l.IndexOf('=')).Trim(), l => l.Substring(l.IndexOf('=') + 1).Trim()));
        }
    }

    internal class SystemInfoObject : ISystemInfo
    {
        private readonly Dictionary<string, string> values;

        internal SystemInfoObject(Dictionary<string, string> values)
        {
            this.values = values;
        }

        private string Get(string key)
        {
            string value;
            return this.values.TryGetValue(key, out value) ? value : "0";
        }

        public int OSMajor { get { return int.Parse(this.Get("OSMajor")); } }
        public int OSMinor { get { return int.Parse(this.Get("OSMinor")); } }
        public int OSBuildNo { get { return int.Parse(this.Get("OSBuildNo")); } }
        public long AvailPhys { get { return long.Parse(this.Get("AvailPhys")); } }
        public long TotalPhys { get { return long.Parse(this.Get("TotalPhys")); } }
        public string ProcessorArchitecture { get { return this.Get("ProcessorArchitecture"); } }
        public int NumberOfProcessors { get { return int.Parse(this.Get("NumberOfProcessors")); } }
    }

    internal class RemoteApplicationObject : IRemoteApplication
    {
        private readonly string folder;

        internal RemoteApplicationObject(string folder, Guid productId)
        {
            this.folder = folder;
            this.ProductID = productId;
        }

        public Guid ProductID { get; private set; }

        private void CheckInstalled()
        {
            if (!Directory.Exists(this.folder))
                throw new SmartDeviceException("Application not installed: " + this.ProductID);
        }

        /// <summary>
        /// genre and iconPath are ignored here as in InstallApplication; only Package.xap is
        /// overwritten.
        /// </summary>
        public void UpdateApplication(string genre, string iconPath, string xapPackage)
        {
            this.CheckInstalled();
            File.Copy(xapPackage, Path.Combine(this.folder, "Package.xap"), true);
        }

        public IRemoteIsolatedStorageFile GetIsolatedStore()
        {
            this.CheckInstalled();
            return new RemoteIsolatedStorageFileObject(new RemoteIsolatedStorageFile(Path.Combine(this.folder, "IsolatedStore")));
        }

        public void Uninstall()
        {
            this.CheckInstalled();
            Directory.Delete(this.folder, true);
        }

        /// <summary>
        /// Nothing is started in this stub: Launch writes a Running file holding the time, and
        /// TerminateRunningInstances only deletes it, whereas the SDK starts and stops the app on
        /// the phone.
        /// </summary>
        public void Launch()
        {
            this.CheckInstalled();
            File.WriteAllText(Path.Combine(this.folder, "Running"), DateTime.Now.ToString("o"));
        }

        public void TerminateRunningInstances()
        {
            this.CheckInstalled();
            File.Delete(Path.Combine(this.folder, "Running"));
        }
    }

    /// <summary>The store behind IRemoteIsolatedStorageFile, kept in the private field the tools read.</summary>
    public class RemoteIsolatedStorageFileObject : IRemoteIsolatedStorageFile
    {
        private readonly RemoteIsolatedStorageFile _remoteIsolatedStorageFile;

        internal RemoteIsolatedStorageFileObject(RemoteIsolatedStorageFile remoteIsolatedStorageFile)
        {
            this._remoteIsolatedStorageFile = remoteIsolatedStorageFile;
        }

        public void SendFile(string sourceDesktopFile, string deviceFile, bool overwrite)
        {
            File.Copy(sourceDesktopFile, this._remoteIsolatedStorageFile.Map(deviceFile), overwrite);
        }

        public void ReceiveFile(string deviceFile, string destinationDesktopFile, bool overwrite)
        {
            File.Copy(this._remoteIsolatedStorageFile.Map(deviceFile), destinationDesktopFile, overwrite);
        }

        /// <summary>
        /// Names read "%FOLDERID_APPID_ISOROOT%\" followed by the entry's path from the store root with
        /// its leading backslash, e.g. "%FOLDERID_APPID_ISOROOT%\\Shared\Media".
        /// </summary>
        public List<IRemoteFileInfo> GetDirectoryListing(string deviceDirectory)
        {
            string path = this._remoteIsolatedStorageFile.Map(deviceDirectory);
            if (!Directory.Exists(path))
                throw new SmartDeviceException("Directory not found: " + deviceDirectory);
            string prefix = @"%FOLDERID_APPID_ISOROOT%\";
            foreach (string part in deviceDirectory.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
                prefix += @"\" + part;
            var list = new List<IRemoteFileInfo>();
            foreach (string dir in Directory.GetDirectories(path).OrderBy(d => d))
                list.Add(new RemoteFileInfoObject(prefix + @"\" + Path.GetFileName(dir), dir, true));
            foreach (string file in Directory.GetFiles(path).OrderBy(f => f))
                list.Add(new RemoteFileInfoObject(prefix + @"\" + Path.GetFileName(file), file, false));
            return list;
        }

        public void CreateDirectory(string deviceDirectory)
        {
            string path = this._remoteIsolatedStorageFile.Map(deviceDirectory);
            if (Directory.Exists(path))
                throw new SmartDeviceException("Directory already exists: " + deviceDirectory);
            Directory.CreateDirectory(path);
        }

        public void DeleteDirectory(string deviceDirectory)
        {
            string path = this._remoteIsolatedStorageFile.Map(deviceDirectory);
            if (!Directory.Exists(path))
                throw new SmartDeviceException("Directory not found: " + deviceDirectory);
            Directory.Delete(path, true);
            // The store's root itself stays, emptied.
            Directory.CreateDirectory(this._remoteIsolatedStorageFile.Root);
        }

        public bool DirectoryExists(string deviceDirectory)
        {
            return Directory.Exists(this._remoteIsolatedStorageFile.Map(deviceDirectory));
        }

        public bool FileExists(string deviceFile)
        {
            return File.Exists(this._remoteIsolatedStorageFile.Map(deviceFile));
        }
    }

    internal class RemoteFileInfoObject : IRemoteFileInfo
    {
        private readonly string path;
        private readonly bool isDirectory;

        internal RemoteFileInfoObject(string name, string path, bool isDirectory)
        {
            this.Name = name;
            this.path = path;
            this.isDirectory = isDirectory;
        }

        public string Name { get; private set; }

        public bool IsDirectory()
        {
            return this.isDirectory;
        }

        public long Length
        {
            get { return this.isDirectory ? 0 : new FileInfo(this.path).Length; }
        }

        public FileAttributes FileAttribute
        {
            get { return File.GetAttributes(this.path); }
        }
    }
}
