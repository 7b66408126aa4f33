// Stand-in for the phone SDK's device interfaces (Microsoft.SmartDevice.Connectivity.Interface),
// which no registry serves. Only the members the plug-ins call.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.SmartDevice.Connectivity.Interface
{
    public interface IDevice
    {
        void Activate();
        void Disconnect();
        bool IsApplicationInstalled(Guid productId);
        IRemoteApplication GetApplication(Guid productId);
        IRemoteApplication InstallApplication(Guid productId, Guid instanceId, string genre, string iconPath, string xapPackage);
        List<IRemoteApplication> GetInstalledApplications();
        ISystemInfo GetSystemInfo();
    }

    public interface IRemoteApplication
    {
        Guid ProductID { get; }
        void UpdateApplication(string genre, string iconPath, string xapPackage);
        IRemoteIsolatedStorageFile GetIsolatedStore();
        void Uninstall();
        void Launch();
        void TerminateRunningInstances();
    }

    public interface IRemoteIsolatedStorageFile
    {
        void SendFile(string sourceDesktopFile, string deviceFile, bool overwrite);
        void ReceiveFile(string deviceFile, string destinationDesktopFile, bool overwrite);
        List<IRemoteFileInfo> GetDirectoryListing(string deviceDirectory);
        void CreateDirectory(string deviceDirectory);
        void DeleteDirectory(string deviceDirectory);
        bool DirectoryExists(string deviceDirectory);
        bool FileExists(string deviceFile);
    }

    public interface IRemoteFileInfo
    {
        string Name { get; }
        bool IsDirectory();
        long Length { get; }
        FileAttributes FileAttribute { get; }
    }

    public interface ISystemInfo
    {
        int OSMajor { get; }
        int OSMinor { get; }
        int OSBuildNo { get; }
        long AvailPhys { get; }
        long TotalPhys { get; }
        string ProcessorArchitecture { get; }
        int NumberOfProcessors { get; }
    }
}
