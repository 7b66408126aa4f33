/*
 * Loads the device's installed apps, or one directory of an app's isolated storage, into two
 * observable collections for the UI. runload starts the shared BackgroundWorker with a one-shot
 * handler for the chosen mode, and the worker thread hands every collection change to the WPF
 * dispatcher. App loading copies each app's icon and manifest to local files to fill in its icon,
 * name and version, then sorts by product ID. File loading needs LoadingApp set beforehand.
 */
namespace TorriVex.ViewsModel
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows.Media.Imaging;
	using System.Windows;
	using System.IO;

	using Microsoft.SmartDevice.Connectivity.Interface;
	using System.Xml.Linq;
	using TorriVex.Utils;
	#endregion

	/// <summary>
	/// View model for the installed apps of the device and the files of an app's isolated storage.
	/// </summary>
	public class AppManageViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Only the worker and empty collections are made here; ConfigurationManager and LoadingApp
		/// must be assigned before LoadData or LoadFiles dereference them.
		/// </summary>
		public AppManageViewModel()
		{
			this.loaddatabg = new BackgroundWorker();
			this.loaddatabg.WorkerReportsProgress = true;
			this.WPAppsItems = new System.Collections.ObjectModel.ObservableCollection<WPApps>();
			this.WPFilesItems = new System.Collections.ObjectModel.ObservableCollection<WPAppFiles>();
		}

		public System.Collections.ObjectModel.ObservableCollection<WPApps> WPAppsItems
		{
			get;
			set;
		}

		public BackgroundWorker loaddatabg;

		public System.Collections.ObjectModel.ObservableCollection<WPAppFiles> WPFilesItems
		{
			get;
			set;
		}

		/// <summary>
		/// Set true at the end of LoadData, which can be before the queued sort has run.
		/// </summary>
		public bool isLoad { get; set; }

		public BravatoHelper.Core.Interface.IConfigurationManager ConfigurationManager
		{
			get;
			set;
		}

		public IRemoteApplication LoadingApp
		{
			get;
			set;
		}

		public void runload(string value, string mode)
		{
			// A mode other than AppList or FileList attaches no handler, so the worker still runs
			// but does nothing.
			if (mode == "AppList") {
				// A handler is added for each call and removes itself when it starts, so a load that
				// throws leaves no handler behind. Calling runload again while the worker is busy
				// makes RunWorkerAsync throw.
				this.loaddatabg.DoWork += new DoWorkEventHandler(this.OnLoadDataDoWork);
			} else if(mode =="FileList"){
				this.loaddatabg.DoWork += new DoWorkEventHandler(this.OnLoadFilesDoWork);
			}
			this.loaddatabg.RunWorkerAsync(value);
		}

		private void OnLoadDataDoWork(object sender, DoWorkEventArgs e)
		{
			this.loaddatabg.DoWork -= new DoWorkEventHandler(this.OnLoadDataDoWork);
			this.LoadData(e.Argument.ToString());
		}

		private void OnLoadFilesDoWork(object sender, DoWorkEventArgs e)
		{
			this.loaddatabg.DoWork -= new DoWorkEventHandler(this.OnLoadFilesDoWork);
			this.LoadFiles(e.Argument.ToString());
		}

		public void RemoApp(WPApps app)
		{
			this.WPAppsItems.Remove(app);
		}

		public void LoadData(string filepath)
		{
			// The filepath argument is replaced here. The local prefix comes from the plugin
			// configuration, defaulting to the base directory plus _List.xml, and each received
			// file name is appended straight to it, so prefix P and product X give P + X + ".png".
			filepath = this.ConfigurationManager.GetPluginConfiguration<string>("App.Library", "Absolute.FilePath", "App.List", string.Format(@"{0}_List.xml", AppDomain.CurrentDomain.BaseDirectory));
			// The clear runs synchronously, so the list is emptied before any app is added.
			Application.Current.Dispatcher.Invoke(new Action(this.ClearApps));
			var apps = UnityHandler.device.GetInstalledApplications();
			foreach (IRemoteApplication app in apps)
			{
				WPApps wpapp = new WPApps
				{
					Guid = app.ProductID,
					WPapp = app
				};
				// Invoke blocks the worker until LoadAppInfo finishes, so each app's device
				// transfers and file reads run on the UI thread, one app at a time, in device
				// order.
				Application.Current.Dispatcher.Invoke(new Action(() => this.LoadAppInfo(app, wpapp, filepath)));
			}
			// Queued with BeginInvoke after every synchronous add, so the sort sees the full list.
			this.AppSort();
			isLoad = true;
		}

		private void LoadAppInfo(IRemoteApplication app, WPApps wpapp, string filepath)
		{
			IRemoteIsolatedStorageFile store = app.GetIsolatedStore();
			// Apps without a manifest in their store are still listed, but with no icon, name or
			// version.
			if (store.FileExists("Product/" + app.ProductID + "/Manifest.xml"))
			{
				if (store.FileExists("/Shared/ShellContent/" + app.ProductID + ".png"))
				{
					store.ReceiveFile("Shared/ShellContent/" + app.ProductID + ".png", filepath + app.ProductID + ".png", true);
					using (BinaryReader binaryReader = new BinaryReader(System.IO.File.Open(filepath + app.ProductID + ".png", FileMode.Open)))
					{
						FileInfo fi = new FileInfo(filepath + app.ProductID + ".png");
						// The icon bytes are copied into memory and the reader is closed before
						// decoding, so the local file is not held open.
						byte[] array = binaryReader.ReadBytes((int)fi.Length);
						binaryReader.Close();
						var icon = new BitmapImage();
						icon.BeginInit();
						icon.StreamSource = new MemoryStream(array);
						// CacheOption takes effect only when set before EndInit.
						icon.CacheOption = BitmapCacheOption.OnLoad;
						icon.EndInit();
						wpapp.Icon = icon;
					}
				}
				if (store.FileExists("Product/" + app.ProductID + "/Manifest.xml"))
				{
					store.ReceiveFile("Product/" + app.ProductID + "/Manifest.xml", filepath + app.ProductID + ".xml", true);
					if (System.IO.File.Exists(filepath + app.ProductID + ".xml"))
					{
						XDocument doc = XDocument.Load(filepath + app.ProductID + ".xml");
						List<XElement> element = doc.Descendants((XName)"DefaultImageURI").ToList();
						// A manifest without a DefaultImageURI element leaves name and version empty.
						wpapp.Name = element.Count != 0 && element[0].Attribute("Name") != null ? element[0].Attribute("Name").Value : "";
						wpapp.Version = element.Count != 0 && element[0].Attribute("Version") != null ? element[0].Attribute("Version").Value : "";
					}
				}
			}
			this.WPAppsItems.Add(wpapp);
		}

		private void ClearApps()
		{
			this.WPAppsItems.Clear();
		}

		#region sort

		public void AppSort()
		{
			// The flag starts false, so the first call sorts descending by Guid. Each sort stores
			// the order it produced, so the next call reverses it.
			if (this.isSortDescending)
			{
				Application.Current.Dispatcher.BeginInvoke(new Action(this.SortAscending));
			}
			else
			{
				Application.Current.Dispatcher.BeginInvoke(new Action(this.SortDescending));
			}
		}

		private bool isSortDescending
		{
			get;
			set;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if (propertyChanged != null)
			{
				propertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private void SortAscending()
		{
			IOrderedEnumerable<WPApps> sorted = from e in this.WPAppsItems
				orderby e.Guid
				select e;
			// The collection is replaced rather than re-sorted in place, so the binding to
			// WPAppsItems is told of the new list.
			this.WPAppsItems = new System.Collections.ObjectModel.ObservableCollection<WPApps>(sorted);
			this.OnPropertyChanged("WPAppsItems");
			this.isSortDescending = false;
		}

		private void SortDescending()
		{
			IOrderedEnumerable<WPApps> sorted = from e in this.WPAppsItems
				orderby e.Guid descending
				select e;
			this.WPAppsItems = new System.Collections.ObjectModel.ObservableCollection<WPApps>(sorted);
			this.OnPropertyChanged("WPAppsItems");
			this.isSortDescending = true;
		}
		#endregion

		public void LoadFiles(string FileName)
		{
			// The clear is queued ahead of the add calls below at the same priority, so the
			// dispatcher empties the list before this listing is added.
			Application.Current.Dispatcher.BeginInvoke(new Action(this.ClearFiles));
			List<IRemoteFileInfo> remotelist = new List<IRemoteFileInfo>();
			// A failed listing is swallowed and leaves remotelist empty, so the view only ends up
			// cleared.
			try
			{
				remotelist = LoadingApp.GetIsolatedStore().GetDirectoryListing(FileName);
			}
			catch{
			}
			foreach (IRemoteFileInfo fileinfo in remotelist)
			{
				Application.Current.Dispatcher.BeginInvoke(new Action(() => this.AddFile(fileinfo)));
			}
		}

		private void AddFile(IRemoteFileInfo fileinfo)
		{
			// Size is in kilobytes rounded to two places, so 1536 bytes give 1.5; directories get
			// 0. LastAccessTime is the moment of listing, not a value from the device, and only
			// files are marked loadable.
			var wpappfiles = new WPAppFiles
			{
				FileName = UnityHandler.GetPath(fileinfo.Name),
				FileSize = fileinfo.IsDirectory() ? 0 : Math.Round((double)fileinfo.Length / 1024, 2),
				FileIco = UnityHandler.GetFileType(fileinfo.IsDirectory(), fileinfo.Name),
				LastAccessTime = DateTime.Now,
				FileAttributes = fileinfo.FileAttribute,
				FileType = UnityHandler.GetFileType(fileinfo.FileAttribute.ToString()),
				IsDirectory = fileinfo.IsDirectory(),
				CanLoad = !fileinfo.IsDirectory(),
				ISOFile = LoadingApp.GetIsolatedStore()
			};
			this.WPFilesItems.Add(wpappfiles);
		}

		private void ClearFiles()
		{
			this.WPFilesItems.Clear();
		}
	}
}
