/*
 * Tests the TorriVex device helpers against a folder tree read through SMARTDEVICE_PHONE_DIR. Each
 * folder under "phones" acts as a device, each GUID folder under a device as an installed app, and
 * its IsolatedStore folder as that app's store. Devices are found and connected through
 * MultiTargetingConnectivity, then handed to UnityHandler either through its static device field
 * or as application and store objects. Because device is static and shared by every UnityHandler,
 * Dispose clears it so one test's connection does not carry into the next. Backup, restore and
 * delete are all checked by reading the real files.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using BravaToHelperToolUtils.utils;
using Microsoft.SmartDevice.Connectivity.Interface;
using Microsoft.SmartDevice.MultiTargeting.Connectivity;
using TorriVex;
using TorriVex.ViewsModel;
using Xunit;

namespace BravatoHelper.Tests
{
    public class TorriVexTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "torrivex-" + Guid.NewGuid().ToString("N"));
        private readonly string _phones;
        private readonly string _store;
        /// <summary>
        /// A new GUID per test instance keeps the app folder name unique.
        /// </summary>
        private readonly Guid _app = Guid.NewGuid();

        public TorriVexTests()
        {
            // The stand-in phones: two devices, and on "Phone A" one app whose isolated store holds
            // a file at its root and one in a folder.
            _phones = Path.Combine(_root, "phones");
            // Phone B holds no apps; it exists only so the device list has two entries.
            Directory.CreateDirectory(Path.Combine(_phones, "Phone B"));
            _store = Path.Combine(_phones, "Phone A", _app.ToString(), "IsolatedStore");
            Directory.CreateDirectory(Path.Combine(_store, "Data"));
            File.WriteAllText(Path.Combine(_store, "a.txt"), "root");
            File.WriteAllText(Path.Combine(_store, "Data", "b.txt"), "nested");
            Environment.SetEnvironmentVariable("SMARTDEVICE_PHONE_DIR", _phones);
        }

        public void Dispose()
        {
            // The static field is cleared before the folders go, so no later test sees a device
            // whose files are gone.
            UnityHandler.device = null;
            Directory.Delete(_root, true);
        }

        private static IDevice Connect(string name)
        {
            // First throws when no device has the name, so a missing device fails the test before
            // any handler code runs.
            return new MultiTargetingConnectivity(1033).GetConnectableDevices(false).First(d => d.Name == name).Connect();
        }

        [Fact]
        public void DeviceViewModel_lists_the_phones()
        {
            var vm = new DeviceViewModel();
            vm.LoadDeviceData();
            // The names are sorted before comparing because the listing order is not part of the
            // check.
            Assert.Equal(new[] { "Phone A", "Phone B" }, vm.DeviceItems.Select(d => d.Device.Name).OrderBy(n => n));
        }

        [Fact]
        public void Isconntion_answers_for_a_connected_device_only()
        {
            var handler = new UnityHandler();
            UnityHandler.device = Connect("Phone A");
            // Isconntion reads the static device, so Disconnect on that same object must flip the
            // answer to false.
            Assert.True(handler.Isconntion());
            UnityHandler.device.Disconnect();
            Assert.False(handler.Isconntion());
        }

        [Fact]
        public void UnIntsallAppFromGuid_removes_an_installed_app_and_reports_a_missing_one()
        {
            UnityHandler.device = Connect("Phone A");
            // UnIntsallAppFromGuid takes the app GUID string as the DoWork argument and reports a
            // string in Result; it needs BgWorker set.
            var handler = new UnityHandler { BgWorker = new BackgroundWorker() };

            var first = new DoWorkEventArgs(_app.ToString());
            handler.UnIntsallAppFromGuid(null, first);
            Assert.Equal("True", first.Result);
            // Uninstall removes the whole GUID folder, not just the store, which is why the second
            // call finds no app.
            Assert.False(Directory.Exists(Path.Combine(_phones, "Phone A", _app.ToString())));

            var second = new DoWorkEventArgs(_app.ToString());
            handler.UnIntsallAppFromGuid(null, second);
            Assert.Equal("False:not find APP", second.Result);
        }

        [Fact]
        public void BackupFiles_then_RestoreFile_bring_the_store_back()
        {
            var app = Connect("Phone A").GetApplication(_app);
            var handler = new UnityHandler();
            var save = Path.Combine(_root, "backup");

            // BackupFiles writes the store under save\<app GUID>, keeping its folder layout, so
            // both the root file and the nested one are read back from there.
            handler.BackupFiles(app, save, "");
            Assert.Equal("root", File.ReadAllText(Path.Combine(save, _app.ToString(), "a.txt")));
            Assert.Equal("nested", File.ReadAllText(Path.Combine(save, _app.ToString(), "Data", "b.txt")));

            // A store whose root holds only a file is saved under its own folder too.
            var rootOnly = Guid.NewGuid();
            var rootOnlyStore = Directory.CreateDirectory(Path.Combine(_phones, "Phone A", rootOnly.ToString(), "IsolatedStore")).FullName;
            File.WriteAllText(Path.Combine(rootOnlyStore, "c.txt"), "only");
            handler.BackupFiles(Connect("Phone A").GetApplication(rootOnly), save, "");
            Assert.Equal("only", File.ReadAllText(Path.Combine(save, rootOnly.ToString(), "c.txt")));

            // RestoreFile cuts the listed sub-folders at '\', Windows' separator; Mono lists them with
            // '/', so only the backup's root level is restored here, onto the live store.
            Directory.Delete(Path.Combine(save, _app.ToString(), "Data"), true);
            File.WriteAllText(Path.Combine(_store, "a.txt"), "changed");
            // RestoreFile reads the same save\<app GUID> layout that BackupFiles wrote and must
            // overwrite the "changed" text with the backed-up "root".
            handler.RestoreFile(app, save, "");
            Assert.Equal("root", File.ReadAllText(Path.Combine(_store, "a.txt")));
        }

        [Fact]
        public void RunDeleteBackupDate_empties_a_folder_of_read_only_files()
        {
            var dir = Path.Combine(_root, "old");
            Directory.CreateDirectory(Path.Combine(dir, "s", "t"));
            // Read-only files sit at three depths, so the delete must clear the attribute at every
            // level, not just the top.
            foreach (var file in new[] { Path.Combine(dir, "r.txt"), Path.Combine(dir, "s", "x.txt"), Path.Combine(dir, "s", "t", "y.txt") })
            {
                File.WriteAllText(file, "");
                File.SetAttributes(file, FileAttributes.ReadOnly);
            }

            new UnityHandler().RunDeleteBackupDate(dir);
            // Only the contents are removed; the folder itself is kept.
            Assert.True(Directory.Exists(dir));
            Assert.Empty(Directory.GetFileSystemEntries(dir));
        }

        [Fact]
        public void DeleteFile_removes_a_file_through_UtilsWP8()
        {
            var store = Connect("Phone A").GetApplication(_app).GetIsolatedStore();
            // The path is relative to the store root and starts with '\'; the sibling a.txt at the
            // root must survive.
            new UnityHandler().DeleteFile(store, @"\Data\b.txt");
            Assert.False(File.Exists(Path.Combine(_store, "Data", "b.txt")));
            Assert.True(File.Exists(Path.Combine(_store, "a.txt")));
        }

        [Fact]
        public void GetPath_cuts_both_markers()
        {
            // The "IsolatedStore\" prefix is cut along with its separator. In the second case, the
            // marker and one of the two backslashes are cut, so
            // "%FOLDERID_APPID_ISOROOT%\\Data\a.txt" becomes "\Data\a.txt".
            Assert.Equal(@"Data\a.txt", UnityHandler.GetPath(@"IsolatedStore\Data\a.txt"));
            Assert.Equal(@"\Data\a.txt", UnityHandler.GetPath(@"%FOLDERID_APPID_ISOROOT%\\Data\a.txt"));
        }

        [Fact]
        public void UtilsWP7_DeleteFile_deletes_through_the_wrapper_and_ignores_other_stores()
        {
            // OtherStore is not the library's store type, so DeleteFile must leave it untouched;
            // any call into it would throw and fail the test.
            UtilsWP7.DeleteFile(new OtherStore(), "a.txt");
            Assert.True(File.Exists(Path.Combine(_store, "a.txt")));

            UtilsWP7.DeleteFile(Connect("Phone A").GetApplication(_app).GetIsolatedStore(), "a.txt");
            Assert.False(File.Exists(Path.Combine(_store, "a.txt")));
        }

        /// <summary>
        /// Every member throws, so reaching any of them shows the store was not ignored.
        /// </summary>
        private class OtherStore : IRemoteIsolatedStorageFile
        {
            public void SendFile(string source, string target, bool overwrite) { throw new NotSupportedException(); }
            public void ReceiveFile(string source, string target, bool overwrite) { throw new NotSupportedException(); }
            public List<IRemoteFileInfo> GetDirectoryListing(string path) { throw new NotSupportedException(); }
            public void CreateDirectory(string path) { throw new NotSupportedException(); }
            public void DeleteDirectory(string path) { throw new NotSupportedException(); }
            public bool DirectoryExists(string path) { throw new NotSupportedException(); }
            public bool FileExists(string path) { throw new NotSupportedException(); }
        }
    }
}
