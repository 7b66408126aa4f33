/*
 * Hosts a plugin control that flashes a ROM image through FlashDllCaller (Fdc), running the work
 * as a chain of background-worker runs. FlashReady points Fdc at a folder and wires its status and
 * progress events. The flash button then either starts flashing at once or first reboots the
 * phone. Each finished reboot or flash goes to a RunWorkerCompleted handler that is attached just
 * before the run and detached when it fires. The flags _noticed, _completed and _retry decide what
 * each handler does next, and the ROM folder is deleted once the chain ends.
 */
#region

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using FirstFloor.ModernUI.Windows.Controls;
using log4net;
using ROMFlasher.NokiaLib;
using BravatoHelper.Core.Interface;
using BravatoHelper.Core.Model;

#endregion

namespace ROMFlasher
{
    /// <summary>
    ///     NokiaFlasher.xaml 的交互逻辑
    /// </summary>
    [PluginInfo(DisplayName = "诺基亚刷机", GroupName = "RomFlasher", Name = "NokiaFlasher",
        GroupDisplayName = "刷机助手", DisplayIndex = 3, GroupIndex = 2, MainVersion = 1, SubVersion = 0, BuildNumber = 6,
        IsDefault = false, Memo = "诺基亚WP8 ROM刷机组件", Type = PluginType.Tool)]
    public partial class NokiaFlasher : UserControl, IPlugin
    {
        /// <summary>
        /// Set after a successful flash, so the reboot that follows shows success instead of
        /// starting a new flash.
        /// </summary>
        private bool _noticed;
        /// <summary>
        /// Retries left after a failed flash; refilled to 3 once it reaches 0.
        /// </summary>
        private int _retry = 0;
        /// <summary>
        /// Set when retries run out, so the next successful reboot clears the ROM path and deletes
        /// the folder instead of flashing.
        /// </summary>
        private bool _completed;
        private string _path;
        private string _flashTime;
        /// <summary>
        /// Start time of the latest reboot or flash, used for the elapsed time in the log and in
        /// the success dialog.
        /// </summary>
        public DateTime time;
        public FlashDllCaller Fdc;


