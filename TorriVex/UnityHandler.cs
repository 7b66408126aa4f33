/*
 * Drives a connected Windows Phone device through the SmartDevice Connectivity API to install,
 * update and uninstall apps, and copies an app's isolated storage between the device and a local
 * folder for backup and restore. Each long job runs on the caller-supplied BgWorker. The caller
 * attaches the matching DoWork handler and then calls Run, and each handler detaches itself when
 * it finishes. RunBackup and RunRestore attach their own self-removing handlers instead. A single
 * static device is shared by all instances. Results go back as "True:…"/"False:…" strings in
 * e.Result, and per-app progress goes out through StatusMessage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.SmartDevice.Connectivity;
using Microsoft.SmartDevice.Connectivity.Interface;
using Microsoft.SmartDevice.Connectivity.Wrapper;
using Microsoft.SmartDevice.MultiTargeting.Connectivity;
using TorriVex.Utils;
using TorriVex.ViewsModel;
using File = System.IO.File;

namespace TorriVex
{
    public class UnityHandler
    {
        #region Varaios

        /// <summary>
        /// Prefix of remote entry names under the isolated store; GetPath cuts its 14 characters
        /// (INT_L) from the start of a name.
        /// </summary>
        private const string StrINT = "IsolatedStore\\";
        /// <summary>
        /// Second prefix GetPath looks for; its length of 25 (XAP_L) is added to its index to skip
        /// past it.
        /// </summary>
        private const string StrISOROOT = "%FOLDERID_APPID_ISOROOT%\\";
        /// <summary>
        /// One connectivity object for the whole process, built once with the current UI culture's
        /// LCID.
        /// </summary>
        private static readonly MultiTargetingConnectivity platformConnectivity = new MultiTargetingConnectivity(CultureInfo.CurrentUICulture.LCID);
        private static readonly int XAP_L = StrISOROOT.Length;
        private static readonly int INT_L = StrINT.Length;
        /// <summary>
        /// Backing field for the static device property, so every instance works against the same
        /// phone.
        /// </summary>
        private static IDevice rdevice;
        /// <summary>
        /// Must be assigned by the caller before Run, RunBackup or RunRestore; those methods only
        /// add handlers to it and start it.
        /// </summary>
        public BackgroundWorker BgWorker;


        public delegate void DllProgressCallback(string str);

        public string Mssage;

        public delegate void BgWorkMessageEventHandler(object sender, string message);

        /// <summary>
        /// Raised from the worker thread, once with "Backuping:"/"Restoring:" plus the app name, or
        /// its Guid if the name is empty, and once with "" after each app.
        /// </summary>
        public event BgWorkMessageEventHandler StatusMessage;

        public event DllProgressCallback DllProgressStatus;

        public bool InstallEnd;

        public string StrResult;
        private string sBackFilePath;
        private string sbackSavaPath;

        #endregion

        public UnityHandler()
        {
            sbackSavaPath = "";
            sBackFilePath = "";
        }

        #region Device Attribute

        /// <summary>
        /// Static, so setting it from one instance changes the target of every UnityHandler.
        /// </summary>
        public static IDevice device
        {
            get { return rdevice; }
            set
            {
                if (rdevice != value)
                    rdevice = value;
            }
        }

        public MultiTargetingConnectivity platform
        {
            get { return platformConnectivity; }
            private set { }
        }

        #endregion

        /// <summary>
        /// Reports whether the current device can be activated (connected). A null device or any
        /// exception from Activate gives false.
        /// </summary>
        public bool Isconntion()
        {
            try
            {
                if (device != null)
                    device.Activate();
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static bool IntsallSDK
        {
            get
            {
                // The check looks for System32\GpdAppMgr.dll under the Windows folder.
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), @"System32\GpdAppMgr.dll");
                return File.Exists(path);

            }

            private set { }

        }

        /// <summary>
        /// 取出安装在手机上的路径
        /// </summary>
        public static string GetPath(string path)
        {
            if(path.Contains(StrINT))
                return path.Substring(INT_L);

            // Everything after the first occurrence of the ISOROOT marker, so
            // "%FOLDERID_APPID_ISOROOT%\\Shared\\a.txt" gives "Shared\\a.txt".
            return path.Substring((path.IndexOf(StrISOROOT) + XAP_L));
        }

        /// <summary>
        /// Picks a list icon from relative resource URIs. The extension comparison is
        /// case-sensitive, so "photo.JPG" gets the default file icon rather than the image icon.
        /// </summary>
        public static BitmapImage GetFileType(bool isDirectory, string filename)
        {
            // Directories are checked first, so a folder whose name has an extension still gets
            // the folder icon.
            if (isDirectory)
            {
                return new BitmapImage(new Uri("/Icons/DirIcon.png", UriKind.Relative));
            }

            string extension = Path.GetExtension(filename);

            // Files with the ".con" extension get the text icon.
            if (extension == ".con")
                return new BitmapImage(new Uri("/Icons/office-file-document-text-icon.png", UriKind.Relative));

            switch (extension)
            {
                case ".mp3":
                    return new BitmapImage(new Uri("/Icons/music_icon.png", UriKind.Relative));
                case ".wav":
                    return new BitmapImage(new Uri("/Icons/office-file-document-text-icon.png", UriKind.Relative));
                case ".jpg":
                    return new BitmapImage(new Uri("/Icons/image.jpg.png", UriKind.Relative));
                case ".gif":
                    return new BitmapImage(new Uri("/Icons/image.jpg.png", UriKind.Relative));
                case ".bmp":
                    return new BitmapImage(new Uri("/Icons/image.jpg.png", UriKind.Relative));
                case ".png":
                    return new BitmapImage(new Uri("/Icons/image.jpg.png", UriKind.Relative));
                case ".docx":
                    return new BitmapImage(new Uri("/Icons/office-file-document-text-icon.png", UriKind.Relative));
                case ".rar":
                    return new BitmapImage(new Uri("/Icons/archive-2.png.png", UriKind.Relative));
            }
            // Any extension not matched above, including none at all, falls through to the generic
            // file icon.
            return new BitmapImage(new Uri("/Icons/FileIcon (1).png", UriKind.Relative));

        }

        public static string GetFileType(string type)
        {
            if (type.Contains(".mp3"))
            {
                type = type.Replace(".mp3", ".mp3");
            }
            if (type.Contains(".wav"))
            {
                type = type.Replace(".wav", ".wav");
            }
            if (type.Contains(".docx"))
            {
                type = type.Replace(".docx", ".docx");
            }
            if (type.Contains(".png"))
            {
                type = type.Replace(".png", ".png");
            }
            if (type.Contains(".rar"))
            {
                type = type.Replace(".rar", ".rar");
            }
            if (type.Contains(".back"))
            {
                type = type.Replace(".back", ".back");
            }
            return type;
        }


        /// <summary>
        /// Starts the worker with the XAPClass as its argument. IntsallApp or
        /// UnIntsallAppFromXAPClass must already be attached to DoWork.
        /// </summary>
        public void Run(XAPClass xap)
        {
            BgWorker.RunWorkerAsync(xap);
        }

        public void Run(Guid guid)
        {
            // Passes the Guid as a string. UnIntsallAppFromGuid parses it back from
            // e.Argument.ToString().
            BgWorker.RunWorkerAsync(guid.ToString());
        }

        #region IntsallApp

        /// <summary>
        /// Installs the app if its Guid is not on the device, otherwise updates it in place. In
        /// both cases it then pushes the icon and manifest into the app's isolated store.
        /// Exceptions are caught here, so the handler always reaches the line that detaches it.
        /// </summary>
        public void IntsallApp(object senser, DoWorkEventArgs e)
        {
            XAPClass item = e.Argument as XAPClass;
            try
            {
                if (device.IsApplicationInstalled(item.Guid))
                {
                    IRemoteApplication irapp = device.GetApplication(item.Guid);
                    irapp.UpdateApplication(item.Genre, "", item.FileName);
                    SetAppInfo(irapp, item.IconPath, item.XMLPath);
                }
                else
                {
                    // The item's Guid is passed as both the product id and the instance id.
                    IRemoteApplication newapp = device.InstallApplication(item.Guid, item.Guid, item.Genre, "", item.FileName);
                    SetAppInfo(newapp, item.IconPath, item.XMLPath);
                }


                item.Status = "OK";
                // The completion handler receives "True:Name" on success, or "False:Name:exception
                // message" from the catch.
                e.Result = string.Format("True:{0}", item.Name);
            }
            catch (Exception exception)
            {

                item.Status = "Error";
                e.Result = string.Format("False:{0}:{1}", item.Name,exception.Message);
            }

            // Removing itself lets the same BgWorker be reused for a different job without this
            // install running again.
            BgWorker.DoWork -= IntsallApp;
        }
        #endregion

        #region UnIntsallApp

        /// <summary>
        /// 卸载应用
        /// </summary>
        /// <param name="e">XAPClass</param>
        public void UnIntsallAppFromXAPClass(object senser, DoWorkEventArgs e)
        {
            // An app that is not installed yields "False:Name" but still gets Status "OK"; only an
            // exception sets "Error".
            XAPClass vm = e.Argument as XAPClass;
            try
            {
                if (device.IsApplicationInstalled(vm.Guid))
                {
                    IRemoteApplication app = device.GetApplication(vm.Guid);
                    app.Uninstall();
                    e.Result = string.Format("True:{0}", vm.Name);
                }
                else
                {
                    e.Result = string.Format("False:{0}", vm.Name);
                }

                vm.Status = "OK";
            }
            catch
            {
                e.Result = string.Format("False:{0}", vm.Name);
                vm.Status = "Error";
            }
            BgWorker.DoWork -= UnIntsallAppFromXAPClass;

        }

        /// <summary>
        /// 卸载应用程序
        /// </summary>
        /// <param name="e">Guid</param>
        public void UnIntsallAppFromGuid(object senser, DoWorkEventArgs e)
        {
            // The parse sits outside the try, so a malformed argument throws out of DoWork. It
            // then surfaces in RunWorkerCompleted's Error, and the handler is not detached.
            Guid guid =new Guid(e.Argument.ToString());
            try
            {
                if (device.IsApplicationInstalled(guid))
                {
                    IRemoteApplication app = device.GetApplication(guid);
                    app.Uninstall();
                    e.Result = "True";
                }
                else
                {
                    e.Result = "False:not find APP";
                }
            }
            catch
            {
                e.Result = "False:Uninstall APP Error";
            }
            BgWorker.DoWork -= UnIntsallAppFromGuid;

        }

        #endregion

        #region Copy To Disk
        public void CopyToDisk(object senser, DoWorkEventArgs e)
        {

        }

        public void CutToToDisk(object senser, DoWorkEventArgs e)
        {

        }

        public void AddFiles(object senser, DoWorkEventArgs e)
        {

        }
        #endregion

        #region Public Mthod

        /// <summary>
        /// Overwrites icon.jpg and WPAppManifest.xml at the root of the app's isolated store with
        /// the given local files. It is called after both install and update.
        /// </summary>
        public void SetAppInfo(IRemoteApplication irapp, string iconpath, string xmlpath)
        {
            irapp.GetIsolatedStore().SendFile(iconpath, "/" + "icon.jpg", true);
            irapp.GetIsolatedStore().SendFile(xmlpath, @"/WPAppManifest.xml", true);
        }


        #endregion

        /// <summary>
        /// Chooses the deletion route by the store's runtime type: a
        /// RemoteIsolatedStorageFileObject goes through the WP8 helper, and anything else through
        /// the WP7 helper.
        /// </summary>
        public void DeleteFile(IRemoteIsolatedStorageFile isofile, string path)
        {
            var isof = isofile as RemoteIsolatedStorageFileObject;
            if (isof != null)
            {
                var wp8file = UtilsWP8.GetRemoteIsolatedStorageFile(isof);
                wp8file.DeleteFile(path);
            }
            else
            {
                BravaToHelperToolUtils.utils.UtilsWP7.DeleteFile(isofile, path);
            }

        }

        #region Backups Funs

        #region Delete

        /// <summary>
        /// Empties a local backup folder but keeps the folder itself. A missing path returns
        /// quietly, which is the normal case for an app's first backup.
        /// </summary>
        public void RunDeleteBackupDate(string path)
        {
            if (!Directory.Exists(path))
                return;
            var directories = Directory.GetDirectories(path);
            for (int i = 0; i < directories.Length; i++)
            {
                var direcory = directories[i];
                // Leaf folders have their files cleared one by one, and deeper trees are emptied
                // recursively. Either way the folder is then removed with recursive Delete.
                if (Directory.GetDirectories(direcory).Length == 0)
                {
                    var subfiles = Directory.GetFiles(direcory);
                    foreach (var subfile in subfiles)
                    {
                        // Replacing the attributes with Archive alone clears ReadOnly, which
                        // File.Delete would otherwise refuse.
                        File.SetAttributes(subfile, FileAttributes.Archive);
                        File.Delete(subfile);
                    }
                }
                else
                {
                    RunDeleteBackupDate(direcory);
                }
                Directory.Delete(direcory, true);
            }
            var files = Directory.GetFiles(path);
            foreach (var file in files)
            {
                var fileAttributes = File.GetAttributes(file);

                // ReadOnly or System files at this level are reset to Normal so File.Delete does
                // not throw on them.
                if (fileAttributes.HasFlag(FileAttributes.ReadOnly) ||
                    fileAttributes.HasFlag(FileAttributes.System))
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                }

                File.Delete(file);
            }
        }

        #endregion
        /// <summary>
        /// For each app in order, it clears savepath\Guid and then pulls the app's isolated store
        /// from filepath into savepath\ProductID. The loop runs on the worker thread, and the list
        /// is read there, so it should not be changed while the job runs.
        /// </summary>
        public void RunBackup(List<WPApps> list, string savepath, string filepath)
        {
            // The handler detaches itself when it starts, so a second backup or restore on the
            // same BgWorker runs only its own job, even after this one threw.
            DoWorkEventHandler backup = null;
            backup = delegate(object sender, DoWorkEventArgs e)
                               {
                                   ((BackgroundWorker)sender).DoWork -= backup;
                                   foreach (WPApps wpApps in list)
                                   {
                                       StatusMessage(this,
                                                     string.Format("Backuping:{0}",
                                                     ((string.IsNullOrEmpty(wpApps.Name))
                                                          ? wpApps.Guid.ToString()
                                                          : wpApps.Name)));
                                       RunDeleteBackupDate(Path.Combine(savepath, wpApps.Guid.ToString()));
                                       BackupFiles(wpApps.WPapp, savepath, filepath);
                                       StatusMessage(this, "");
                                   }
                               };
            BgWorker.DoWork += backup;
            // RunWorkerAsync throws InvalidOperationException if the worker is already busy.
            BgWorker.RunWorkerAsync(list);
            sbackSavaPath = savepath;
            sBackFilePath = filepath;
        }

        /// <summary>
        /// Pushes each app's saved files from savepath\ProductID back into its isolated store,
        /// starting at filepath. Existing files on the device are overwritten, and files missing
        /// from the backup are left as they are.
        /// </summary>
        public void RunRestore(List<WPApps> list, string savepath, string filepath)
        {
            sbackSavaPath = savepath;
            sBackFilePath = filepath;
            // Like the backup's, the restore handler detaches itself when it starts.
            DoWorkEventHandler restore = null;
            restore = delegate(object sender, DoWorkEventArgs e)
                               {
                                   ((BackgroundWorker)sender).DoWork -= restore;
                                   foreach (WPApps wpApps in list)
                                   {
                                       //获得进度
                                       StatusMessage(this,
                                                     string.Format("Restoring:{0}",
                                                     ((string.IsNullOrEmpty(wpApps.Name))
                                                          ? wpApps.Guid.ToString()
                                                          : wpApps.Name)));
                                       //从备份中还原
                                       RestoreFile(wpApps.WPapp, savepath, filepath);
                                       StatusMessage(this, "");
                                   }



                               };
            BgWorker.DoWork += restore;
            BgWorker.RunWorkerAsync(list);
        }


        /// <summary>
        /// Recursively copies one isolated-store folder to disk. If the listing cannot be read, the
        /// method returns without creating anything, so an app with an unreadable store is simply
        /// skipped.
        /// </summary>
        public void BackupFiles(IRemoteApplication app, string savepath, string filepath)
        {
            List<IRemoteFileInfo> dirorfilelist;
            try
            {
                dirorfilelist = app.GetIsolatedStore().GetDirectoryListing(filepath);
            }
            catch
            {
                return;
            }

            Directory.CreateDirectory(Path.Combine(savepath, app.ProductID.ToString()));
            foreach (IRemoteFileInfo entry in dirorfilelist)
            {
                if (entry.IsDirectory())
                {
                    // The folder must exist before the recursive call, because ReceiveFile writes
                    // into it and does not create parent folders here. GetPath keeps a leading
                    // backslash, which is trimmed so the folder lands under savepath\ProductID.
                    Directory.CreateDirectory(Path.Combine(savepath, app.ProductID.ToString(), GetPath(entry.Name).TrimStart(new[] { '\\' })));
                    // The recursion gets the entry's relative path, so nested folders keep their
                    // layout under savepath\ProductID.
                    BackupFiles(app, savepath, GetPath(entry.Name).TrimStart(new[] { '\\' }));
                }
                else
                {
                    string getpaht = GetPath(entry.Name).TrimStart(new[] { '\\' });

                    // Each file goes to the same relative path on disk, and existing local copies
                    // are overwritten.
                    app.GetIsolatedStore().ReceiveFile(getpaht, Path.Combine(savepath, app.ProductID.ToString(), getpaht), true);

                }
            }
        }


        /// <summary>
        /// Mirrors the local tree under savepath\ProductID\filepath back onto the device. Folders
        /// are created before recursing into them, so files sent at the next level have a folder to
        /// land in. A missing backup folder for the app does nothing.
        /// </summary>
        public void RestoreFile(IRemoteApplication app, string savepath, string filepath)
        {
            var appdir = Path.Combine(savepath, app.ProductID.ToString());
            if (!Directory.Exists(appdir))
                return;
            var directories = Directory.GetDirectories(Path.Combine(appdir, filepath));
            for (int i = 0; i < directories.Length; i++)
            {

                var dir = directories[i];

                //将源路径剔除，以实现相对路径地址转换
                var removedir = dir.Remove(0, appdir.Length);
                // For example, appdir "C:\bk\{id}" and dir "C:\bk\{id}\Shared\Media" give
                // "\Shared\Media", which trims to "Shared\Media".
                var resdir = removedir.TrimStart(new[] { '\\' });
                if (!app.GetIsolatedStore().DirectoryExists(resdir))
                    app.GetIsolatedStore().CreateDirectory(resdir);
                RestoreFile(app, savepath, resdir);
            }
            var files = Directory.GetFiles(Path.Combine(appdir, filepath));
            for (int i = 0; i < files.Length; i++)
            {
                var file = files[i];
                // Files get their relative device path the same way as folders and are sent with
                // overwrite on.
                var resfile = file.Remove(0, appdir.Length).TrimStart(new[] { '\\' });
                app.GetIsolatedStore().SendFile(file, resfile, true);
            }
        }

        #endregion

    }
}
