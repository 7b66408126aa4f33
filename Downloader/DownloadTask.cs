/*
 * Runs a download task as a small state machine over DownloadStatus. StartDownload launches a
 * BackgroundWorker whose DoWork walks the url entries from _index on; Pause and Stop both cancel
 * it; RunWorkerCompleted turns the outcome into Paused, Canceled or Completed. _index and the
 * current HttpDownloader survive between runs, which is how Resume carries on with the same file
 * instead of starting over. Progress passes through ReportProgress into the Status text, and
 * DownloadTaskFinished fires only when a run finishes or fails, never on a pause or stop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Downloader.DownLoadHelper;
using log4net;

namespace Downloader
{
    /// <summary>
    /// A download task: its "url|60|md5" entries are downloaded one after another into the download
    /// folder on a BackgroundWorker, so progress and DownloadTaskFinished reach the thread that
    /// started it.
    /// </summary>
    public class DownloadTask : INotifyPropertyChanged
    {
        // Shared by every task, so no two tasks check or create the same file at once.
        private static readonly object FileLocker = new object();

        /// <summary>
        /// Text shown for each status. Every DownloadStatus value has an entry, which the Status
        /// lookup relies on.
        /// </summary>
        private static readonly Dictionary<DownloadStatus, string> StatusTexts = new Dictionary<DownloadStatus, string>
        {
            { DownloadStatus.Waiting, "等待中" },
            { DownloadStatus.Downloading, "正在下载" },
            { DownloadStatus.Pausing, "正在暂停" },
            { DownloadStatus.Paused, "已暂停" },
            { DownloadStatus.Completed, "已完成" },
            { DownloadStatus.Canceled, "已取消" }
        };

        private readonly List<string> _urls;
        private readonly System.Net.IWebProxy _proxy;
        private readonly string _downloadFolder;
        /// <summary>
        /// Grows only when a file passes its check; FileNames joins its entries.
        /// </summary>
        private readonly List<string> _finishedFiles = new List<string>();
        /// <summary>
        /// Position in _urls of the file in progress. It is never reset, so a resumed run starts at
        /// the same file.
        /// </summary>
        private int _index;
        /// <summary>
        /// The last percentage reported, or -1 before the first report for a file.
        /// </summary>
        private int _percent;
        private string _progress = "";
        private HttpDownloader _downloader;
        private BackgroundWorker _worker;
        /// <summary>
        /// Set by Stop so that a cancelled run ends Canceled instead of Paused; StartDownload
        /// clears it.
        /// </summary>
        private bool _stopping;
        private DownloadStatus _status = DownloadStatus.Waiting;

        public DownloadTask(List<string> urls, System.Net.IWebProxy proxy, string downloadFolder, bool autoStart, string romID)
        {
            _urls = urls;
            _proxy = proxy;
            _downloadFolder = downloadFolder;
            RomID = romID;
            // The callback fields start as empty strings rather than null.
            CallbackTitle = CallbackServiceName = CallbackFunctionName = CallbackArgs = "";
            if (autoStart)
            {
                // With autoStart the work begins inside the constructor, so handlers attached
                // afterwards miss the first Status change.
                StartDownload();
            }
        }

        #region Properties

        public string FileName { get; set; }

        public int FileCount
        {
            get { return _urls.Count; }
        }

        /// <summary>
        /// The downloaded files as "localPath|60|md5" entries joined by "|70|".
        /// </summary>
        public string FileNames
        {
            get { return string.Join(Constant.URL_SPLITER, _finishedFiles); }
        }

        public string RomID { get; set; }

        public ILog Logger { get; set; }

        /// <summary>
        /// Tells whether the file at the path has the MD5 given.
        /// </summary>
        public Func<string, string, bool> HashChecker { get; set; }

        public string CallbackTitle { get; set; }

        public string CallbackServiceName { get; set; }

        public string CallbackFunctionName { get; set; }

        public string CallbackArgs { get; set; }

        public string Status
        {
            // Progress is appended only while Downloading, for example the Downloading text
            // followed by (2/3) 45% 200KB/s.
            get { return StatusTexts[_status] + (_status == DownloadStatus.Downloading ? _progress : ""); }
        }

        public DownloadStatus GetStatus()
        {
            return _status;
        }

        #endregion

        public event EventHandler<DownloadTaskFinishedEventArgs> DownloadTaskFinished;

        #region Control

        public void StartDownload()
        {
            // Each start uses a fresh worker, but _index and _downloader are kept, so the run goes
            // on where the last one stopped.
            _stopping = false;
            _progress = "";
            SetStatus(DownloadStatus.Downloading);
            _worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            _worker.DoWork += Worker_DoWork;
            _worker.ProgressChanged += Worker_ProgressChanged;
            _worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            _worker.RunWorkerAsync();
        }

        public void Pause()
        {
            if (_status != DownloadStatus.Downloading)
            {
                return;
            }
            // Pausing lasts until the worker sees the cancel request; the final Paused is set in
            // RunWorkerCompleted.
            SetStatus(DownloadStatus.Pausing);
            _worker.CancelAsync();
        }

        public void Resume()
        {
            if (_status == DownloadStatus.Paused)
            {
                StartDownload();
            }
        }

        public void Stop()
        {
            // A running or pausing task is cancelled through the worker and becomes Canceled when
            // it stops. A waiting or paused task is marked Canceled at once, and a completed one
            // is left as it is.
            if (_status == DownloadStatus.Downloading || _status == DownloadStatus.Pausing)
            {
                _stopping = true;
                _worker.CancelAsync();
            }
            else if (_status != DownloadStatus.Completed)
            {
                SetStatus(DownloadStatus.Canceled);
            }
        }

        #endregion

        #region Work

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender;
            for (; _index < _urls.Count; _index++)
            {
                // An entry is url|60|md5. Without the separator, md5 is empty and the file is not
                // checked. For example, X|60|0ABC gives url X and md5 0ABC.
                string[] parts = _urls[_index].Split(new[] { "|60|" }, StringSplitOptions.None);
                string md5 = parts.Length > 1 ? parts[1] : "";
                // A file is checked once; after a pause the same downloader goes on from where it
                // stopped.
                if (_downloader == null)
                {
                    var downloader = new HttpDownloader(new Uri(parts[0]), _proxy);
                    downloader.DownloadProgressChanged += Downloader_DownloadProgressChanged;
                    // -1 never equals a computed percentage, so the first progress of a new file
                    // is always reported.
                    _percent = -1;
                    // Check gets the download folder and the lock shared by all tasks.
                    downloader.Check(_downloadFolder, FileLocker);
                    _downloader = downloader;
                }
                // The cancel test is handed to the downloader. A false result ends the run as
                // cancelled with _downloader kept, so Resume continues the same download. An
                // exception from Download also leaves _downloader set.
                if (!_downloader.Download(() => worker.CancellationPending))
                {
                    e.Cancel = true;
                    return;
                }
                string path = _downloader.DownloadPath;
                // A file that fails its check is downloaded again on resume.
                _downloader = null;
                // With a non-empty md5, HashChecker gets the local path and the md5. A mismatch
                // throws, the run ends with an error, and the file is not added to FileNames.
                if (md5 != "" && !HashChecker(path, md5))
                {
                    throw new ApplicationException("【文件校验失败！】" + path);
                }
                // Stored in the same form as the entry, with the local path in place of the url.
                _finishedFiles.Add(path + "|60|" + md5);
            }
        }

        private void Downloader_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Reported only when the percentage changes, so the UI thread is not flooded.
            int percent = (int)(e.ReceivedSize * 100 / e.TotalSize);
            // For example, 512 received of 2048 gives 512 * 100 / 2048 = 25.
            if (percent != _percent)
            {
                _percent = percent;
                _worker.ReportProgress(percent, e);
            }
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var args = (DownloadProgressChangedEventArgs)e.UserState;
            // _index + 1 turns the zero-based position into a count, so the second of three files
            // shows (2/3). The speed is divided by 1024, so 204800 shows as 200KB/s.
            _progress = string.Format("({0}/{1}) {2}% {3}KB/s", _index + 1, _urls.Count, e.ProgressPercentage, args.DownloadSpeed / 1024);
            OnPropertyChanged("Status");
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The error is checked first, so a run that threw counts as failed even if a cancel
            // was also requested.
            if (e.Error != null)
            {
                // A failed task ends Paused, so it can be resumed by hand.
                Logger.Error("下载出错:" + FileName, e.Error);
                SetStatus(DownloadStatus.Paused);
            }
            else if (e.Cancelled)
            {
                // Paused and stopped runs return here without raising DownloadTaskFinished.
                SetStatus(_stopping ? DownloadStatus.Canceled : DownloadStatus.Paused);
                return;
            }
            else
            {
                SetStatus(DownloadStatus.Completed);
            }
            var handler = DownloadTaskFinished;
            if (handler != null)
            {
                // Succeed is false for a failed run, which has been set to Paused and can be
                // resumed.
                handler(this, new DownloadTaskFinishedEventArgs { Succeed = e.Error == null });
            }
        }

        #endregion

        #region Basic Implements

        public event PropertyChangedEventHandler PropertyChanged;

        private void SetStatus(DownloadStatus status)
        {
            // Every status change raises PropertyChanged for Status, which also carries the
            // progress text.
            _status = status;
            OnPropertyChanged("Status");
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
