/*
 * A WPF plugin control keeps the list of finished download tasks, saves that list to a file, and
 * lets the user delete a task, run its callback, show ROM details or open the download folder. The
 * host must set CoreServices, ConfigurationManager and Logger before it calls Start, AddTask or
 * End, because those methods use them. Start loads the saved tasks into the shared view model, and
 * End saves them back. AddTask and delete rewrite the file straight away. Each task is stored as
 * one encrypted line, in the file named by the "FinishedTasks"/"SaveFile" plugin setting.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using log4net;
using BravatoHelper.Core.Interface;
using System.ComponentModel;
using BravatoHelper.Core.Model;

namespace Downloader
{
    [PluginInfo(Name = "FinishedTasks", GroupName = "Downloader", GroupDisplayName = "下载管理", DisplayName = "已完成的任务", DisplayIndex = 2, GroupIndex = 4, IsDefault = false, Memo = "下载任务列表", Type = PluginType.UserPlugin, BuildNumber = 1 * 1000 + 59, MainVersion = 1, SubVersion = 1)]
    public partial class FinishedTasks : UserControl, IPlugin
    {
        public FinishedTaskViewModel _viewModel;
        public FinishedTaskViewModel ViewModel
        {
            // The view model is created on first access. The constructor reads it, so DataContext
            // and every later use of Tasks share one instance.
            get { return _viewModel??(_viewModel=new FinishedTaskViewModel() ); }
        }
        public FinishedTasks()
        {
            InitializeComponent();
            DataContext = ViewModel;
        }

        #region IPlugin 成员

        /// <summary>
        /// Has no body. Start attaches it and End detaches it.
        /// </summary>
        void ConfigurationManager_ConfigurationChanged(object sender, ConfigurationChangedEventArgs e)
        {
        }

        /// <summary>
        /// Host-injected services used for encryption, service calls and building results.
        /// </summary>
        public BravatoHelper.Core.Interface.ICore CoreServices { get ; set; }

        public BravatoHelper.Core.Interface.IConfigurationManager ConfigurationManager {get ;set ; }

        public log4net.ILog Logger { get; set; } 

        public void Start()
        {
            // Subscribes first, then appends the saved tasks to whatever Tasks already holds.
            ConfigurationManager.ConfigurationChanged += new ConfigurationChangedHandler(ConfigurationManager_ConfigurationChanged);
            LoadDownloadTasksToPlaylist();

        }

        public void End()
        {
            // Removing a new delegate with the same target and method detaches the one added in
            // Start.
            ConfigurationManager.ConfigurationChanged -= new ConfigurationChangedHandler(ConfigurationManager_ConfigurationChanged);
            // Writes the current list so the file matches it when the plugin stops.
            SaveDownloadTasks(); 
        }
        #endregion

        #region 方法
        /// <summary>
        /// Builds a task from the callback data, appends it, rewrites the whole save file, then
        /// returns a success result with an empty dictionary built by CoreServices.
        /// </summary>
        public SerializableDictionary<string, string> AddTask(string callbackTitle, string callbackServiceName,
            string callbackFunctionName, string callbackArgs, string files, string romID)
        {
            Logger.Info("A");
            FinishedTask newTask = new FinishedTask(callbackTitle, callbackServiceName, callbackFunctionName,
                callbackArgs, files, romID);
            newTask.RomID = romID;
            ViewModel.Tasks.Add(newTask);
            Logger.Info("B");
            // The entire list is written again on every add, so the cost grows with the number of
            // tasks.
            SaveDownloadTasks();
            return CoreServices.MakeServicesResult(true, "", new SerializableDictionary<string, string>());
        }
        private void ChangeButtonEnabled()
        {
            // With no selection the buttons keep the content and visibility from the previous
            // selection.
            if (LstDownloadTasks.SelectedItem == null)
            {
                return;
            }
            FinishedTask task = (FinishedTask)LstDownloadTasks.SelectedItem;
            btnRun.Content = task.CallbackTitle;

            // An empty callback title hides the run button, and an empty RomID hides the info
            // button.
            if (task.CallbackTitle != "")
            {
                btnRun.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                btnRun.Visibility = Visibility.Collapsed;
            }
            if (task.RomID != "")
            {
                btnShowInfo.Visibility= System.Windows.Visibility.Visible;
            }
            else
            {
                btnShowInfo.Visibility=Visibility.Collapsed;
            }
        }
        private void SaveDownloadTasks()
        {
            // Appending "" turns a null setting into a non-null string.
            string saveFile = ConfigurationManager.GetPluginConfiguration<string>("FinishedTasks", "SaveFile", "", "") + "";
            if (File.Exists(saveFile))
            {
                // The file is deleted first because OpenOrCreate does not truncate, so longer old
                // content could otherwise remain after the new lines.
                File.Delete(saveFile);
            }
            FileStream fs = new FileStream(saveFile, FileMode.OpenOrCreate, FileAccess.Write); //创建写入文件 
            StreamWriter sw = new StreamWriter(fs);
            //开始写入
            foreach (FinishedTask task in ViewModel.Tasks)
            {
                // One line per task: its info string encrypted by CoreServices. Loading reverses
                // this with Decrypt and the string constructor of FinishedTask.
                sw.WriteLine(CoreServices.Encrypter.Encrypt(task.GetInfoString()));
            }
            //关闭流
            sw.Close();
            fs.Close();
        }
        private void LoadDownloadTasksToPlaylist()
        {

            // Uses the same setting as SaveDownloadTasks, so both read and write one file.
            string saveFile = ConfigurationManager.GetPluginConfiguration<string>("FinishedTasks", "SaveFile", "", "") + "";
            // If no file exists, no tasks are loaded and Tasks is left unchanged.
            if (!File.Exists(saveFile))
            {
                return;
            }
            FileStream fs = new System.IO.FileStream(saveFile, System.IO.FileMode.Open, System.IO.FileAccess.Read); //读取文件
            StreamReader sr = new StreamReader(fs);
            sr.BaseStream.Seek(0, SeekOrigin.Begin);
            try
            {
                string line = sr.ReadLine();
                while (line != null)
                {
                    // A line that fails to decrypt or parse throws here, and tasks read before it
                    // stay in the list; the streams are still closed below.
                    FinishedTask newTask = new FinishedTask(CoreServices.Encrypter.Decrypt(line));
                    ViewModel.Tasks.Add(newTask);//加到播放列表
                    line = sr.ReadLine();
                }
            }
            finally
            {
                //关闭此文件
                sr.Close();
                fs.Close();
            }
        }
        #endregion

        #region UI事件处理
        private void LstDownloadTasks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ChangeButtonEnabled();
        }


        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (LstDownloadTasks.SelectedItem == null) return;
            // Removes the task and saves, so the file no longer holds it.
            ViewModel.Tasks.Remove((FinishedTask)LstDownloadTasks.SelectedItem);
            SaveDownloadTasks();
        }


        private void btnRun_Click(object sender, RoutedEventArgs e)
        {
            ModernFrame frm;
            if (LstDownloadTasks.SelectedItem == null) return;

            FinishedTask task = ((FinishedTask)LstDownloadTasks.SelectedItem);
            if (task.CallbackTitle == "")
            {
                return;
            }

            // The service call is queued at DataBind priority, so it runs after this handler
            // returns, which is after the frame navigation below. Its parameters are the task's
            // callback arguments and file names.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, (Action)
                delegate()
                {
                    CoreServices.GetPluginResult(task.CallbackServiceName, new ServiceArg()
                    {
                        FunctionName = task.CallbackFunctionName,
                        Parameters = new string[] { task.CallbackArgs, task.FileNames }//下载完的页面可能会使用到的参数
                    });

                });
            frm = NavigationHelper.FindFrame(null, this);
            // CallbackServiceName is used both as the service name above and as the navigation
            // URI.
            frm.Source = new Uri(task.CallbackServiceName, UriKind.RelativeOrAbsolute);
        }


        private void btnShowInfo_Click(object sender, RoutedEventArgs e)
        {
            ModernFrame frm;
            if (LstDownloadTasks.SelectedItem == null)
            {
              return;                
            }
            FinishedTask task = ((FinishedTask)LstDownloadTasks.SelectedItem);
            if (task.RomID == "")
            {
                return;
            }

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, (Action)
                delegate()
                {
                    // Queued in the same way as in btnRun_Click, with a fixed service and function
                    // name and the RomID as the only parameter.
                    CoreServices.GetPluginResult("RomDetail.GetDetail", new ServiceArg()
                    {
                        FunctionName = "GetDetail",
                        Parameters = new string[] {task.RomID }//下载完的页面可能会使用到的参数
                    });

                });
            // This assumes the control is hosted inside a ModernFrame; otherwise frm is null and this throws.
            frm = NavigationHelper.FindFrame(null, this);
            // Navigates to the RomDetail page. The queued detail request runs after this.
            frm.Source = new Uri("/RomDetail;component/RomDetail.xaml", UriKind.RelativeOrAbsolute);

        }


        private void btnOpenDownloadDir_Click(object sender, RoutedEventArgs e)
        {
            // The directory comes from the download settings, with an empty default.
            string dir = ConfigurationManager.GetPluginConfiguration<string>(ConfigurationKeys.DownloadConfigurationKey, ConfigurationKeys.DownloadPathConfigurationKey, ConfigurationKeys.DownloadConfigurationPath, "");
            // Opens Windows Explorer at the configured download directory.
            Process.Start("explorer.exe", dir);
        }


        #endregion
    }
}
