/*
 * Collects XAP packages, lists them with their details, and installs or uninstalls them on a
 * connected device, as a plugin page inside a host application. Files arrive by drag and drop or
 * the file dialog, pass through vm.IsXAP, and are handed to vm.LoadXAPData, which fills the bound
 * list. Selecting a row stores it in curretXAP, which the single-item install and uninstall hand
 * to the UnityHandler's BackgroundWorker. Whole-list install and uninstall run their own worker
 * over dg_list.Items. Every device action first checks handler.Isconntion and offers a modal
 * ConnectWindow if needed, then disables the control and shows the progress bar until its
 * completion handler restores them.
 */
using FirstFloor.ModernUI.Windows.Controls;
using Microsoft.SmartDevice.Connectivity.Interface;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using TorriVex.ViewsModel;
using BravatoHelper.Core.Interface;
using BravatoHelper.Core.Model;
using BravatoAttribute = BravatoHelper.Core.Model.PluginInfo;

namespace TorriVex
{

 [BravatoAttribute(Name = "APPInstall",
         IsDefault = false,
         DisplayIndex = 2,
         Memo = "WP 应用游戏安装类别组元",
         GroupName = "TorriVex",
         GroupDisplayName = "应用助手",
         GroupIndex = 3,
         MainVersion = 1,
         SubVersion = 2,
         BuildNumber = 0,
         DisplayName = "应用安装", Type = PluginType.Other)]

    /// <summary>
    /// Interaction logic for APPInstall.xaml
    /// </summary>
    public partial class APPInstall : UserControl, IPlugin
    {
        List<string> validFileExtensions = new List<string>();
        /// <summary>
        /// Created only when the control is enabled at construction; it answers connection checks
        /// and runs the single-item install and uninstall workers.
        /// </summary>
        UnityHandler handler;
        /// <summary>
        /// The one modeless connection window; it is kept here so repeated clicks bring the same
        /// window forward instead of opening another.
        /// </summary>
        ConnectWindow window;
        XAPClassViewModel vm = new XAPClassViewModel();
        /// <summary>
        /// Worker for the whole-list operations, kept in a field so its own handlers can
        /// unsubscribe from it and dispose it when done.
        /// </summary>
        BackgroundWorker worker;
        /// <summary>
        /// Collects one failure line per package during a whole-list install, and feeds the summary
        /// message when the run ends.
        /// </summary>
        StringBuilder sb = new StringBuilder();
        /// <summary>
        /// The package the detail panel and single-item buttons act on; it is set from the grid
        /// selection and set to null by Remove and Clear.
        /// </summary>
        XAPClass curretXAP = new XAPClass();

        public APPInstall()
        {
            InitializeComponent();
            // Bindings in the markup resolve against vm, so the list and its loaded packages come
            // from the view model.
            this.DataContext = vm;
            if (IsEnabled)
            {
                handler = new UnityHandler();
            }
        }

     
        #region IPlugin 成员

        public ICore CoreServices
        {
            get;
            set;

        }

        /// <summary>
        /// Copied into the view model by Start, so the host must set it before calling Start.
        /// </summary>
        public BravatoHelper.Core.Interface.IConfigurationManager ConfigurationManager
        {
            get;
            set;

        }

        public log4net.ILog Logger
        {
            get;
            set;

        }

        /// <summary>
        /// Called by the host after its properties are set; without the SDK the whole control is
        /// disabled, which makes every button inert.
        /// </summary>
        public void Start()
        {
            vm.ConfigurationManager = this.ConfigurationManager;
            if (!UnityHandler.IntsallSDK)
            {
                this.IsEnabled = false;
            }
           
        }

        public void End()
        {
         
        }

        #endregion

        #region 按鈕事件
  
