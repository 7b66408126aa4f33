using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using System.Diagnostics;

using System.ComponentModel;

using System.Net;
using System.Threading;

namespace SDKDownloader.Pages
{
    /// <summary>
    /// Interaction logic for DownLoadDotNet.xaml
    /// </summary>
    public partial class DownLoadDotNet : UserControl, IContent
    {
        public const string InstallerExeName = "dotnet.exe";
        WebClient downloader;
        string DownloadUrl;
        public static string FildDownloadedFolder = Environment.GetEnvironmentVariable("TEMP").ToString() + "\\SDKDownloader\\";
        public static string FildDownloadedPath = FildDownloadedFolder + "dotnet.exe";
        public DownLoadDotNet()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
        }
        public DownLoadDotNet(string pamars)
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
            switch (pamars)
            {
                case "4.0":
                    txtBlock_Status.Text = "已选择.net 4.0";
                    DownloadUrl = "http://onlinedownload2.com/d/livedownload.aspx?SDKType=.net&version=4.0";
                    break;
                case "4.5":
                    txtBlock_Status.Text = "已选择.net 4.5";
                    DownloadUrl = "http://onlinedownload2.com/d/livedownload.aspx?SDKType=.net&version=4.5.2";
                    break;
                case "8.0":
                    txtBlock_Status.Text = "已选择SDK 8.0";
                    DownloadUrl = "http://onlinedownload2.com/d/livedownload.aspx?SDKType=sdk&version=8.0";
                    break;
                case "7.1":
                    txtBlock_Status.Text = "已选择SDK 7.1";
                    DownloadUrl = "http://onlinedownload2.com/d/livedownload.aspx?SDKType=sdk&version=7.1";
                    break;
                default:
                    return;

            }
        }
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            downloader = new WebClient();
            downloader.DownloadProgressChanged += new DownloadProgressChangedEventHandler(downloader_DownloadProgressChanged);
            downloader.DownloadFileCompleted += new AsyncCompletedEventHandler(downloader_DownloadFileCompleted);
            StartDownloading();
        }
        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {
            switch (e.Fragment)
            {
                case "download":
                    txtBlock_Status.Text = "已选择.net 4.0";
                    DownloadUrl = "http://onlinedownload2.com/d/livedownload.aspx?SDKType=.net&version=4.0";
                    break;
                case "download3":
                    DownloadUrl = "http://onlinedownload2.com/d/livedownload.aspx?SDKType=.net&version=4.5.2";
                    txtBlock_Status.Text = "已选择.net 4.5";
                    break;

                default:
                    break;

            }
        }
        public void OnNavigatedFrom(NavigationEventArgs e)
        {
        }
        public void OnNavigatedTo(NavigationEventArgs e)
        {
        }
        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }

        void StartDownloading()
        {
            if (!Directory.Exists(FildDownloadedFolder))
                Directory.CreateDirectory(FildDownloadedFolder);

            downloader.DownloadFileAsync(new Uri(DownloadUrl), FildDownloadedPath);
        }
        void downloader_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                return;
            }
            ReportProgress("Finished Download", "", 100);
            Nullable<bool> dr = ModernDialog.ShowMessage("下载错误,请重试", "错误", System.Windows.MessageBoxButton.OKCancel);
            if (dr == true)
            {
                StarIntsall();
                return;
            }
            txtBlock_Status.Text = "下载错误,请重试";
        }
        void downloader_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            ReportProgress(txtBlock_Status.Text, String.Format("{0} MegaBytes / {1} MegaBytes", (e.BytesReceived / 1000D).ToString("0.00"), (e.TotalBytesToReceive / 1000D).ToString("0.00")), e.ProgressPercentage);
        }
        void ReportProgress(string msg, string Progressmsg, int progressPercentage)
        {
            var data = new
            {
                owner = this,
                msg,
                Progressmsg,
                progressPercentage
            };


            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate()
            {
                data.owner.txtBlock_Status.Text = data.msg;
                data.owner.txt_pb.Text = data.Progressmsg;
                data.owner.progressBar.Value = data.progressPercentage;
            }
           ));
        }
        void StarIntsall()
        {
            try
            {
                ReportProgress("正在安装.net 4.0,请稍等", "", 100);
                String App = (String)FildDownloadedFolder + "dotnet.exe";//exepath
                Process installProcess = Process.Start(App);
                timer = new Timer((o) =>
                {
                    if (installProcess.HasExited)
                    {
                        if (this.timer != null)
                        {
                            timer.Dispose();
                            this.timer = null;
                        }
                        if (installProcess.ExitCode != 0)
                        {
                            ReportError("无法安装.net 4.0");
                            return;
                        }
                        ReportProgress("安装完成", "", 100);

                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            ModernDialog.ShowMessage("安装完成,请重新打开本软件进行下一次安装", "安装完成", System.Windows.MessageBoxButton.OK);
                        }));
                    }
                }, null, 0, 500);
            }
            catch (Exception ex)
            {
                ReportError("ReportError" + ex.Message);
            }
        }
        void ReportError(String msg)
        {
            ReportProgress(msg, "", 100);
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate()
            {
                progressBar.Foreground = Brushes.Red;
            }));
        }
        Timer timer;
    }
}
