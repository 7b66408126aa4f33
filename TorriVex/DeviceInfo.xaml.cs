/*
 * Shows device information as a plugin panel by switching between two grids: Grid_first, which
 * prompts the user to connect, and Grid_ConnShow, which shows data loaded through the view model.
 * Which grid shows depends on handler.Isconntion(), checked when the control loads and again on
 * each reload click. LoadInfo is the single path that fills the view model and reveals the data
 * grid; it is public, and this control is passed to ConnectWindow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using BravatoHelper.Core.Interface;
using BravatoHelper.Core.Model;
using BravatoHelper.Core;
using System.ComponentModel;
using TorriVex.ViewsModel;

namespace TorriVex
{
    /// <summary>
    /// DeviceInfo.xaml 的交互逻辑
    /// </summary>
    [PluginInfo(
        Name = "DeviceInfo",
        GroupName = "TorriVex",
        GroupDisplayName = "应用助手",
        GroupIndex = 3,
        DisplayName = "设备信息",
        DisplayIndex = 1,
        MainVersion = 1,
        SubVersion = 2,
        BuildNumber = 0,
        IsDefault = false,
        Memo = "展示设备简要信息",
        Type = PluginType.Horizontal)]
    public partial class DeviceInfo : UserControl, IPlugin
    {
        UnityHandler handler;

        public DeviceInfo()
        {
            InitializeComponent();
            // viewModule is set by its field initializer, which runs before this constructor body,
            // so DataContext gets the live instance.
            DataContext = viewModule;
            // When IsEnabled is false, handler stays null and the Loaded handler is not attached.
            if (IsEnabled)
            {
                handler = new UnityHandler();
                this.Loaded += new RoutedEventHandler(DeviceInfo_Loaded);
            }
        }

        void DeviceInfo_Loaded(object sender, RoutedEventArgs e)
        {
            if (handler.Isconntion())
            {
                LoadInfo();
            }
            else
            {
                txt_Connstatus.Text = "请连接设备并解锁手机,松开以重试";
                Grid_ConnShow.Visibility = Visibility.Collapsed;
                Grid_first.Visibility = Visibility.Visible;
            }
        }

        #region IPlugin 成员

        public ICore CoreServices { get; set; }
        public IConfigurationManager ConfigurationManager { get; set; }
        public log4net.ILog Logger { get; set; }
        DeviceInfoViewModel viewModule = new DeviceInfoViewModel();
        /// <summary>
        /// 启动插件
        /// </summary>
        public void Start()
        {
            // When the static flag is false, the whole control is disabled and the status text
            // reports the missing SDK; otherwise Start changes nothing.
            if (!UnityHandler.IntsallSDK)
            {
                this.IsEnabled = false;
                txt_Connstatus.Text = "未安装工具sdk";
            }
            return;
        }
       
        /// <summary>
        /// 插件退出
        /// </summary>
        public void End()
        {
        }

        #endregion
        ConnectWindow connectWind;
        private void btn_Connect_Click(object sender, RoutedEventArgs e)
        {
            if (connectWind == null)
            {
                connectWind = new ConnectWindow(this);
                // Clearing the field on close makes the next click build a new window, because a
                // closed window cannot be shown again; while it is open, repeated clicks reuse and
                // activate the same one.
                connectWind.Closed += (o, s) => { connectWind = null; };
            }
            connectWind.Show();
            connectWind.Activate();
        }

        public void LoadInfo()
        {
            viewModule.LoadDeviceInfoData();

            Grid_ConnShow.Visibility = Visibility.Visible;
            Grid_first.Visibility = Visibility.Collapsed;
        }

        private void btn_Load_Click(object sender, RoutedEventArgs e)
        {
            // The connection is rechecked on every click; if it is gone, the panel falls back to
            // the connect prompt without loading.
            if (!handler.Isconntion())
            {
                Grid_ConnShow.Visibility = Visibility.Collapsed;
                Grid_first.Visibility = Visibility.Visible;
                return;
            }

            // The button stays disabled while the synchronous LoadInfo runs and is re-enabled
            // after it returns; the storyboard is started on image as controllable.
            btn_Load.IsEnabled = false;
            Storyboard loadOnMouseLeave = FindResource("btn_LoadOnMouseLeave") as Storyboard;
            loadOnMouseLeave.Begin(image, true);
            LoadInfo();
            btn_Load.IsEnabled = true;
        }

        private void btn_Disconnect_Click(object sender, RoutedEventArgs e)
        {
            // Disconnect is called only when connected, but the connect prompt is shown in either
            // case.
            if (handler.Isconntion())
            {
                UnityHandler.device.Disconnect();
            }
            Grid_ConnShow.Visibility = Visibility.Collapsed;
            Grid_first.Visibility = Visibility.Visible;
        }
    }
}
