/*
 * Turns a WPF user control into a plugin that lists the apps installed on a connected phone and
 * lets the user launch, stop, uninstall, back up and restore them, and browse and edit each app's
 * isolated storage. Loading starts in LoadForm, which asks the view model's background worker for
 * the app list. Selecting an app and opening its files switches the same area to a file grid,
 * loaded through that worker with a "FileList" request for the folder held in txt_path, where an
 * empty path means the storage root. Transfers, uninstall, backup and restore run on the worker
 * kept by unityHandler. These start handlers disable the control and show the progress bar, and
 * the completion handlers enable it again and detach themselves. The fields downloadDir,
 * uploadFiles, uploadDir and isRootPath are set on the UI thread before a worker starts, and the
 * DoWork methods read them.
 */
namespace TorriVex
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Windows;

  using FirstFloor.ModernUI.Windows.Controls;

  using log4net;

  using Microsoft.SmartDevice.Connectivity.Interface;

  using TorriVex.ViewsModel;

  using BravatoHelper.Core.Interface;
  using BravatoHelper.Core.Model;
  using System.Windows.Controls;
  using System.ComponentModel;
  using System.Windows.Controls.Primitives;
  using System.Linq;
  using System.Text.RegularExpressions;
  using System.Diagnostics;
  using Ionic.Zip;
  using Microsoft.Win32;



  /// <summary>
  /// AppManage.xaml 的交互逻辑
  /// </summary>
  [PluginInfo(
Name = "AppManage",
DisplayName = "已安装应用",
Memo = "WP 应用游戏管理类别组元",
GroupDisplayName = "应用助手",
IsDefault = false,
Type = PluginType.Group,
DisplayIndex = 3,
MainVersion = 1,
SubVersion = 1,
GroupName = "TorriVex",
GroupIndex = 3,
BuildNumber = 0)]
  public partial class AppManage : UserControl, IPlugin
  {
    #region Fields

    /// <summary>
    /// Becomes the DataContext in Start. It holds the app list WPAppsItems, the list worker
    /// loaddatabg, and the isLoad flag that LoadForm checks so it does not read the list twice.
    /// </summary>
    private AppManageViewModel appview = new AppManageViewModel();

    //手机连接、备份和还原的处理
    private UnityHandler unityHandler;

    //下载文件的本地保存目录
    private String downloadDir;

    //要上传的本地文件
    private String[] uploadFiles;

    //上传到手机上的目标目录
    private String uploadDir;

    //当前路径是否为应用根目录
    private bool isRootPath;



    //连接设备窗口
    private ConnectWindow _connectWindow;

    #endregion

    #region Public Properties

    /// <summary>
    ///   Gets or sets the CoreServices.
    /// </summary>
    public ICore CoreServices { get; set; }

    /// <summary>
    ///   Gets or sets the ConfigurationManager.
    /// </summary>
    public IConfigurationManager ConfigurationManager { get; set; }

    /// <summary>
    ///   Gets or sets the Log system.
    /// </summary>
    public ILog Logger { get; set; }

    #endregion

    #region Constructors and Destructors

    /// <summary>
    ///   Initializes a new instance of the <see cref="AppManage" /> class.
    /// </summary>
    public AppManage()
    {
      // The phone handler and the Loaded hook are set up only if the control is enabled after its
      // XAML has loaded.
      this.InitializeComponent();
      if (this.IsEnabled)
      {
        this.unityHandler = new UnityHandler();
        this.Loaded += new RoutedEventHandler(AppManage_Loaded);
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    ///   Starts Load It
    /// </summary>
    public void Start()
    {
      // The view model gets the configuration manager before it becomes the DataContext. If
      // UnityHandler.IntsallSDK is false, the whole control is disabled and no phone action can be
      // clicked.
      this.appview.ConfigurationManager = this.ConfigurationManager;
      this.DataContext = this.appview;
      if (!UnityHandler.IntsallSDK)
      {
        this.IsEnabled = false;
      }
    }

    /// <summary>
    ///   IPlugin Interface,Plugins Close Call IPlugin Clear Data
    /// </summary>
    public void End()
    {
    }

    #endregion

    #region Methods

    /// <summary>
    ///   加载按钮刷新页面
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void AppManage_Loaded(object sender, RoutedEventArgs e)
    {
      // Loaded can fire more than once, for example on each return to this view. LoadForm's isLoad
      // check keeps these repeat calls from rereading the list.
      this.LoadForm();
    }

    /// <summary>
    /// 加载数据
    /// </summary>
    void LoadForm()
    {
      // Without a connection, the list is emptied and isLoad is cleared, so the next load after
      // connecting reads the apps again.
      if (!this.unityHandler.Isconntion())
      {
        this.appview.isLoad = false;
        this.appview.WPAppsItems.Clear();
        return;
      }

      // The list is already loaded; mbtn_myapp_Click clears this flag to force a fresh read.
      if (this.appview.isLoad)
      {
        return;
      }

      // Switches back from the file grid to the app list and locks the control.
      // loaddata_RunWorkerCompleted unlocks it.
      this.txt_status.Text = @"正在读取应用列表!";
      this.list_app.Visibility = Visibility.Visible;
      this.mbtn_back.Visibility = Visibility.Collapsed;
      this.dg_filelist.Visibility = Visibility.Collapsed;
      this.mbtn_back.IsEnabled = false;
      this.IsEnabled = false;
      this.pb_loadshow.Visibility = Visibility.Visible;

      // A new worker and a new completion subscription are made for each load, because the
      // completion handler disposes the worker it was given. If a load is still running, no second
      // one starts.
      if (!this.appview.loaddatabg.IsBusy)
      {
        this.appview.loaddatabg = new BackgroundWorker();
        this.appview.loaddatabg.RunWorkerCompleted += this.loaddata_RunWorkerCompleted;
        this.appview.runload(@"", @"AppList");
      }
    }

    /// <summary>
    /// 读取当前目录下的文件列表
    /// </summary>
    private void loadWpFile()
    {
      // Rereads the folder named in txt_path for the app selected in list_app. OpenFolder_Click,
      // mbtn_back_Click, the delete methods, folder creation and FileTransfer_RunWorkerCompleted
      // call it after they change the path or the storage.
      if (!this.unityHandler.Isconntion())
      {
        return;
      }

      this.IsEnabled = false;
      this.pb_loadshow.Visibility = Visibility.Visible;
      this.txt_status.Text = @"正在读取文件列表!";
      // Needs an app selected in list_app; the view model reads LoadingApp to know whose storage
      // to list.
      this.appview.LoadingApp = (this.list_app.SelectedItem as WPApps).WPapp;
      if (!this.appview.loaddatabg.IsBusy)
      {
        this.appview.loaddatabg = new BackgroundWorker();
        this.appview.loaddatabg.RunWorkerCompleted += this.loadfiles_RunWorkerCompleted;
        // Passes the current relative path, where "" stands for the root of the app's storage.
        this.appview.runload(this.txt_path.Text, @"FileList");
      }
    }

    /// <summary>加载数据完成时回调函数
    /// 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void loaddata_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // The backup folder comes from the plugin config, with the default "<base directory>Backup".
      // For a base of C:\Tool\ this gives C:\Tool\Backup.
      String BackupDir = this.ConfigurationManager.GetPluginConfiguration<string>(@"Config",
                                                                            @"BackupDir",
                                                                            @"DefaultDir",
                                                                            string.Format(@"{0}Backup", AppDomain.CurrentDomain.BaseDirectory));

      // Any subfolder counts as a backup (per-app backups are folders named by the app's Guid, as
      // list_app_SelectionChanged shows), so restore, delete and open backup are enabled.
      if (Directory.Exists(BackupDir) && Directory.GetDirectories(BackupDir).Length != 0)
      {
        this.mbtn_restore.IsEnabled = true;
        this.mbtn_Deleted.IsEnabled = true;
        this.mbtn_checkBackup.IsEnabled = true;
      }
      else
      {
        this.mbtn_restore.IsEnabled = false;
        this.mbtn_Deleted.IsEnabled = false;
        this.mbtn_checkBackup.IsEnabled = false;
      }

      // Backup needs at least one app in the list to copy.
      if (this.list_app.Items.Count != 0)
      {
        this.mbtn_backup.IsEnabled = true;
      }
      else
      {
        this.mbtn_backup.IsEnabled = false;
      }

      this.IsEnabled = true;
      this.pb_loadshow.Visibility = Visibility.Collapsed;
      this.txt_status.Text = "";
      // The worker is detached and disposed here, so LoadForm and loadWpFile must always create a
      // fresh one before they call runload.
      this.appview.loaddatabg.RunWorkerCompleted -= this.loaddata_RunWorkerCompleted;
      this.appview.loaddatabg.Dispose();
    }

    /// <summary> 读取文件列表完成时回调函数
    /// 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void loadfiles_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // Only unlocks the control. The backup buttons keep the state set when the app list or the
      // selection last changed.
      this.IsEnabled = true;
      this.pb_loadshow.Visibility = Visibility.Collapsed;
      this.txt_status.Text = "";
      this.appview.loaddatabg.RunWorkerCompleted -= this.loadfiles_RunWorkerCompleted;
      this.appview.loaddatabg.Dispose();
    }


    /// <summary>
    /// Clearing the field lets mbtn_myapp_Click build a new window next time, rather than reopening
    /// one that has closed.
    /// </summary>
    void _connectWindow_Closed(object sender, System.EventArgs e)
    {
      this._connectWindow = null;
    }


    /// <summary>挑出配置界面
    /// 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void mbtn_myapp_Click(object sender, RoutedEventArgs e)
    {
      // Clearing isLoad makes this button a forced refresh. When connected, LoadForm reads the
      // list again even if it was loaded before.
      this.appview.isLoad = false;
      if (this.unityHandler.Isconntion())
      {
        this.LoadForm();
        return;
      }

      // Not connected, so the connect dialog opens modally. It gets its Closed hook only when it
      // is created.
      if (this._connectWindow == null)
      {
        this._connectWindow = new ConnectWindow(null);
        this._connectWindow.Closed += this._connectWindow_Closed;
      }
      this._connectWindow.ShowDialog();
    }



    /// <summary>向上返回一个目录
    /// 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void mbtn_back_Click(object sender, RoutedEventArgs e)
    {
      // Drops the last "\"-separated part of the path. For example, "\Shared\Media" becomes
      // "\Shared", then "" on the next click, which disables back. A path with no backslash stays
      // as it is, and only the button is disabled.
      if (this.txt_path.Text.Contains(@"\"))
      {
        this.txt_path.Text = this.txt_path.Text.Substring(0, this.txt_path.Text.LastIndexOf(@"\"));
        if (string.IsNullOrEmpty(this.txt_path.Text))
        {
          this.mbtn_back.IsEnabled = false;
        }
      }
      else
      {
        this.mbtn_back.IsEnabled = false;
      }

      // Reloads whether or not the path changed.
      this.loadWpFile();
    }

    /// <summary>选择应用显示一些信息
    /// 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void list_app_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      // Unlike the completion of the list load, this looks only at the selected app's own backup
      // folder, so the buttons follow the selection.
      String BackupDir = this.ConfigurationManager.GetPluginConfiguration<string>(@"Config",
                                                                            @"BackupDir",
                                                                            @"DefaultDir",
                                                                            string.Format(@"{0}Backup", AppDomain.CurrentDomain.BaseDirectory));

      // 选中应用的信息
      if (this.list_app.SelectedIndex == -1)
      {
        // With nothing selected, only the details panel is cleared. The backup buttons keep their
        // last state.
        this.grid_appdata.DataContext = null;
        return;
      }

      this.grid_appdata.DataContext = this.list_app.SelectedItem as WPApps;

      // A backup for an app lives in <backup folder>\<app Guid>. Any file or subfolder there
      // enables restore, delete and open backup.
      String appBackupDir = Path.Combine(BackupDir, (this.list_app.SelectedItem as WPApps).Guid.ToString());

      if (Directory.Exists(appBackupDir)
          && (Directory.GetDirectories(appBackupDir).Length != 0 || Directory.GetFiles(appBackupDir).Length != 0))
      {
        this.mbtn_Deleted.IsEnabled = true;
        this.mbtn_restore.IsEnabled = true;
        this.mbtn_checkBackup.IsEnabled = true;
      }
      else
      {
        this.mbtn_Deleted.IsEnabled = false;
        this.mbtn_restore.IsEnabled = false;
        this.mbtn_checkBackup.IsEnabled = false;
      }
    }

    /// <summary>进入选中应用的文件目录
    /// 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OpenAppFiles_Click(object sender, RoutedEventArgs e)
    {
      // Opens the selected app's storage at its root. The path is emptied and back is disabled,
      // because there is no parent folder to return to.
      if (this.list_app.SelectedIndex == -1)
        return;

      this.list_app.Visibility = Visibility.Collapsed;
      this.dg_filelist.Visibility = Visibility.Visible;
      this.IsEnabled = false;
      this.mbtn_back.Visibility = Visibility.Visible;
      this.mbtn_back.IsEnabled = false;
      this.pb_loadshow.Visibility = Visibility.Visible;
      this.txt_path.Text = "";
      this.txt_status.Text = "我的文档";
      // The app is recorded for the view model before the worker starts, as in loadWpFile.
      this.appview.LoadingApp = (this.list_app.SelectedItem as WPApps).WPapp;
      if (!this.appview.loaddatabg.IsBusy)
      {
        this.appview.loaddatabg = new BackgroundWorker();
        this.appview.loaddatabg.RunWorkerCompleted += this.loadfiles_RunWorkerCompleted;
        this.appview.runload("", @"FileList");
      }
    }

    /// <summary>
    /// The remote app object rides in the button's Tag. Only device errors are caught and shown;
    /// any other exception is not handled here.
    /// </summary>
    private void LaunchApp_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        ((sender as Button).Tag as IRemoteApplication).Launch();
      }
      catch (Microsoft.SmartDevice.Connectivity.SmartDeviceException ex)
      {
        FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(ex.Message, @"启动失败", System.Windows.MessageBoxButton.OK);
      }
    }

    /// <summary>
    /// Same pattern as LaunchApp_Click, but it stops the app's running instances.
    /// </summary>
    private void TerminateApp_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        ((sender as Button).Tag as IRemoteApplication).TerminateRunningInstances();
      }
      catch (Microsoft.SmartDevice.Connectivity.SmartDeviceException ex)
      {
        FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(ex.Message, @"终止应用失败", System.Windows.MessageBoxButton.OK);
      }
    }

    /// <summary>卸载应用
    /// 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void UninstallApp_Click(object sender, RoutedEventArgs e)
    {
      // The product ID is read on the UI thread and handed to unityHandler.Run, which
      // UnIntsallAppFromGuid receives as its DoWork handler.
      try
      {
        var guid = ((sender as Button).Tag as IRemoteApplication).ProductID;
        // The clicked row becomes the selected one, which the completion handler removes.
        this.list_app.SelectedItem = (sender as Button).DataContext;

        this.unityHandler.BgWorker = new BackgroundWorker();
        this.unityHandler.BgWorker.DoWork += new DoWorkEventHandler(this.unityHandler.UnIntsallAppFromGuid);
        this.unityHandler.BgWorker.RunWorkerCompleted += this.UninstallApp_RunWorkerCompleted;
        // The control stays locked until UninstallApp_RunWorkerCompleted, which also lets the
        // completion handler rely on the selection set above.
        this.IsEnabled = false;
        this.pb_loadshow.Visibility = Visibility.Visible;

        this.unityHandler.Run(guid);
      }
      catch (Microsoft.SmartDevice.Connectivity.SmartDeviceException ex)
      {
        FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(ex.Message, @"卸载应用失败", System.Windows.MessageBoxButton.OK);
      }
    }

    private void UninstallApp_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // After a successful uninstall, the selected row is removed from the list; the control is
      // disabled while the worker runs, so the selection cannot change.
      if (e.Error == null && (string)e.Result == "True")
      {
        this.appview.RemoApp(this.list_app.SelectedItem as WPApps);
      }
      // The control is unlocked whether the uninstall succeeded, returned another result or threw.
      this.IsEnabled = true;
      this.pb_loadshow.Visibility = Visibility.Collapsed;

      // The worker's result, or its error, is shown as text.
      FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(e.Error != null ? e.Error.Message : (e.Result).ToString(), "", System.Windows.MessageBoxButton.OK);
    }

    /// <summary>
    /// Binds the file details panel to the chosen entry, or clears it when the selection is gone.
    /// </summary>
    private void dg_filelist_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (this.dg_filelist.SelectedIndex == -1)
        this.Grid_appfile.DataContext = null;
      else
        this.Grid_appfile.DataContext = this.dg_filelist.SelectedItem as WPAppFiles;
    }

    /// <summary>进入选中的目录
    /// 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OpenFolder_Click(object sender, RoutedEventArgs e)
    {
      // Only directories can be opened. A directory's FileName becomes the new txt_path, so entry
      // names carry their path from the storage root, and mbtn_back_Click can strip parts off the
      // end of it.
      if (!this.unityHandler.Isconntion())
      {
        return;
      }

      if ((this.dg_filelist.Items[this.dg_filelist.SelectedIndex] as WPAppFiles).IsDirectory)
      {
        this.mbtn_back.IsEnabled = true;
        this.txt_path.Text = (this.dg_filelist.SelectedItem as WPAppFiles).FileName;
        this.loadWpFile();
      }
    }

    /// <summary>下载选中的文件
    /// 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void DownloadFile_Click(object sender, RoutedEventArgs e)
    {
      // The setting is stored as text and parsed with Convert.ToBoolean. "True" or "False" in any
      // letter case work, and other text throws a FormatException.
      bool askDownloadDir = Convert.ToBoolean(this.ConfigurationManager.GetPluginConfiguration<string>(@"Config", @"AlaysAskDownloadDir", @"IsMutxeFile", @"False"));

      if (!askDownloadDir)
      {
        // Without prompting, files go to the configured download folder, with the default "<base
        // directory>Download".
        this.downloadDir = this.ConfigurationManager.GetPluginConfiguration<string>(@"Config",
                                                                            @"DownloadDir",
                                                                            @"DefaultDir",
                                                                            string.Format(@"{0}Download", AppDomain.CurrentDomain.BaseDirectory));
      }
      else
      {
        var backupfolder = new System.Windows.Forms.FolderBrowserDialog();

        backupfolder.ShowNewFolderButton = true;
        backupfolder.Description = @"收件箱目录";

        // Cancelling the folder picker ends the click before anything is locked or started.
        if (backupfolder.ShowDialog() != System.Windows.Forms.DialogResult.OK)
        {
          return;
        }

        // The chosen path gets a trailing backslash if it lacks one.
        this.downloadDir = (backupfolder.SelectedPath.EndsWith(@"\") ? backupfolder.SelectedPath : backupfolder.SelectedPath + @"\");
      }

      // The entry and the root flag are read from the controls here because the worker thread must
      // not touch the grid or the text box.
      WPAppFiles file = this.dg_filelist.Items[this.dg_filelist.SelectedIndex] as WPAppFiles;
      this.isRootPath = string.IsNullOrEmpty(this.txt_path.Text);
      this.IsEnabled = false;
      this.pb_loadshow.Visibility = Visibility.Visible;
      this.txt_status.Text = @"正在下载文件!";

      // FileTransfer_RunWorkerCompleted unlocks the control and reloads the folder after the
      // download.
      this.unityHandler.BgWorker = new BackgroundWorker();
      this.unityHandler.BgWorker.DoWork += new DoWorkEventHandler(this.DownloadFile_DoWork);
      this.unityHandler.BgWorker.RunWorkerCompleted += this.FileTransfer_RunWorkerCompleted;
      this.unityHandler.BgWorker.RunWorkerAsync(file);
    }

    private void DownloadFile_DoWork(object sender, DoWorkEventArgs e)
    {
      var file = e.Argument as WPAppFiles;
      String fileName = file.FileName;

      // Directories are skipped without any message, so only single files are downloaded.
      if (!file.IsDirectory)
      {
        // At the root, names are stripped of every backslash. For example, "\settings.xml" becomes
        // "settings.xml" before the phone is asked for it.
        if (this.isRootPath)
        {
          fileName = file.FileName.Replace(@"\", "");
        }

        //清除只读属性
        if (file.FileAttributes.HasFlag(System.IO.FileAttributes.ReadOnly))
        {
          file.FileAttributes = System.IO.FileAttributes.Archive;
        }

        // Path.GetFileName keeps only the last part, so "\Shared\a.jpg" is saved as a.jpg directly
        // inside the download folder.
        file.ISOFile.ReceiveFile(fileName, string.Format(@"{0}\{1}", this.downloadDir, Path.GetFileName(fileName)), true);
      }

      // The DoWork handler removes itself after the receive, so the worker does not keep a
      // reference to this method.
      this.unityHandler.BgWorker.DoWork -= new DoWorkEventHandler(this.DownloadFile_DoWork);
    }

    /// <summary>下载选中的文件后从手机上删除
    /// 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void MoveFile_Click(object sender, RoutedEventArgs e)
    {
      // The folder is chosen the same way as in DownloadFile_Click.
      bool askDownloadDir = Convert.ToBoolean(this.ConfigurationManager.GetPluginConfiguration<string>(@"Config", @"AlaysAskDownloadDir", @"IsMutxeFile", @"False"));

      if (!askDownloadDir)
      {
        this.downloadDir = this.ConfigurationManager.GetPluginConfiguration<string>(@"Config",
                                                                            @"DownloadDir",
                                                                            @"DefaultDir",
                                                                            string.Format(@"{0}Download", AppDomain.CurrentDomain.BaseDirectory));
      }
      else
      {
        var backupfolder = new System.Windows.Forms.FolderBrowserDialog();

        backupfolder.ShowNewFolderButton = true;
        backupfolder.Description = @"收件箱目录";

        if (backupfolder.ShowDialog() != System.Windows.Forms.DialogResult.OK)
        {
          return;
        }

        this.downloadDir = (backupfolder.SelectedPath.EndsWith(@"\") ? backupfolder.SelectedPath : backupfolder.SelectedPath + @"\");
      }

      // As in the download, the entry and the root flag are taken on the UI thread before the
      // worker starts.
      WPAppFiles file = this.dg_filelist.Items[this.dg_filelist.SelectedIndex] as WPAppFiles;
      this.isRootPath = string.IsNullOrEmpty(this.txt_path.Text);
      this.IsEnabled = false;
      this.txt_status.Text = @"正在移动文件!";
      this.pb_loadshow.Visibility = Visibility.Visible;

      this.unityHandler.BgWorker = new BackgroundWorker();
      this.unityHandler.BgWorker.DoWork += new DoWorkEventHandler(this.MoveFile_DoWork);
      this.unityHandler.BgWorker.RunWorkerCompleted += this.FileTransfer_RunWorkerCompleted;
      this.unityHandler.BgWorker.RunWorkerAsync(file);
    }

    private void MoveFile_DoWork(object sender, DoWorkEventArgs e)
    {
      var file = e.Argument as WPAppFiles;
      String fileName = file.FileName;

      // Directories are not moved, and the worker ends without an error.
      if (file.IsDirectory)
      {
        return;
      }

      if (this.isRootPath)
      {
        fileName = file.FileName.Replace(@"\", "");
      }

      // The delete on the phone runs only after ReceiveFile returns. If the copy throws, the file
      // stays on the phone and the error reaches FileTransfer_RunWorkerCompleted.
      file.ISOFile.ReceiveFile(fileName, string.Format(@"{0}\{1}", this.downloadDir, Path.GetFileName(fileName)), true);
      this.unityHandler.DeleteFile(file.ISOFile, fileName);
    }

    /// <summary>文件传输完成时回调函数
    /// 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void FileTransfer_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // Shared by download, move and upload. Only an error is reported; success shows no message.
      if (e.Error != null)
      {
        FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(e.Error.Message, @"文件传输失败", System.Windows.MessageBoxButton.OK);
      }
      this.IsEnabled = true;
      this.pb_loadshow.Visibility = Visibility.Collapsed;
      // The listing is reloaded so that moved, downloaded or uploaded files show up in the current
      // folder; the reload disables the control again until it is done.
      this.loadWpFile();
      // The handler leaves the unityHandler worker and disposes it. The reload started above runs
      // on the view model's own worker.
      this.unityHandler.BgWorker.RunWorkerCompleted -= this.FileTransfer_RunWorkerCompleted;
      this.unityHandler.BgWorker.Dispose();
    }

    /// <summary>删除选中的文件或目录
    /// 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void DeleteFile_Click(object sender, RoutedEventArgs e)
    {
      // Runs on the UI thread without a confirmation prompt. Directories are removed through the
      // storage object and files through unityHandler, then the listing is reloaded.
      WPAppFiles app = this.dg_filelist.Items[this.dg_filelist.SelectedIndex] as WPAppFiles;
      if (app.IsDirectory)
      {
        app.ISOFile.DeleteDirectory(app.FileName);
      }
      else
      {
        this.unityHandler.DeleteFile(app.ISOFile, app.FileName);
      }
      this.loadWpFile();
    }

    /// <summary>展开新建目录和状态消息框
    /// 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void mbtn_CreatFolder_Click(object sender, RoutedEventArgs e)
    {
      // Shows or hides the new folder panel on each click.
      this.Border_Creat.Visibility = (this.Border_Creat.Visibility == Visibility.Visible) ? Visibility.Collapsed : Visibility.Visible;
    }


    /// <summary>删除当前目录
    /// 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void mbtn_DeleteFolder_Click(object sender, RoutedEventArgs e)
    {
      // An empty listing ends the click before any prompt. Otherwise the user must confirm, and
      // any answer other than OK cancels.
      if (this.dg_filelist.Items.Count == 0)
      {
        return;
      }

      var result = FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(@"你也确定要删除应用的配置文件么?", @"警告", MessageBoxButton.OKCancel);
      if (!result.Value)
      {
        return;
      }

      IRemoteIsolatedStorageFile appIso = (this.list_app.Items[this.list_app.SelectedIndex] as WPApps).WPapp.GetIsolatedStore();
      // Deletes the folder being viewed, not the selected entry. The code below then moves the
      // view up one level, as mbtn_back_Click does.
      appIso.DeleteDirectory(this.txt_path.Text);

      if (this.txt_path.Text.Contains(@"\"))
      {
        this.txt_path.Text = this.txt_path.Text.Substring(0, this.txt_path.Text.LastIndexOf(@"\"));
        if (string.IsNullOrEmpty(this.txt_path.Text))
        {
          this.mbtn_back.IsEnabled = false;
        }
      }
      else
      {
        this.mbtn_back.IsEnabled = false;
      }

      this.loadWpFile();
    }

    private void mbtn_AddFiles_Click(object sender, RoutedEventArgs e)
    {
      if (this.list_app.SelectedIndex == -1)
      {
        return;
      }

      IRemoteIsolatedStorageFile appIso;

      // The storage object is fetched on the UI thread and passed as the worker argument.
      appIso = (this.list_app.Items[this.list_app.SelectedIndex] as WPApps).WPapp.GetIsolatedStore();


      var dialog = new OpenFileDialog();
      dialog.Multiselect = true;
      dialog.Title = @"选择上传文件或目录(注:目录下的文件不含子文件)";
      dialog.ShowReadOnly = false;
      // The single "*" pattern lets the dialog offer files of any name.
      dialog.Filter = @"任意文件(此应该选任意文件)|*";
      dialog.DefaultExt = "*.*";

      var result = dialog.ShowDialog();
      if (!result.Value)
      {
        return;
      }

      // The target folder is captured now, so later navigation cannot change where the files land.
      this.uploadFiles = dialog.FileNames;
      this.uploadDir = this.txt_path.Text;
      this.IsEnabled = false;
      this.pb_loadshow.Visibility = Visibility.Visible;

      this.unityHandler.BgWorker = new BackgroundWorker();
      this.unityHandler.BgWorker.DoWork += new DoWorkEventHandler(this.UploadFiles_DoWork);
      this.unityHandler.BgWorker.RunWorkerCompleted += this.FileTransfer_RunWorkerCompleted;
      this.unityHandler.BgWorker.RunWorkerAsync(appIso);
    }


    private void UploadFiles_DoWork(object sender, DoWorkEventArgs e)
    {
      IRemoteIsolatedStorageFile appIso = e.Argument as IRemoteIsolatedStorageFile;

      // The upload stops at the first file that fails, and the error goes to
      // FileTransfer_RunWorkerCompleted.
      foreach (String file in this.uploadFiles)
      {
        // A separate copy is made for the lambda so each queued status message keeps its own file
        // name.
        String current = file;
        // BeginInvoke queues the status text on the UI thread without waiting for it, because the
        // worker thread cannot touch the text block directly.
        this.Dispatcher.BeginInvoke(new Action(() =>
                                                 {
                                                   this.txt_status.Text = string.Format(@"正在上传文件:{0}", Path.GetFileName(current));
                                                 }));
        // The target is "<folder>\<name>". At the root, where uploadDir is "", a.jpg becomes
        // "\a.jpg", matching the leading backslash on root-level names.
        appIso.SendFile(current, string.Format(@"{0}\{1}", this.uploadDir, Path.GetFileName(current)), true);
      }
    }

    private void btn_CreatFolder_Click(object sender, RoutedEventArgs e)
    {
      if (string.IsNullOrEmpty(this.txt_dirName.Text))
      {
        this.txt_error.Text = "目录名称不能为空";
        return;
      }

      IRemoteIsolatedStorageFile appIso;

      appIso = (this.list_app.SelectedItem as WPApps).WPapp.GetIsolatedStore();

      // Rejects any of \ / : * ? " < > |. Any one of them keeps the panel open with the text
      // selected for editing.
      Regex reg = new Regex(@"[\\/:*?""<>|]");

      if (reg.IsMatch(this.txt_dirName.Text))
      {
        this.txt_error.Text = "目录名称不能包含非法字符";
        this.txt_dirName.Focus();
        this.txt_dirName.SelectAll();
        return;
      }

      try
      {
        // Creates the folder under the current path. For example, "" and "Logs" give "\Logs". On
        // failure the message goes to txt_error and the panel stays open.
        appIso.CreateDirectory(string.Format(@"{0}\{1}", this.txt_path.Text, this.txt_dirName.Text));

        this.loadWpFile();
        this.Border_Creat.Visibility = Visibility.Collapsed;
      }
      catch (Exception ex)
      {
        this.txt_error.Text = ex.Message;
      }

    }



    /// <summary>
    /// Does nothing when no phone is connected.
    /// </summary>
    private void mbtn_backup_Click(object sender, RoutedEventArgs e)
    {
      if (!this.unityHandler.Isconntion())
      {
        return;
      }

      String BackupDir = this.ConfigurationManager.GetPluginConfiguration<string>(@"Config",
                                                                            @"BackupDir",
                                                                            @"DefaultDir",
                                                                            string.Format(@"{0}Backup", AppDomain.CurrentDomain.BaseDirectory));

      this.IsEnabled = false;
      this.pb_loadshow.Visibility = Visibility.Visible;
      this.txt_status.Text = "正在备份应用!";
      // The subscription lets the handler's progress messages replace the status text.
      // Backup_RunWorkerCompleted removes it.
      this.unityHandler.StatusMessage += new UnityHandler.BgWorkMessageEventHandler(this.unityHandler_StatusMessage);
      this.unityHandler.BgWorker = new BackgroundWorker();
      this.unityHandler.BgWorker.RunWorkerCompleted += this.Backup_RunWorkerCompleted;

      // With no app selected, every listed app is backed up; otherwise only the selected one. The
      // same rule applies in mbtn_restore_Click.
      if (this.list_app.SelectedIndex == -1)
      {
        this.unityHandler.RunBackup(this.appview.WPAppsItems.ToList(), BackupDir, "");
      }
      else
      {
        this.unityHandler.RunBackup(new List<WPApps> { this.list_app.SelectedItem as WPApps }, BackupDir, "");
      }
    }

    private void Backup_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // A failed backup is reported and leaves the restore buttons as they were.
      if (e.Error != null)
      {
        FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(e.Error.Message, @"备份失败", System.Windows.MessageBoxButton.OK);
      }
      else
      {
        FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(@"完成!", @"提示", System.Windows.MessageBoxButton.OK);

        this.mbtn_restore.IsEnabled = true;
        this.mbtn_checkBackup.IsEnabled = true;
        this.mbtn_Deleted.IsEnabled = true;
      }

      this.IsEnabled = true;
      this.pb_loadshow.Visibility = Visibility.Collapsed;

      // The worker reference is cleared after disposal, so the next operation must assign a new
      // BgWorker first.
      this.unityHandler.BgWorker.RunWorkerCompleted -= this.Backup_RunWorkerCompleted;
      this.unityHandler.StatusMessage -= new UnityHandler.BgWorkMessageEventHandler(this.unityHandler_StatusMessage);
      this.unityHandler.BgWorker.Dispose();
      this.unityHandler.BgWorker = null;
    }



    /// <summary>
    /// Mirrors mbtn_backup_Click, but restores from the same backup folder into the connected
    /// phone.
    /// </summary>
    private void mbtn_restore_Click(object sender, RoutedEventArgs e)
    {
      if (!this.unityHandler.Isconntion())
      {
        return;
      }

      String BackupDir = this.ConfigurationManager.GetPluginConfiguration<string>(@"Config",
                                                                            @"BackupDir",
                                                                            @"DefaultDir",
                                                                            string.Format(@"{0}Backup", AppDomain.CurrentDomain.BaseDirectory));

      this.IsEnabled = false;
      this.pb_loadshow.Visibility = Visibility.Visible;
      this.txt_status.Text = "正在还原该应用!";
      this.unityHandler.StatusMessage += new UnityHandler.BgWorkMessageEventHandler(this.unityHandler_StatusMessage);
      this.unityHandler.BgWorker = new BackgroundWorker();
      this.unityHandler.BgWorker.RunWorkerCompleted += this.Restore_RunWorkerCompleted;

      if (this.list_app.SelectedIndex == -1)
      {
        this.unityHandler.RunRestore(this.appview.WPAppsItems.ToList(), BackupDir, "");
      }
      else
      {
        this.unityHandler.RunRestore(new List<WPApps> { this.list_app.SelectedItem as WPApps }, BackupDir, "");
      }
    }

    private void Restore_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // One message shows either the error text with a failure title, or a completion notice.
      FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(e.Error != null ? e.Error.Message : @"恢复完成!", e.Error != null ? @"恢复失败" : @"恢复提示", System.Windows.MessageBoxButton.OK);

      this.IsEnabled = true;
      this.pb_loadshow.Visibility = Visibility.Collapsed;

      // Removes both subscriptions so that a later backup or restore does not call this handler
      // twice.
      this.unityHandler.StatusMessage -= new UnityHandler.BgWorkMessageEventHandler(this.unityHandler_StatusMessage);
      this.unityHandler.BgWorker.RunWorkerCompleted -= this.Restore_RunWorkerCompleted;
      this.unityHandler.BgWorker.Dispose();
      this.unityHandler.BgWorker = null;
    }


    private void mbtn_Deleted_Click(object sender, RoutedEventArgs e)
    {
      // With no app selected, the whole backup folder is deleted; otherwise only that app's Guid
      // folder. Both cases ask first, and any answer other than OK cancels.
      String backupDir = this.ConfigurationManager.GetPluginConfiguration<string>(@"Config",
                                                                            @"BackupDir",
                                                                            @"DefaultDir",
                                                                            string.Format(@"{0}Backup", AppDomain.CurrentDomain.BaseDirectory));

      if (this.list_app.SelectedIndex == -1)
      {
        //删除全部备份
        var aDeleted = FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(@"你是否要永久删除可恢复文件操作对应的配置文件目录", @"警告", MessageBoxButton.OKCancel);
        if (!aDeleted.Value)
        {
          return;
        }

        this.unityHandler.RunDeleteBackupDate(backupDir);
        FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(@"删除完成!", @"提示", MessageBoxButton.OK);
      }
      else
      {
        var result = FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(@"你是否要永久删除该操作对应的配置文件目录", @"警告", MessageBoxButton.OKCancel);
        if (!result.Value)
        {
          return;
        }

        //删除该应用的备份
        Guid appGuid = (this.list_app.SelectedItem as WPApps).Guid;
        String filesDir = Path.Combine(backupDir, appGuid.ToString());
        this.unityHandler.RunDeleteBackupDate(filesDir);
        // This message is shown after RunDeleteBackupDate returns.
        FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(string.Format(@"{0} 的备份已删除!", appGuid.ToString()), @"提示", MessageBoxButton.OK);
      }

      // Both cases disable restore, delete and open backup afterwards, even if other apps still
      // have backups. Changing the selection works these states out again.
      this.mbtn_restore.IsEnabled = false;
      this.mbtn_Deleted.IsEnabled = false;
      this.mbtn_checkBackup.IsEnabled = false;
    }

    private void mbtn_checkBackup_Click(object sender, RoutedEventArgs e)
    {
      String BackupDir = this.ConfigurationManager.GetPluginConfiguration<string>(@"Config",
                                                                            @"BackupDir",
                                                                            @"DefaultDir",
                                                                            string.Format(@"{0}Backup", AppDomain.CurrentDomain.BaseDirectory));

      // With no app selected, the whole backup folder is opened. A missing folder is reported and
      // disables this button.
      if (this.list_app.SelectedIndex == -1)
      {
        if (!Directory.Exists(BackupDir))
        {
          FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(@"不存在可恢复文件操作的配置文件!",@"错误提示",MessageBoxButton.OK);

          this.mbtn_checkBackup.IsEnabled = false;
          return;
        }

        // Process.Start hands the folder path to the Windows shell, which opens it in a file
        // window.
        Process.Start(BackupDir);
        return;
      }

      String appBackupDir = Path.Combine(BackupDir, (this.list_app.SelectedItem as WPApps).Guid.ToString());

      // A selected app with no backup folder gets a message, and the button stays enabled.
      if (!Directory.Exists(appBackupDir))
      {
        FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(@"无可恢复的文件操作!",@"缺少文件",MessageBoxButton.OK);
        
        return;
      }

      Process.Start(appBackupDir);
    }

    /// <summary>显示处理过程中的状态消息
    /// 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="message"></param>
    private void unityHandler_StatusMessage(object sender, string message)
    {
      // Invoke blocks the caller until the UI thread has set the text, so status messages appear
      // in the order they were raised.
      this.Dispatcher.Invoke(new Action(() =>
                                          {
                                            this.txt_status.Text = message;
                                          }));
    }

    private void list_app_Sorting(object sender, DataGridSortingEventArgs e)
    {
      // The view model re-sorts its list. The event is not marked handled, so the grid's own
      // sorting also goes ahead.
      this.appview.AppSort();
    }
    #endregion

  }
}