        /// <summary>
        /// 连接窗口
        /// </summary>
        private void ConnectionWindow_Button_Click(object sender, RoutedEventArgs e)
        {
            // A closed WPF Window cannot be shown again, so window_Closed clears the field and the
            // next click creates a fresh window.
            if (window == null)
            {
                window = new ConnectWindow(null);
                window.Closed += new EventHandler(window_Closed);
            }
            // Show keeps the window modeless, and Activate brings an already open one to the
            // front.
            window.Show();
            window.Activate();
        }


        void window_Closed(object sender, EventArgs e)
        {
            window = null;
        }

        #endregion


        #region 拖拽


        /// <summary>
        /// 拖拽
        /// </summary>
        private void dg_list_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            // Only file-list drops are accepted; any other data gets None, which shows the no-drop
            // cursor.
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
                e.Effects = System.Windows.DragDropEffects.All;
            else
                e.Effects = System.Windows.DragDropEffects.None;
        }

        /// <summary>
        /// 放下的时候返回文件名
        /// </summary>
        private void dg_list_Drop(object sender, System.Windows.DragEventArgs e)
        {
            List<string> xapFiles = new List<string> { };
            // Each read of FileDrop yields the array of full paths; the loop reads it again for
            // every index.
            int length = ((string[])e.Data.GetData(System.Windows.DataFormats.FileDrop)).Length;
            for (int i = 0; i < length; i++)
            {
                string file = ((string[])e.Data.GetData(System.Windows.DataFormats.FileDrop)).GetValue(i).ToString();
                // The extension test ignores case, as the browse dialog does, so "A.XAP" is taken.
                if (string.Equals(System.IO.Path.GetExtension(file), ".xap", StringComparison.OrdinalIgnoreCase))
                {
                    // A file passes the extension test first and then the view model's check; for
                    // example, dropping "a.xap" and "b.txt" skips b outright and sends only a to
                    // IsXAP.
                    if (vm.IsXAP(file))
                    {
                        xapFiles.Add(file);
                    }
                }
                else continue;
            }
            // Runs even when nothing qualified, in which case an empty list is passed.
            vm.LoadXAPData(xapFiles);
        }

        #endregion

        #region 按钮事件

        /// <summary>
        /// 安装选中的应用
        /// </summary>
        private void btn_Install_Click(object sender, RoutedEventArgs e)
        {
            // After the modal connect dialog closes, the connection is checked once more before
            // giving up with a status message.
            if (handler.Isconntion() == false)
            {
                ConnectWindow connectWindow = new ConnectWindow(null);
                connectWindow.ShowDialog();
                if (!handler.Isconntion())
                {
                    txt_status.Text = "设备没有连接或者其他问题请重试!";
                    return;
                }
            }

            // curretXAP starts as an empty XAPClass, so it is null only when the selected row was
            // not an XAPClass, or after its entry was removed or the list cleared.
            if (curretXAP == null)
                return;

            // Disabling the whole control blocks a second click until BgWorker_RunWorkerCompleted
            // enables it again.
            IsEnabled = false;
            pb_showprogress.Visibility = System.Windows.Visibility.Visible;
            txt_status.Text = string.Format("正在安装{0}", curretXAP.Name);
            curretXAP.Status = "正在安装";

            // A new worker for each click means handlers attached on an earlier click are not
            // attached a second time to this run.
            handler.BgWorker = new BackgroundWorker();
            handler.BgWorker.DoWork += new DoWorkEventHandler(handler.IntsallApp);

            handler.BgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BgWorker_RunWorkerCompleted);