        public NokiaFlasher()
        {
            // Trace of the failure path: failures seen with 3, 2 and 1 each restart the flash and
            // count down, and a failure seen at 0 gives up, so there are four attempts in all.
            _retry = 3;
            Fdc = new FlashDllCaller();
            InitializeComponent();
            Loaded += delegate
            {
                // Built from the application base directory, so the image loads whatever the
                // current working directory is.
                iamge.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + @"Images\usbconnected.png"));
            };
        }

        public ICore CoreServices { get; set; }

        public IConfigurationManager ConfigurationManager { get; set; }

        public ILog Logger { get; set; }

        public void Start()
        {
        }

        public void End()
        {
            // Removes the extracted ROM folder and all of its contents when the plugin ends.
            if (Directory.Exists(Fdc.FolderPath))
            {
                Directory.Delete(Fdc.FolderPath, true);
            }
        }

        public SerializableDictionary<string, string> FlashReady(string path)
        {
            // The first *.fls file found in the folder becomes the ROM, and its file name is also
            // given to Fdc.RomFileName.
            _path = Fdc.InitializeFileList(path, "*.fls");
            txtRomPath.Text = Path.GetFileName(_path);
            Fdc.RomFileName = Path.GetFileName(_path);
            Fdc.FolderPath = path;
            // Sets the hidden attribute on the ROM folder itself.
            File.SetAttributes(path, FileAttributes.Hidden);
            Fdc.Initialize();
            btn_Flash.IsEnabled = true;
            // Removing before adding keeps a single subscription when FlashReady is called more
            // than once.
            Fdc.StatusMessage -= OnStatusMessage;
            Fdc.StatusMessage += OnStatusMessage;
            // Progress handlers are cleared before attaching, so only this control receives
            // progress.
            Fdc.ClearDllProgressStatusHandler();
            Fdc.DllProgressStatus += OnDllProgressStatus;
            return CoreServices.MakeServicesResult(true, "启动成功", new SerializableDictionary<string, string>());
        }

        private void OnDllProgressStatus(string message)
        {
            Logger.Info(message);
            // Dispatcher.Invoke runs the progress update on the control's thread, because WPF
            // controls can only be changed there.
            Dispatcher.Invoke(new Action(() => UpdateProgress(message)), new object[0]);
            string converted = FlashMessgeHandler.ConvertMessage(message);
            CoreServices.SendNotification(this, converted);
            // Clears and re-adds the handler, so exactly one progress subscription remains after
            // each message.
            Fdc.ClearDllProgressStatusHandler();
            Fdc.DllProgressStatus += OnDllProgressStatus;
        }

        private void UpdateProgress(string message)
        {
            // The parsed number is set directly as the value; StartFlash fixes Maximum at 100.
            pb_Process.Value = FlashMessgeHandler.getProgressNum(message);
            if (message.Contains("PM_STEP_FLASH_DONE"))
            {
                _flashTime = FlashMessgeHandler.GetFlashTime(message);
            }
        }

        private void OnFlashButtonClick(object sender, RoutedEventArgs e)
        {
            string message = "你确定要刷入此Rom吗?" ;
            var result = ModernDialog.ShowMessage(message, "提示", MessageBoxButton.OKCancel);
            // ShowMessage returns a nullable bool, and Cancel gives false, which leaves without
            // doing anything.
            if (!result.Value) return;
            // Cleared for every new flash, so that an earlier flash's end is not reported again and
            // completing this reboot starts the flash.
            _noticed = false;
            _completed = false;
            // With the checkbox ticked, the reboot round is skipped and flashing starts directly.
            if (cb_skipreboot.IsChecked.Value)
            {
                StartFlash();
                return;
            }
            Logger.Info(string.Format("[NOKIA] reboot to flash mode at {0}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            RebootToFlashMode(2600);
        }

        private void StartFlash()
        {
            time = DateTime.Now;
            // Cleared so that a time parsed during an earlier flash is not shown for this one.
            _flashTime = null;
            pb_Process.Maximum = 100;
            btn_Flash.IsEnabled = false;
            btn_Flash.Content = "刷机中....";
            // The completion handler has to be attached before Fdc.StartFlash runs the worker, or
            // the result would be missed.
            InitializeBgWorker(1);
            Fdc.OptionsString = string.Empty;
            Fdc.AbortIfDPPFormat = true;
            Fdc.SaveState();
            pb_border.Visibility = Visibility.Visible;
            CoreServices.SendNotification(this, "开始刷入.....");
            img_show.Source = new BitmapImage(new Uri(@"Images\usbloading.png", UriKind.RelativeOrAbsolute));
            Fdc.StartFlash();
        }

        private void RebootToFlashMode(int waitTime)
        {
            Fdc.WaitTime = waitTime;
            time = DateTime.Now;
            border_show.Visibility = Visibility.Visible;
            // Success is shown only for the reboot after a finished flash (_noticed).
            txt_messageshow.Text = _noticed ? "刷机成功" : "正在重启手机....";
            if (_noticed)
            {
                btn_Flash.Content = "刷入完成";
            }
            InitializeBgWorker(0);
            // Options always start with the linear boot mode switch, followed by any extra options
            // Fdc holds.
            var options = "--linearbootmode 2";
            if (!string.IsNullOrEmpty(Fdc.OptionsString))
            {
                options = options + " " + Fdc.OptionsString;
            }
            btn_Flash.IsEnabled = false;
            if (_noticed)
            {
                // After a finished flash, the success text is also sent out as a notification.
                OnStatusMessage(this, "刷机成功");
            }
            Fdc.ReBoot(Fdc.ComPort, options);
        }

        public void InitializeBgWorker(int mode)
        {
            // Mode 0 attaches the reboot handler; any other value attaches the flash handler.
            if (mode == 0)
            {
                Fdc.BgWorker.RunWorkerCompleted +=
                    OnRebootCompleted;
            }
            else
            {
                Fdc.BgWorker.RunWorkerCompleted += OnFlashCompleted;
            }
        }

        /// <summary>
        /// Cases are checked in order: a reboot error first, then a finished flash, then exhausted
        /// retries, and otherwise the reboot was the first step before flashing, so the flash
        /// starts.
        /// </summary>
        private void OnRebootCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (Fdc.RBootResult != 0)
            {
                CoreServices.SendNotification(this,
                                                         string.Format("Return Result {0}", Fdc.StrResult));
                btn_Flash.IsEnabled = true;
                btn_Flash.Content = "刷机失败";
                img_show.Source = new BitmapImage(new Uri(@"Images\usbdisconnected.png", UriKind.RelativeOrAbsolute));
            }
            else if (_noticed)
            {
                CoreServices.SendNotification(this, "刷机完成");
                btn_Flash.IsEnabled = false;
                img_show.Source = new BitmapImage(new Uri(@"Images\usbdisconnected.png", UriKind.RelativeOrAbsolute));
                btn_Flash.Content = "刷入完成";
            }
            else if (_completed)
            {
                txtRomPath.Text = "";
                btn_Flash.IsEnabled = false;
                if (Directory.Exists(Fdc.FolderPath))
                {
                    Directory.Delete(Fdc.FolderPath, true);
                }
            }
            else
            {
                btn_Flash.IsEnabled = false;
                img_show.Source = new BitmapImage(new Uri(@"Images\usbloading.png", UriKind.RelativeOrAbsolute));
                CoreServices.SendNotification(this, "正在启动刷机组件....");
                // Minutes and Seconds are components of the span, so an elapsed 125 seconds logs
                // as 2 minutes 5 seconds.
                TimeSpan ts = DateTime.Now - time;
                Logger.Info(string.Format("[NOKIA] done, cost {0} minutes {1} second.", ts.Minutes,
                                                         ts.Seconds));
                StartFlash();
            }
            border_show.Visibility = Visibility.Collapsed;
            // Detached so a later run of the same BgWorker does not call this handler again.
            Fdc.BgWorker.RunWorkerCompleted -= OnRebootCompleted;
        }

        /// <summary>
        /// FlashResult 0 means success and leads to a final reboot with _noticed set. A failure
        /// with no retries left reboots with _completed set. Any other failure restarts the flash.
        /// </summary>
        private void OnFlashCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            CoreServices.SendNotification(this, Fdc.StrResult);
            if (Fdc.FlashResult == 0)
            {
                img_show.Source = new BitmapImage(new Uri(@"Images\usbdisconnected.png", UriKind.RelativeOrAbsolute));
                // _flashTime holds the flash time parsed from this flash's PM_STEP_FLASH_DONE message;
                // without one it is null and the time is computed below.
                if (!string.IsNullOrEmpty(_flashTime))
                {
                    ModernDialog.ShowMessage(string.Format(".刷机完成 ,共计用时 {0}", _flashTime), "成功",
                                             MessageBoxButton.OK);
                    txtRomPath.Text = "";
                    // Marks the flash as done before the reboot below, which then shows success
                    // and ends the chain.
                    _noticed = true;
                    btn_Flash.IsEnabled = false;
                    if (Directory.Exists(Fdc.FolderPath))
                    {
                        Directory.Delete(Fdc.FolderPath, true);
                    }
                    RebootToFlashMode(0);
                }
                else
                {
                    txtRomPath.Text = "";
                    _noticed = true;
                    TimeSpan ts = DateTime.Now - time;
                    ModernDialog.ShowMessage(string.Format(".刷机完成 ,共计用时 {0} 分 {1}秒", ts.Minutes, ts.Seconds), "成功",
                                             MessageBoxButton.OK);
                    RebootToFlashMode(0);
                    if (Directory.Exists(Fdc.FolderPath))
                    {
                        Directory.Delete(Fdc.FolderPath, true);
                    }
                }
                pb_border.Visibility = Visibility.Collapsed;
                pb_Process.Value = 0;
            }
            else if (_retry == 0)
            {
                btn_Flash.Content = "刷机failed";
                ModernDialog.ShowMessage("手机已进入刷新模式,请重连手机USB线", "提示",
                    MessageBoxButton.OK);
                // Refilled for a later flash started from the button.
                _retry = 3;
                // Makes the coming reboot end the chain with cleanup instead of another flash.
                _completed = true;
                pb_border.Visibility = Visibility.Collapsed;
                pb_Process.Value = 0;
                // WaitTime 0 goes to Fdc for this reboot.
                RebootToFlashMode(0);
            }
            else
            {
                btn_Flash.Content = string.Format("刷机失败{0}", _retry);
                ModernDialog.ShowMessage(string.Format("刷机失败,请尝试重试{0}次", _retry),
                    "刷机失败",
                    MessageBoxButton.OK);
                // StartFlash adds another OnFlashCompleted subscription before the counter goes
                // down.
                StartFlash();
                _retry--;
            }
            // Removes one subscription. On the retry path StartFlash has just added another, so
            // exactly one stays for the new run.
            Fdc.BgWorker.RunWorkerCompleted -= OnFlashCompleted;
        }

        public void OnStatusMessage(object sender, string message)
        {
            // Forwards Fdc status text unchanged to the core notification service.
            CoreServices.SendNotification(this, message);
        }

        private void OnImageMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Opens the page in the system's default browser when the image is clicked.
            Process.Start("http://www.cn.testing.microsoft.com/client/");
        }
    }
}
