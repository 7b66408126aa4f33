/*
 * Reads app package files and turns each into an XAPClass item for a bound list. Each package is
 * opened as a zip, its WMAppManifest.xml is extracted into a per-package cache folder and parsed,
 * and the first App element supplies the title, publisher, version, product GUID, size and icon. A
 * title written as "@library,-id" is resolved by extracting that library from the package and
 * reading its string table through Win32 LoadLibraryExW and LoadStringW. ConfigurationManager must
 * be set before any loading, because both cache folders are read from it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;


using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;


using Ionic.Zip;

using System.Runtime.InteropServices;
using System.Text;

using System.Collections.ObjectModel;


using System.Xml.Linq;

using BravatoHelper.Core.Interface;

namespace TorriVex.ViewsModel
{
    /// <summary>
    /// ViewModel for the app list that allows binding one or more viewables
    /// to an underlying model.
    /// </summary>
    public class XAPClassViewModel : INotifyPropertyChanged
    {



        /// <summary>
        /// Source of the cache and extraction folders; when a setting is absent, GetDefaultValue
        /// supplies a path under the application base directory.
        /// </summary>
        public IConfigurationManager ConfigurationManager { get; set; }


        public XAPClassViewModel()
        {
            XAPItems = new ObservableCollection<XAPClass>();
            xapclass = new XAPClass();
        }

        ObservableCollection<XAPClass> _xapitems;

        public ObservableCollection<XAPClass> XAPItems
        {
            get
            {
                return _xapitems;
            }
            set
            {
                _xapitems = value;
            }
        }

        XAPClass _xapclass;

        public XAPClass xapclass
        {
            get { return _xapclass; }
            set { _xapclass = value; }
        }

        public void LoadXAPData(List<string> FileNames)
        {
            // The whole batch runs synchronously on the UI dispatcher, because XAPItems is an
            // ObservableCollection a view may be bound to. Unzipping and parsing therefore also
            // happen on that thread.
            Application.Current.Dispatcher.Invoke(() =>
            {

                foreach (string file in FileNames)
                {
                    // Files already in the list are skipped by exact, case-sensitive path
                    // comparison, so the same path given twice adds one item.
                    if (!IsContains(file))
                    {
                        XAPItems.Add(LoadXAPClass(file));
                    }
                }

            });
        }


        private string GetResourceString(string file, string resourceString)
        {
            string ExtractFilePath = ConfigurationManager.GetPluginConfiguration<String>("", PluginSettings.ExtractIconFilePath, "", GetDefaultValue("ExtractIconFilePath"));
            string libraryPath = "";
            string libraryName = resourceString.Remove(0, 1);
            string[] parts = libraryName.Split(new char[] { ',' });
            // The minus sign is stripped before parsing; text that still isn't a number falls back
            // to id 100.
            string idText = parts[parts.Length - 1].Replace("-", "");
            uint resourceId = 100;
            if (!uint.TryParse(idText, out resourceId)) { resourceId = 100; }
            // Cutting the id text ("-7") leaves "Lib.dll,", and the next Remove drops the trailing
            // comma.
            libraryName = libraryName.Replace(parts[parts.Length - 1], "");
            libraryName = libraryName.Remove(libraryName.Length - 1);
            libraryPath = string.Format("{0}\\{1}\\{2}", ExtractFilePath, Path.GetFileNameWithoutExtension(file), libraryName);
            // 资源库路径不能带出该包的解压目录
            if (!IsInFolder(string.Format("{0}\\{1}", ExtractFilePath, Path.GetFileNameWithoutExtension(file)), libraryPath))
            {
                return resourceString;
            }

            // The old copy is removed first so that a package without this entry cannot leave a
            // stale library behind from an earlier run.
            if (File.Exists(libraryPath))
            {
                File.Delete(libraryPath);
            }

            try
            {
                using (ZipFile zip = new Ionic.Zip.ZipFile(file))
                {
                    foreach (var entry in zip)
                    {
                        // Zip entry names may use forward slashes while the manifest uses
                        // backslashes, so both spellings are matched, ignoring case.
                        if (string.Equals(entry.FileName, libraryName, StringComparison.CurrentCultureIgnoreCase)
                            || string.Equals(entry.FileName, libraryName.Replace("\\", "/"), StringComparison.CurrentCultureIgnoreCase))
                        {
                            entry.Extract(string.Format("{0}\\{1}", ExtractFilePath, Path.GetFileNameWithoutExtension(file)), ExtractExistingFileAction.OverwriteSilently);
                            break;
                        }
                    }
                }

                string text = resourceString;

                // The data-file and image-resource flags map the library only for its resources
                // and never run its code.
                IntPtr fileHandle = LoadLibraryExW(libraryPath, IntPtr.Zero, LOAD_LIBRARY_AS_DATAFILE | LOAD_LIBRARY_AS_IMAGE_RESOURCE);

                byte[] buffer = new byte[1024];
                int result = 0;

                // The last argument is a count of UTF-16 characters, so 1024 bytes allow at most
                // 512 characters. Trailing zero bytes are removed after decoding.
                result = LoadStringW(fileHandle, resourceId, buffer, buffer.Length / 2);

                if (result != 0)
                {
                    text = Encoding.Unicode.GetString(buffer).Replace("\0", "");
                }
                FreeLibrary(fileHandle);

                return text;
            }
            catch
            {
                return resourceString;
            }
        }

        /// <summary>
        /// Builds one item from a package. The manifest and icon are extracted to
        /// CacheFolder\packageName, overwriting earlier copies. A missing App element,
        /// ScreenResolution or IconPath, or a missing root TargetPlatformVersion, throws out of
        /// this method.
        /// </summary>
        XAPClass LoadXAPClass(string file)
        {
            XAPClass xapclass = new XAPClass();

            xapclass.CacheFolder = this.ConfigurationManager.GetPluginConfiguration<String>("", PluginSettings.PluginWorkingFolder, "", GetDefaultValue("PluginWorkingFolder"));

            using (ZipFile zip = new ZipFile(file))
            {
                string appName = Path.GetFileNameWithoutExtension(file);
                string manifestPath = string.Format("{0}\\{1}\\{2}", xapclass.CacheFolder, appName, "WMAppManifest.xml");

                // The earlier manifest is deleted so that the document loaded below always comes
                // from this package.
                if (File.Exists(manifestPath))
                {
                    File.Delete(manifestPath);
                }


                foreach (ZipEntry e in zip.Entries)
                {
                    if (e.FileName == "WMAppManifest.xml")
                    {
                        e.Extract(string.Format("{0}\\{1}", xapclass.CacheFolder, appName));
                        break;
                    }
                }

                System.Xml.Linq.XDocument doc = System.Xml.Linq.XDocument.Load(string.Format("{0}\\{1}\\WMAppManifest.xml", xapclass.CacheFolder, appName));

                var apps = doc.Descendants("App").ToList();

                xapclass.PlatformVersion = doc.Root.Attribute("TargetPlatformVersion").Value;



                // Name holds the resolved display text, while Title below keeps the raw attribute,
                // which may still be an "@" reference.
                xapclass.Name = apps[0].Attribute("Title") != null ? (apps[0].Attribute("Title").Value.Contains("@") ? GetResourceString(file, apps[0].Attribute("Title").Value) : apps[0].Attribute("Title").Value) : "";


                xapclass.Title = apps[0].Attribute("Title") != null ? apps[0].Attribute("Title").Value : "";

                xapclass.SubTitle = doc.Descendants("ScreenResolution").First().Value;

                xapclass.Publish = apps[0].Attribute("Publisher") != null ? apps[0].Attribute("Publisher").Value : "";
                xapclass.Version = apps[0].Attribute("Version") != null ? apps[0].Attribute("Version").Value : "";
                xapclass.Description = apps[0].Attribute("Description") != null ? apps[0].Attribute("Description").Value : "";
                xapclass.Author = apps[0].Attribute("Author") != null ? apps[0].Attribute("Author").Value : "";
                // A missing ProductID gives Guid.Empty, so such packages share one key in
                // RemoveItem(Guid); a value that is not a GUID throws.
                xapclass.Guid = apps[0].Attribute("ProductID") != null ? new Guid(apps[0].Attribute("ProductID").Value) : new Guid();

                xapclass.Genre = apps[0].Attribute("Genre") != null ? apps[0].Attribute("Genre").Value : "";
                xapclass.BitsPerPixel = apps[0].Attribute("BitsPerPixel") != null ? apps[0].Attribute("BitsPerPixel").Value : "48";
                xapclass.HubType = apps[0].Attribute("HubType") != null ? apps[0].Attribute("HubType").Value : "";
                xapclass.FileName = file;
                // For example, 3,145,728 bytes gives "3.00 MB".
                xapclass.FileSize = string.Format("{0:0.00} MB", new FileInfo(file).Length / 1024.0 / 1024.0);


                string IconPath = doc.Descendants("IconPath").First().Value;
                string iconFile = string.Format("{0}\\{1}\\{2}", xapclass.CacheFolder, appName, IconPath);
                // 图标路径带出该包的缓存目录时不删除、不解压、不读取
                if (!IsInFolder(string.Format("{0}\\{1}", xapclass.CacheFolder, appName), iconFile))
                {
                    IconPath = "";
                    iconFile = "";
                }
                if (File.Exists(iconFile))
                {
                    File.Delete(iconFile);
                }

                foreach (ZipEntry e in zip.Entries)
                {
                    if (e.FileName.ToLower() == IconPath.ToLower()
                        || e.FileName.ToLower() == IconPath.Replace("\\", "/").ToLower())
                    {
                        e.Extract(string.Format("{0}\\{1}", xapclass.CacheFolder, appName));
                    }
                }

                xapclass.IconPath = iconFile;

                xapclass.XMLPath = manifestPath;
                // The icon is read only when a path remains; IconPath still gets the empty string
                // when it was blanked.
                if (!string.IsNullOrEmpty(IconPath)) { xapclass.Icon = ReadFileAsMemoryStream(iconFile); }

                // Every newly loaded item starts with this fixed status text.
                xapclass.Status = "等待安装";
            }

            return xapclass;
        }

        public void RemoveItem(Guid Guid)
        {
            // The loop runs over a snapshot, because removing from the collection while
            // enumerating it directly would throw; every item with this GUID is removed.
            foreach (var xapclass in XAPItems.ToList())
            {
                if (xapclass.Guid == Guid)
                {
                    XAPItems.Remove(xapclass);
                }
            }
        }


        public void RemoveItem(XAPClass xapclass)
        {
            XAPItems.Remove(xapclass);
        }
        /// <summary>
        /// A file counts as a package only when it opens as a zip and has a WMAppManifest.xml entry
        /// at its root; any error, such as a missing file or a non-zip file, returns false.
        /// </summary>
        public bool IsXAP(string file)
        {
            try
            {
                using (ZipFile zip = new ZipFile(file))
                {
                    if (zip.ContainsEntry("WMAppManifest.xml"))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The file is copied into memory and the image is decoded with OnLoad when EndInit runs.
        /// The image therefore holds no handle on the cached icon, which a later load of the same
        /// package can delete.
        /// </summary>
        private BitmapImage ReadFileAsMemoryStream(string path)
        {
            byte[] buffer;

            using (BinaryReader binReader = new BinaryReader(File.Open(path, FileMode.Open)))
            {
                FileInfo fileInfo = new FileInfo(path);


                buffer = binReader.ReadBytes((int)fileInfo.Length);
                binReader.Close();
            }


            BitmapImage image = new BitmapImage();
            image.BeginInit();

            image.StreamSource = new MemoryStream(buffer);

            image.CacheOption = BitmapCacheOption.OnLoad;

            image.EndInit();


            return image;
        }
        /// <summary>
        /// Fallback paths for settings that are not configured. Base directory "C:\App\" gives
        /// "C:\App\Cache" for PluginWorkingFolder; null and unknown keys give the base directory
        /// itself.
        /// </summary>
        private string GetDefaultValue(string key)
        {
            if (key == null)
            {
                return string.Format("{0}", AppDomain.CurrentDomain.BaseDirectory);
            }
            if (key == "PluginWorkingFolder")
            {
                return string.Format("{0}Cache", AppDomain.CurrentDomain.BaseDirectory);
            }
            if (key == "ExtractIconFilePath")
            {
                return string.Format("{0}Cache\\Resources", AppDomain.CurrentDomain.BaseDirectory);
            }
            if (key == "CustomAppsInformation")
            {
                return string.Format("{0}Cache\\Apps", AppDomain.CurrentDomain.BaseDirectory);
            }
            return string.Format("{0}", AppDomain.CurrentDomain.BaseDirectory);
        }
        /// <summary>
        /// path 在 folder 之内时返回true
        /// </summary>
        static bool IsInFolder(string folder, string path)
        {
            // The separator is appended so that folder "C:\Cache\A" does not match
            // "C:\Cache\AB\x". The folder itself, without a trailing name, is not counted as
            // inside.
            return Path.GetFullPath(path).StartsWith(Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }
        bool IsContains(string filename)
        {
            foreach (var item in XAPItems)
            {
                if (item.FileName == filename)
                {
                    return true;
                }
            }
            return false;
        }

        #region "Event" PropertyCheched"
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String PropertyName)
        {
            // The handler is copied first so that an unsubscribe between the null check and the
            // call cannot leave a null delegate.
            PropertyChangedEventHandler handler = PropertyChanged;

            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(PropertyName));
            }
        }
        #endregion

        [DllImport("kernel32.dll")]
        static extern IntPtr LoadLibraryA(string filename);

        /// <summary>
        /// Win32 flag values for LoadLibraryExW; together they open the file only as a resource
        /// image.
        /// </summary>
        private const uint LOAD_LIBRARY_AS_DATAFILE = 0x00000002;
        private const uint LOAD_LIBRARY_AS_IMAGE_RESOURCE = 0x00000020;

        [DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        static extern IntPtr LoadLibraryExW(string filename, IntPtr hFile, uint flags);
        [DllImport("kernel32.dll")]
        static extern int FreeLibrary(IntPtr libraryhandle);

        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        static extern int LoadStringW(IntPtr hInstance, uint uID, byte[] lpBuffer, int nBufferMax);
    }

}
