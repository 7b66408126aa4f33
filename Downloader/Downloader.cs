/*
 * Keeps a queue of download tasks and runs them one at a time inside a plugin UI control.
 * AddDownloadTask and AddPrivateDownloadTask each build a DownloadTask from a URL list, give it
 * the logger, the hash checker and a finish handler, append it to the view model's Tasks, and then
 * call StartNextTask. StartNextTask holds a lock and starts the first waiting task only when no
 * task is active. When a task succeeds, the finish handler removes it, starts the next one and
 * reports its callback data to the FinishedTasks service; a failure is only logged and announced.
 * CoreServices, ConfigurationManager and Logger must be assigned before Start or before any task
 * is added, because these paths use them without null checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BravatoHelper.Core.Interface;
using BravatoHelper.Core.Model;
using System.ComponentModel;
using log4net;
using System.Windows.Threading;
using FirstFloor.ModernUI.Windows.Navigation;
using FirstFloor.ModernUI.Windows.Controls;


namespace Downloader
{
    [PluginInfo(DisplayIndex = 1,
                Memo = "下载任务列表",
                DisplayName = "下载任务列表",
                IsDefault = false,
                GroupDisplayName = "下载管理",
                GroupIndex = 4,
                Name = "TaskList",
                MainVersion = 1, SubVersion = 1, BuildNumber = 1062, GroupName = "Downloader",
                Type = PluginType.UI)]
    public partial class Downloader : UserControl, IPlugin
    {
        /// <summary>
        /// Backing field for ViewModel, which fills it lazily; the constructor's DataContext
        /// assignment is the first access, so the field is set from construction on.
        /// </summary>
        public DownloadViewModel _viewModel;
        /// <summary>
        /// Shared by every StartNextTask call, so the idle check and the start of a task run as one
        /// step relative to other callers (adds, finish events, deletes).
        /// </summary>
        private readonly object _syncRoot = new object();

        public DownloadViewModel ViewModel
        {
            get
            {
                return _viewModel ?? (_viewModel = new DownloadViewModel());
            }
        }

        public Downloader()
        {
            InitializeComponent();
            this.DataContext = this.ViewModel;
        }

        #region IPlugin Members

        public ICore CoreServices { get; set; }
        public IConfigurationManager ConfigurationManager { get; set; }

        public ILog Logger { get; set; }

        public void Start()
        {
            ConfigurationManager.ConfigurationChanged += new ConfigurationChangedHandler(ConfigurationManager_ConfigurationChanged);
        }

        public void End()
        {
            // A new delegate for the same method and target compares equal, so this removes the
            // handler that Start added. Every task is stopped, including ones still waiting.
            ConfigurationManager.ConfigurationChanged -= new ConfigurationChangedHandler(ConfigurationManager_ConfigurationChanged);
            foreach (var task in this.ViewModel.Tasks)
            {
                task.Stop();
            }
        }

        #endregion

        #region IPlugin Members


        void ConfigurationManager_ConfigurationChanged(object sender, ConfigurationChangedEventArgs e)
        {

        }

        #endregion

        /// <summary>
        /// urls holds one or more URLs joined by Constant.URL_SPLITER, and empty pieces are
        /// dropped. Input with no non-empty piece makes fileurls[0] throw. For example, "u1",
        /// separator, separator, "u2" gives [u1, u2] and FileName u1.
        /// </summary>
        public SerializableDictionary<string, string> AddDownloadTask(string urls, string callbackTitle, string callbackServiceName, string callbackFunctionName, string callbackArgs, string romID)
        {
            List<string> fileurls = urls.Split(new string[] { Constant.URL_SPLITER }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // The target folder is read from the plugin configuration, with "" as the default.
            var task = new DownloadTask(fileurls, null, ConfigurationManager.GetPluginConfiguration<string>(
                ConfigurationKeys.DownloadConfigurationKey, ConfigurationKeys.DownloadPathConfigurationKey, ConfigurationKeys.DownloadConfigurationPath, ""), false, romID);
            task.RomID = romID;
            task.FileName = fileurls[0];
            task.Logger = Logger;

            task.HashChecker = CoreServices.HashCheck;

            task.DownloadTaskFinished += new EventHandler<DownloadTaskFinishedEventArgs>(task_DownloadTaskFinished);
            task.CallbackTitle = callbackTitle;
            task.CallbackServiceName = callbackServiceName;
            task.CallbackFunctionName = callbackFunctionName;
            task.CallbackArgs = callbackArgs;
            // The task is added before StartNextTask runs, so it is started at once if the queue
            // is idle.
            this.ViewModel.Tasks.Add(task);

            StartNextTask();

            // Success means only that the task was queued. Completion is reported later through
            // task_DownloadTaskFinished.
            return this.CoreServices.MakeServicesResult(true, "下载任务成功加入队列中",
                                                       new SerializableDictionary<string, string>());

        }
        //下载文件到指定路径
        public SerializableDictionary<string, string> AddPrivateDownloadTask(string urls, string downloadPath)
        {
            // Same flow as AddDownloadTask, but it uses the given folder and an empty RomID and
            // sets no callback fields. Such tasks hide btnShowInfo when selected.
            List<string> fileurls = urls.Split(new string[] { Constant.URL_SPLITER }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var task = new DownloadTask(fileurls, null, downloadPath, false,"");
            task.FileName = fileurls[0];
            task.Logger = Logger;
            task.HashChecker = CoreServices.HashCheck;
            task.DownloadTaskFinished += new EventHandler<DownloadTaskFinishedEventArgs>(task_DownloadTaskFinished);
            this.ViewModel.Tasks.Add(task);
            StartNextTask();

            return this.CoreServices.MakeServicesResult(true, "下载任务成功加入队列中",
                                                       new SerializableDictionary<string, string>());

        }

        public void StartNextTask()
        {
            lock (_syncRoot)
            {
                // Any task outside Completed, Canceled, Waiting and Paused blocks a new start, so at
                // most one task is started per call.
                if (this.ViewModel.Tasks.Any(e => e.GetStatus() != DownLoadHelper.DownloadStatus.Completed
                                                  && e.GetStatus() != DownLoadHelper.DownloadStatus.Canceled
                                                  && e.GetStatus() != DownLoadHelper.DownloadStatus.Waiting
                                                  && e.Status != "已暂停"))
                {
                    return;
                }
                // Picks the first task in list order whose Status text is "等待中". For tasks
                // [Completed, waiting A, waiting B], A starts. B waits until A's finish event or a
                // delete calls StartNextTask again.
                foreach (var task in this.ViewModel.Tasks)
                {

                    if (task.Status != "等待中")
                    {
                        continue;
                    }

                    task.StartDownload();
                    return;
                }
            }
        }


        void task_DownloadTaskFinished(object sender, DownloadTaskFinishedEventArgs e)
        {
            // sender is the DownloadTask raising the event, since the handler is only attached to
            // tasks in the two Add methods.
            var task = sender as DownloadTask;
            if (e.Succeed == true)
            {
                // The finished task is removed before the next start, so the list only keeps
                // unfinished tasks. The local task variable keeps it alive for the logging and
                // callback below.
                this.ViewModel.Tasks.Remove(task);
                this.StartNextTask();
                this.Logger.Info("下载任务完成:"+task.FileName+"  "+task.FileCount);
                // Queued on the control's dispatcher so the FinishedTasks call runs on the UI
                // thread after this handler returns.
                Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (Action)delegate
                {
                    // Parameters go in the order title, service name, function name, args, file
                    // names, RomID.
                    this.CoreServices.GetPluginResult("FinishedTasks", new ServiceArg() { FunctionName = "AddTask", Parameters = new[] { task.CallbackTitle, task.CallbackServiceName, task.CallbackFunctionName, task.CallbackArgs, task.FileNames,task.RomID } });
                });
            }
            else
            {
                // A failed task stays in the list and this branch starts no other task.
                this.Logger.Info("下载任务有错误,稍后继续下载:" + task.FileName + "  " + task.FileCount);
            }
            // A notification is sent for both outcomes, prefixed by the result.
            this.CoreServices.SendNotification(this, (e.Succeed ? "下载完成:" : "下载出错,已暂停:") + task.FileName);
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (LstDownloadTasks.SelectedItem == null)
            {
                return;
            }
            var task = (DownloadTask)LstDownloadTasks.SelectedItem;
            // The task is stopped before removal, and the queue is re-checked because removing it
            // may leave no active task.
            task.Stop();
            this.ViewModel.Tasks.Remove(task);
            this.StartNextTask();
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            if (LstDownloadTasks.SelectedItem == null)
            {
                return;
            }
            var task = (DownloadTask)LstDownloadTasks.SelectedItem;
            // Resume does not go through StartNextTask, and the buttons are toggled at once
            // without waiting for the task's status to change.
            task.Resume();
            btnStart.IsEnabled = false;
            btnPause.IsEnabled = true;
        }

        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            if (LstDownloadTasks.SelectedItem == null)
            {
                return;
            }
            var task = (DownloadTask)LstDownloadTasks.SelectedItem;
            task.Pause();
            btnStart.IsEnabled = true;
            btnPause.IsEnabled = false;
        }

        /// <summary>
        /// Sets the button states from the selected task's status, so that only the action valid
        /// for that state is enabled.
        /// </summary>
        private void LstDownloadTasks_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (LstDownloadTasks.SelectedItem == null)
            {
                return;
            }
            var task= (DownloadTask)LstDownloadTasks.SelectedItem;
            global::Downloader.DownLoadHelper.DownloadStatus status;
            status = task.GetStatus();
            switch (status)
            {
                case global::Downloader.DownLoadHelper.DownloadStatus.Paused:
                    btnPause.IsEnabled = false;
                    btnStart.IsEnabled = true;
                    break;
                case global::Downloader.DownLoadHelper.DownloadStatus.Downloading:
                    btnStart.IsEnabled = false;
                    btnPause.IsEnabled = true;
                    break;
                case global::Downloader.DownLoadHelper.DownloadStatus.Pausing:
                // Pausing and any other status, such as Waiting or Completed, disable both
                // buttons.
                default:
                    btnStart.IsEnabled = false;
                    btnPause.IsEnabled = false;
                    break;
            }
            // Detail info only makes sense for tasks with a RomID. Private downloads always have
            // "".
            btnShowInfo.Visibility = (task.RomID != "") ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        //显示下载完成后的回调 
        private void btnRun_Click(object sender, RoutedEventArgs e)
        {
            if (LstDownloadTasks.SelectedItem == null)
            {
                return;
            }
            var task = (DownloadTask)LstDownloadTasks.SelectedItem;
            // An empty title marks a task without a callback.
            if (task.CallbackTitle == "")
            {
                return;
            }
            Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (Action)delegate
            {
                // Unlike the FinishedTasks call, only the callback args and file names are passed
                // to the callback function.
                this.CoreServices.GetPluginResult(task.CallbackServiceName, new ServiceArg() { FunctionName = task.CallbackFunctionName, Parameters = new[] { task.CallbackArgs, task.FileNames } });
            });
            var frame = NavigationHelper.FindFrame(null, this);
            // The callback service name also serves as the page URI, so it must be a valid
            // navigation path.
            frame.Source = new Uri(task.CallbackServiceName, UriKind.RelativeOrAbsolute);
        }

        private  void btnShowInfo_Click(object sender, RoutedEventArgs e)
        {
            if (LstDownloadTasks.SelectedItem == null)
            {
                return;
            }
            var task = (DownloadTask)LstDownloadTasks.SelectedItem;
            if (task.RomID == "")
            {
                return;
            }
            Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (Action)delegate
            {
                // The RomDetail service gets the ROM id first, and the frame then navigates to the
                // RomDetail page that shows it.
                this.CoreServices.GetPluginResult("RomDetail.GetDetail", new ServiceArg() { FunctionName = "GetDetail", Parameters = new[] { task.RomID } });
            });
            var frame = NavigationHelper.FindFrame(null, this);
            frame.Source = new Uri("/RomDetail;component/RomDetail.xaml", UriKind.RelativeOrAbsolute);
        }
    }
}
