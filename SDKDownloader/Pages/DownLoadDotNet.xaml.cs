/*
 * Downloads the installer chosen when the page is built to a fixed file under the TEMP folder,
 * checks its Authenticode signature, and then runs it. WebClient events carry the download
 * forward: the Loaded handler starts the download, the completion handler asks whether to install,
 * and the install step starts the process and polls it with a timer until it exits. Every status,
 * progress and error update goes through ReportProgress. That method posts the change to the UI
 * dispatcher, because the WebClient and Timer callbacks are not guaranteed to run on the UI
 * thread.
 */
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
using System.Runtime.InteropServices;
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
        /// <summary>
        /// Static, so every instance shares the same folder and file, and each download overwrites
        /// the previous one. The trailing backslash lets the line below and StarIntsall add the
        /// file name directly.
        /// </summary>
        public static string FildDownloadedFolder = Environment.GetEnvironmentVariable("TEMP").ToString() + "\\SDKDownloader\\";
        public static string FildDownloadedPath = FildDownloadedFolder + "dotnet.exe";
        public DownLoadDotNet()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(DownLoadDotNet_Loaded);
        }
        /// <summary>
        /// Picks the status text and download URL from the version string. Any other value returns
        /// without setting either.
        /// </summary>
        public DownLoadDotNet(string pamars)
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(DownLoadDotNet_Loaded);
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
        /// <summary>
        /// The handlers are attached before StartDownloading, so no early progress or completion
        /// event is missed. A new download starts every time the control raises Loaded.
        /// </summary>
        void DownLoadDotNet_Loaded(object sender, RoutedEventArgs e)
        {
            downloader = new WebClient();
            downloader.DownloadProgressChanged += new DownloadProgressChangedEventHandler(downloader_DownloadProgressChanged);
            downloader.DownloadFileCompleted += new AsyncCompletedEventHandler(downloader_DownloadFileCompleted);
            StartDownloading();
        }
        /// <summary>
        /// Lets the fragments "download" and "download3" replace the URL and status text. Any other
        /// fragment leaves both as they are.
        /// </summary>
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

        /// <summary>
        /// The folder is created first because writing the file needs its directory to exist.
        /// DownloadFileAsync returns at once, and the result arrives through
        /// downloader_DownloadFileCompleted.
        /// </summary>
        void StartDownloading()
        {
            if (!Directory.Exists(FildDownloadedFolder))
                Directory.CreateDirectory(FildDownloadedFolder);

            downloader.DownloadFileAsync(new Uri(DownloadUrl), FildDownloadedPath);
        }
        /// <summary>
        /// On an error the method reports it and stops before showing the dialog. OK goes on to
        /// install. Cancel leaves the downloaded file in place and only updates the status.
        /// </summary>
        void downloader_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                ReportError("下载错误,请重试:" + e.Error.Message);
                return;
            }
            ReportProgress("Finished Download", "", 100);
            Nullable<bool> dr = ModernDialog.ShowMessage("下载完成,是否开始安装?", "下载完成", System.Windows.MessageBoxButton.OKCancel);
            if (dr == true)
            {
                StarIntsall();
                return;
            }
            txtBlock_Status.Text = "下载完成,已取消安装";
        }
        void downloader_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Keeps the current status text and shows the byte counts divided by 1000 to two
            // decimals. For example, 1500 bytes received shows as "1.50".
            ReportProgress(txtBlock_Status.Text, String.Format("{0} MegaBytes / {1} MegaBytes", (e.BytesReceived / 1000D).ToString("0.00"), (e.TotalBytesToReceive / 1000D).ToString("0.00")), e.ProgressPercentage);
        }
        /// <summary>
        /// The arguments are captured in an anonymous object and the update is queued with
        /// BeginInvoke. The caller does not wait, and updates posted at the same priority are
        /// applied in the order they were posted.
        /// </summary>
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
        /// <summary>
        /// The signature is checked before the installer starts. The timer then fires at once (due
        /// time 0) and every 500 ms after that until the process exits. Any exception from
        /// Process.Start or the timer setup is reported through ReportError.
        /// </summary>
        void StarIntsall()
        {
            try
            {
                ReportProgress("正在安装.net 4.0,请稍等", "", 100);
                String installerPath = FildDownloadedFolder + "dotnet.exe";//exepath
                if (!IsSigned(installerPath))
                {
                    ReportError("安装程序没有有效的数字签名,已取消安装");
                    return;
                }
                Process installProcess = Process.Start(installerPath);
                timer = new Timer((o) =>
                {
                    if (installProcess.HasExited)
                    {
                        // Disposing the timer stops further ticks. Setting the field to null stops
                        // this branch from disposing it again.
                        if (this.timer != null)
                        {
                            timer.Dispose();
                            this.timer = null;
                        }
                        // Any non-zero exit code counts as a failed install.
                        if (installProcess.ExitCode != 0)
                        {
                            ReportError("无法安装.net 4.0");
                            return;
                        }
                        ReportProgress("安装完成", "", 100);

                        // Invoke runs synchronously, so the timer thread waits until the dialog,
                        // created on the UI thread, is closed.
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
        /// <summary>
        /// Fills the bar through ReportProgress and then turns it red. Both updates are queued at
        /// Normal priority, so the colour change applies after the progress update. Nothing in this
        /// class sets the colour back.
        /// </summary>
        void ReportError(String msg)
        {
            ReportProgress(msg, "", 100);
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate()
            {
                progressBar.Foreground = Brushes.Red;
            }));
        }
        /// <summary>
        /// Holding the timer in a field keeps a reference to it while polling goes on, so it is not
        /// garbage collected.
        /// </summary>
        Timer timer;

        #region 数字签名校验
        /// <summary>
        /// WinVerifyTrust returns 0 only when the file's signature checks out as trusted. LPStruct
        /// passes the Guid as a pointer.
        /// </summary>
        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, WinTrustData pWVTData);

        /// <summary>
        /// Declared as a class rather than a struct so that marshaling passes it by reference. The
        /// Unicode CharSet marshals the path as a wide string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        class WinTrustFileInfo
        {
            /// <summary>
            /// The API reads cbStruct to get the structure size, so it is set to the marshaled
            /// size.
            /// </summary>
            public int cbStruct = Marshal.SizeOf(typeof(WinTrustFileInfo));
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        class WinTrustData
        {
            public int cbStruct = Marshal.SizeOf(typeof(WinTrustData));
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public int dwUIChoice = 2;      // WTD_UI_NONE
            public int fdwRevocationChecks; // WTD_REVOKE_NONE
            public int dwUnionChoice = 1;   // WTD_CHOICE_FILE
            public IntPtr pFile;
            /// <summary>
            /// Left at 0, so the call keeps no state data that would need closing later.
            /// </summary>
            public int dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public int dwProvFlags;
            public int dwUIContext;
        }

        /// <summary>
        /// 下载的安装程序带有完好且受信任的Authenticode签名时返回true(WINTRUST_ACTION_GENERIC_VERIFY_V2)
        /// </summary>
        static bool IsSigned(string path)
        {
            // pFile is an IntPtr, so the file info must be copied into unmanaged memory that this
            // method owns.
            var data = new WinTrustData { pFile = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WinTrustFileInfo))) };
            try
            {
                // fDeleteOld is false because the block is freshly allocated and holds nothing to
                // free yet.
                Marshal.StructureToPtr(new WinTrustFileInfo { pcwszFilePath = path }, data.pFile, false);
                return WinVerifyTrust(IntPtr.Zero, new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE"), data) == 0;
            }
            finally
            {
                // DestroyStructure frees the marshaled path string inside the block, so it must
                // run before the block itself is freed.
                Marshal.DestroyStructure(data.pFile, typeof(WinTrustFileInfo));
                Marshal.FreeCoTaskMem(data.pFile);
            }
        }
        #endregion
    }
}