            handler.Run(curretXAP);
        }

        #region 1.0
        /// <summary>
        /// Restores the controls after a single uninstall and shows the result object from the
        /// handler's work as both text and tooltip.
        /// </summary>
        void Uninstall_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IsEnabled = true;
            pb_showprogress.Visibility = System.Windows.Visibility.Collapsed;
            txt_status.Text = e.Result.ToString();
            txt_status.ToolTip = e.Result.ToString();
        }
    
        #endregion

        #region 1.0
        /// <summary>
        /// The tooltip repeats the result, so a message too long for the status line can still be
        /// read in full.
        /// </summary>
        void BgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (IsEnabled == false)
                IsEnabled = true;
            pb_showprogress.Visibility = System.Windows.Visibility.Collapsed;
            txt_status.Text = e.Result.ToString();
            txt_status.ToolTip = e.Result.ToString();
        }



        #endregion



        /// <summary>
        /// 从列表中移除选中的应用并删除其解压目录
        /// </summary>
        private void btn_Remove_Click(object sender, System.Windows.RoutedEventArgs e)
        {


            // With no row selected, or the entry already removed, only the detail panel is
            // cleared.
            if (dg_list.SelectedIndex == -1
                || curretXAP == null)
            {
                grid_showmessage.DataContext = null;
                return;
            }

            // The entry leaves the list before its folder is deleted. The folder is the package's
            // CacheFolder, where it was extracted, plus the file name without its extension, for
            // example "Game.xap" gives "<folder>\Game".
            vm.RemoveItem(curretXAP);

            System.IO.Directory.Delete(string.Format(@"{0}\{1}", curretXAP.CacheFolder, System.IO.Path.GetFileNameWithoutExtension(curretXAP.FileName)), true);

            // With curretXAP null, Install and Uninstall do nothing until another row is selected.
            grid_showmessage.DataContext = null;
            curretXAP = null;
        }

        private void btn_Info_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            XapInfoPage xp;

            if (dg_list.SelectedIndex != -1)
            {
                // The selected row is passed as an XAPClass and the details are shown in a modal
                // dialog.
                xp = new XapInfoPage(dg_list.SelectedItem as XAPClass);
                xp.ShowDialog();
            }

        }

        /// <summary>
        /// 为选中ITEM时改变右边说明
        /// </summary>
        private void dg_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // When the selection is cleared (index -1), curretXAP and the panel keep the last
            // selected entry.
            if (dg_list.SelectedIndex != -1)
            {
                curretXAP = dg_list.SelectedItem as XAPClass;
                grid_showmessage.DataContext = curretXAP;
            }
        }

        /// <summary>
        /// 安装列表中的全部应用
        /// </summary>
        private void btn_UpgradeXAP_Click(object sender, RoutedEventArgs e)
        {
            // An empty list returns before any connection check or dialog.
            if (dg_list.Items.Count <= 0)
                return;

            if (handler.Isconntion() == false)
            {
                ConnectWindow connectWindow = new ConnectWindow(null);
                connectWindow.ShowDialog();
                if (handler.Isconntion() == false)
                {
                    txt_status.Text = "设备没有连接或者其他问题请重试!";
                    return;
                }
            }

            IsEnabled = false;
            pb_showprogress.Visibility = System.Windows.Visibility.Visible;

            worker = new BackgroundWorker();


            // DoWork and RunWorkerCompleted both name LoadXAPNewVersion; the compiler picks the
            // overload whose parameters match each delegate type.
            worker.DoWork += new DoWorkEventHandler(LoadXAPNewVersion);

            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(LoadXAPNewVersion);

            // Cleared so that failures from an earlier run do not show up in this run's summary.
            sb.Clear();

            worker.RunWorkerAsync();
        }



        /// <summary>
        /// Runs on a worker thread; text on screen is set through Dispatcher.Invoke because WPF
        /// elements may only be touched on their own thread.
        /// </summary>
        private void LoadXAPNewVersion(object sender, DoWorkEventArgs e)
        {

            for (int i = 0; i < dg_list.Items.Count; i++)
            {
                XAPClass xap = dg_list.Items[i] as XAPClass;

                Dispatcher.Invoke(new Action(delegate { txt_status.Text = string.Format("正在安装 {0}", xap.Name); }));

                xap.Status = "正在安装";
                try
                {
                    // An installed package is updated in place; otherwise its Guid is passed as
                    // both the product and instance identifiers to a new install. In both cases
                    // the icon and manifest paths are applied afterward through SetAppInfo.
                    if (UnityHandler.device.IsApplicationInstalled(xap.Guid))
                    {
                        UnityHandler.device.GetApplication(xap.Guid).UpdateApplication(xap.Genre, "", xap.FileName);

                        IRemoteApplication app = UnityHandler.device.GetApplication(xap.Guid);

                        handler.SetAppInfo(app, xap.IconPath, xap.XMLPath);
                    }
                    else
                    {
                        IRemoteApplication app = UnityHandler.device.InstallApplication(xap.Guid, xap.Guid, xap.Genre, "", xap.FileName);

                        handler.SetAppInfo(app, xap.IconPath, xap.XMLPath);
                    }

                    xap.Status = "安装完成";
                }
                catch
                {
                    // Any exception marks just this package as failed and the loop goes on; for
                    // example, two failures leave "A 安装失败\r\nB 安装失败" for the summary.
                    sb.Append(string.Format("{0} 安装失败\r\n", xap.Name));
                    xap.Status = "安装失败";
                }
            }

            // Removal works with a new delegate instance because delegates compare equal by target
            // and method.
            worker.DoWork -= new DoWorkEventHandler(LoadXAPNewVersion);
        }


        private void LoadXAPNewVersion(object sender, RunWorkerCompletedEventArgs e)
        {
            IsEnabled = true;

            pb_showprogress.Visibility = System.Windows.Visibility.Collapsed;

            txt_status.Text = "";

            // Shows the collected failure lines if there are any, otherwise the all-done text.
            ModernDialog.ShowMessage(sb.Length > 0 ? string.Format("{0}", sb.ToString()) : "全部安装完成", "提示", System.Windows.MessageBoxButton.OK);

            // Unsubscribes before disposing, so this worker holds no reference back to the page.
            worker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(LoadXAPNewVersion);
            worker.Dispose();
        }


        /// <summary>
        /// 清除所有
        /// </summary>
        private void btn_Clear_Click(object sender, RoutedEventArgs e)
        {
            // Each extracted folder (under the entry's CacheFolder) is deleted only if it exists, so
            // entries whose folder is already gone are skipped without error.
            if (dg_list != null && dg_list.Items.Count > 0)
            {
                foreach (object item in dg_list.Items)
                {
                    // Each extracted folder is named after its file without the extension and sits
                    // under the entry's CacheFolder.
                    XAPClass xap = item as XAPClass;//转成配置模块
                    if (System.IO.Directory.Exists(
                        string.Format(@"{0}\{1}", xap.CacheFolder, System.IO.Path.GetFileNameWithoutExtension(xap.FileName))))
                    {
                        System.IO.Directory.Delete(
                        string.Format(@"{0}\{1}", xap.CacheFolder, System.IO.Path.GetFileNameWithoutExtension(xap.FileName)), true);
                    }
                }
            }

            this.grid_showmessage.DataContext = null;
            // Clears the selection state before the items, so the single-item buttons do nothing
            // until a new row is chosen.
            curretXAP = null;
            vm.XAPItems.Clear();
        }
        #endregion







        #region 不常用

        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            // Matching of the *.XAP filter in the standard Windows file dialog ignores case, and
            // several files can be picked at once.
            OpenFileDialog dlg = new OpenFileDialog();
            List<string> xapFiles = new List<string>();
            dlg.DefaultExt = "XAP File|*.XAP";//设定打开默认文件类型
            dlg.Filter = "XAP File|*.XAP"; //筛选文件类型
            dlg.Multiselect = true;
            dlg.Title = "请选择文件";
            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {
                string[] files = dlg.FileNames;
                for (int i = 0; i < files.Length; i++)
                {
                    string fileName = files[i];
                    // Selected files still go through the view model's XAP check, and those that
                    // fail it are silently left out.
                    if (vm.IsXAP(fileName))
                    {
                        xapFiles.Add(fileName);
                    }
                    else continue;

                }
                vm.LoadXAPData(xapFiles);
            }
        }

        /// <summary>
        /// 卸载列表中的全部应用
        /// </summary>
        private void btn_UninstallAll_Click(object sender, RoutedEventArgs e)
        {
            if (handler.Isconntion() == false)
            {
                ConnectWindow connectWindow = new ConnectWindow(null);
                connectWindow.ShowDialog();
                // After a second failed attempt, one more dialog is shown, and the uninstall goes
                // ahead only if the device is then connected.
                if (handler.Isconntion() == false)
                {
                    new ConnectWindow(null).ShowDialog();
                    if (!handler.Isconntion())
                    {
                        txt_status.Text = "设备没有连接或者其他问题请重试!";
                        return;
                    }
                }
            }

            IsEnabled = false;
            pb_showprogress.Visibility = System.Windows.Visibility.Visible;
            // A fresh worker for each run, wired to the list-walk and its completion handler.
            worker = new BackgroundWorker();

            worker.DoWork += new DoWorkEventHandler(CheckIsInstall);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CheckIsInstallWorkerCompleted);

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// 卸载选中的应用
        /// </summary>
        private void btn_UninstallXAPs_Click(object sender, RoutedEventArgs e)
        {
            if (handler.Isconntion() == false)
            {
                ConnectWindow connectWindow = new ConnectWindow(null);
                connectWindow.ShowDialog();
                if (!handler.Isconntion())
                {
                    txt_status.Text = "设备没有连接或者其他问题请重试!";
                    return;
                }
            }

            // Checked only after the connection step, so the connect dialog may appear even when
            // nothing is selected.
            if (curretXAP == null)
            {
                return;
            }

            IsEnabled = false;
            pb_showprogress.Visibility = System.Windows.Visibility.Visible;
            txt_status.Text = string.Format("正在卸载{0}", curretXAP.Name);

            curretXAP.Status = "正在卸载";

            handler.BgWorker = new BackgroundWorker();
            // The handler's own method does the work on the entry handed to Run;
            // Uninstall_RunWorkerCompleted shows its result.
            handler.BgWorker.DoWork += new DoWorkEventHandler(handler.UnIntsallAppFromXAPClass);

            handler.BgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Uninstall_RunWorkerCompleted);

            handler.Run(curretXAP);
        }








        /// <summary>
        /// 遍历列表，卸载手机中已安装的应用
        /// </summary>
        private void CheckIsInstall(object sender, DoWorkEventArgs e)
        {
            // Each package is uninstalled only if the device reports it installed; packages that
            // are not installed are marked as such and left alone.
            for (int i = 0; i < dg_list.Items.Count; i++)
            {
                XAPClass xap = dg_list.Items[i] as XAPClass;

                Dispatcher.Invoke(new Action(delegate { txt_status.Text = string.Format("正在卸载 {0}", xap.Name); }));

                xap.Status = "正在卸载";
                try
                {
                    if (UnityHandler.device.IsApplicationInstalled(xap.Guid))
                    {
                        IRemoteApplication app = UnityHandler.device.GetApplication(xap.Guid);

                        app.Uninstall();

                        xap.Status = "已卸载";
                    }
                    else
                    {
                        xap.Status = "未安装";
                    }
                }
                catch
                {
                    // A failure marks only this entry; the final message does not tell failures
                    // apart, so per-package results show only in each Status.
                    xap.Status = "卸载失败";
                }
            }

            worker.DoWork -= new DoWorkEventHandler(CheckIsInstall);
        }

        /// <summary>
        /// 遍历卸载完成
        /// </summary>
        void CheckIsInstallWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after the list walk; it restores the controls, then unsubscribes and disposes
            // the worker, as the install summary does.
            IsEnabled = true;

            txt_status.Text = "卸载已完成";
            pb_showprogress.Visibility = System.Windows.Visibility.Collapsed;
            ModernDialog.ShowMessage("所选应用已卸载完成", "提示", System.Windows.MessageBoxButton.OK);
            worker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(CheckIsInstallWorkerCompleted);
            worker.Dispose();
        }


        #endregion
    }


}
