using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace ROMFlasher.NokiaLib
{
    /// <summary>
    /// 刷机引擎调用类: 在同一个 BgWorker 上运行刷机引擎 (插件旁的 FlashTool.exe)
    /// </summary>
    public class FlashDllCaller
    {
        #region Variables

        public delegate void DllProgressCallback(string str);

        public delegate void FlashDllCallerMessageEventHandler(object sender, string message);

        public event FlashDllCallerMessageEventHandler StatusMessage;

        public event DllProgressCallback DllProgressStatus;

        public readonly BackgroundWorker BgWorker = new BackgroundWorker();

        public string RomFileName;
        public string FolderPath;
        public string ComPort;
        public string OptionsString;
        public bool AbortIfDPPFormat;
        public int WaitTime;

        public int FlashResult;
        public int RBootResult;
        public string StrResult;

        private string _flashArgs;

        #endregion

        public FlashDllCaller()
        {
            // One DoWork for every run: the argument says whether it is a flash or a reboot.
            BgWorker.DoWork += OnDoWork;
        }

        /// <summary>
        /// 返回文件夹中第一个匹配的文件, 没有则返回 null
        /// </summary>
        public string InitializeFileList(string folder, string pattern)
        {
            return Directory.GetFiles(folder, pattern).OrderBy(f => f).FirstOrDefault();
        }

        /// <summary>
        /// 查找手机及其端口
        /// </summary>
        public void Initialize()
        {
            OnStatusMessage("正在查找手机....");
            string port = null;
            RunEngine("list", line =>
            {
                if (port == null && line.Contains("\t"))
                {
                    port = line.Substring(0, line.IndexOf('\t'));
                }
            });
            ComPort = port;
            OnStatusMessage(port == null ? "未找到手机" : "已找到手机: " + port);
        }

        /// <summary>
        /// 固定下次刷机所用的文件和选项
        /// </summary>
        public void SaveState()
        {
            _flashArgs = string.Format("\"{0}\"", Path.Combine(FolderPath, RomFileName));
            if (AbortIfDPPFormat)
            {
                _flashArgs += " --abortifdppformat";
            }
            if (!string.IsNullOrEmpty(OptionsString))
            {
                _flashArgs += " " + OptionsString;
            }
        }

        public void StartFlash()
        {
            OnStatusMessage("正在刷入 " + RomFileName);
            BgWorker.RunWorkerAsync(new[] { "flash", string.Format("flash \"{0}\" {1}", ComPort, _flashArgs) });
        }

        public void ReBoot(string port, string options)
        {
            OnStatusMessage("正在重启手机....");
            BgWorker.RunWorkerAsync(new[] { "reboot", string.Format("reboot \"{0}\" {1}", port, options) });
        }

        public void ClearDllProgressStatusHandler()
        {
            DllProgressStatus = null;
        }

        private void OnDoWork(object sender, DoWorkEventArgs e)
        {
            var run = (string[])e.Argument;
            if (run[0] == "flash")
            {
                FlashResult = -1;
                FlashResult = RunEngine(run[1], OnDllProgressStatus);
            }
            else
            {
                RBootResult = -1;
                Thread.Sleep(WaitTime);
                RBootResult = RunEngine(run[1], OnDllProgressStatus);
            }
        }

        /// <summary>
        /// 运行刷机引擎, 每输出一行交给 onLine, 最后一行存入 StrResult, 返回退出码
        /// </summary>
        private int RunEngine(string arguments, Action<string> onLine)
        {
            // CodeBase, not Location: a shadow-copied assembly still names the folder it was loaded from.
            string engine = Path.Combine(Path.GetDirectoryName(new Uri(typeof(FlashDllCaller).Assembly.CodeBase).LocalPath), "FlashTool.exe");
            var info = new ProcessStartInfo(engine, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            using (Process process = Process.Start(info))
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    StrResult = line;
                    onLine(line);
                }
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private void OnDllProgressStatus(string message)
        {
            DllProgressCallback handler = DllProgressStatus;
            if (handler != null)
            {
                handler(message);
            }
        }

        private void OnStatusMessage(string message)
        {
            FlashDllCallerMessageEventHandler handler = StatusMessage;
            if (handler != null)
            {
                handler(this, message);
            }
        }
    }
}
