/*
 * Runs DownloadTask, HttpDownloader and FinishedTask against an in-process HttpListener on a free
 * loopback port. The listener serves the byte arrays registered in _files and logs each request's
 * path and Range header in _requests. It can hold the second request for one path behind _gate, so
 * a pause is sure to land mid-transfer. xUnit builds a new instance for each test, so each test
 * gets its own server and its own temporary download folder. Dispose first releases the gate, so a
 * held reply can end, then closes the listener, which ends the accept loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using Downloader;
using Downloader.DownLoadHelper;
using log4net;
using Xunit;

namespace BravatoHelper.Tests
{
    public class DownloaderTests : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _prefix;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "dl-" + Guid.NewGuid().ToString("N"));
        private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, string> _etags = new Dictionary<string, string>();
        private readonly List<string> _requests = new List<string>();
        private readonly ManualResetEventSlim _gate = new ManualResetEventSlim();
        private bool _rangeSupported;
        private string _gatedPath;

        public DownloaderTests()
        {
            // The download folder is not made here: a task makes it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _prefix = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(_prefix);
            _listener.Start();
            // Background thread, so it never keeps the test process alive; each request is served
            // on the thread pool so a held reply does not block the next request.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext ctx = _listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
                    }
                }
                catch (Exception)
                {
                    // The listener was closed.
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _gate.Set();
            _listener.Close();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// Serves _files, with ranges when _rangeSupported; the second request for _gatedPath sends
        /// 1000 bytes, waits for _gate, then the rest slowly.
        /// </summary>
        private void Serve(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            string range = ctx.Request.Headers["Range"];
            int count;
            lock (_requests)
            {
                _requests.Add(path + " " + range);
                // The count includes this request and is taken under the lock because Serve runs
                // on several pool threads at once; count 2 marks the request that follows the
                // task's first check.
                count = _requests.Count(r => r.StartsWith(path + " "));
            }
            HttpListenerResponse res = ctx.Response;
            try
            {
                byte[] data;
                if (!_files.TryGetValue(path, out data))
                {
                    res.StatusCode = 404;
                    res.Close();
                    return;
                }
                int from = 0;
                if (_rangeSupported)
                {
                    res.AddHeader("Accept-Ranges", "bytes");
                    if (range != null)
                    {
                        // Only open-ended ranges are parsed: "bytes=1500-" on 4000 bytes gives
                        // from 1500, status 206 and "bytes 1500-3999/4000".
                        from = int.Parse(range.Substring("bytes=".Length).TrimEnd('-'));
                        res.StatusCode = 206;
                        res.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", from, data.Length - 1, data.Length));
                    }
                }
                if (_etags.ContainsKey(path))
                {
                    res.AddHeader("ETag", _etags[path]);
                }
                res.ContentLength64 = data.Length - from;
                // Sends 1000 bytes, waits up to 10 seconds for the gate, then sends the rest in
                // 500-byte pieces 50 ms apart, so a pause stops the reading before the end.
                if (path == _gatedPath && count == 2)
                {
                    res.OutputStream.Write(data, 0, 1000);
                    res.OutputStream.Flush();
                    _gate.Wait(10000);
                    for (int i = 1000; i < data.Length; i += 500)
                    {
                        res.OutputStream.Write(data, i, Math.Min(500, data.Length - i));
                        res.OutputStream.Flush();
                        Thread.Sleep(50);
                    }
                }
                else
                {
                    res.OutputStream.Write(data, from, data.Length - from);
                }
                res.Close();
            }
            catch (Exception)
            {
                // The client closed the reply early (CheckUrl reads the headers only, a pause stops reading).
            }
        }

        private static string Md5(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
            {
                // Lower-case hex without dashes, the same form as the digests in task entries and
                // the one HashChecker compares.
                return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
            }
        }

        private byte[] AddFile(string path, int length)
        {
            var data = new byte[length];
            // Random is seeded with the length, so equal lengths always give equal contents.
            new Random(length).NextBytes(data);
            _files[path] = data;
            return data;
        }

        private DownloadTask NewTask(params string[] entries)
        {
            // Each entry becomes the server URL plus "name|60|md5"; HashChecker recomputes the MD5
            // of the saved file.
            return new DownloadTask(entries.Select(e => _prefix + e).ToList(), null, _folder, false, "")
            {
                Logger = LogManager.GetLogger(typeof(DownloaderTests)),
                HashChecker = (path, md5) => Md5(File.ReadAllBytes(path)) == md5
            };
        }

        /// <summary>
        /// Starts (or resumes) the task and waits for DownloadTaskFinished; returns its Succeed.
        /// </summary>
        private static bool Run(DownloadTask task, Action start)
        {
            bool? succeed = null;
            var done = new ManualResetEventSlim();
            // Subscribing before start() keeps a task that finishes quickly from raising the event
            // unseen.
            EventHandler<DownloadTaskFinishedEventArgs> handler = (s, e) => { succeed = e.Succeed; done.Set(); };
            task.DownloadTaskFinished += handler;
            start();
            Assert.True(done.Wait(20000), "the task did not finish");
            task.DownloadTaskFinished -= handler;
            return succeed.Value;
        }

        [Fact]
        public void TaskOfTwoFilesDownloadsAndChecksBoth()
        {
            byte[] a = AddFile("/a.bin", 10000);
            byte[] b = AddFile("/b.bin", 3000);
            // The ETag 'file="c.bin"' is expected to decide the saved name, so b.bin lands as
            // c.bin.
            _etags["/b.bin"] = "file=\"c.bin\"";
            DownloadTask task = NewTask("a.bin|60|" + Md5(a), "b.bin|60|" + Md5(b));

            Assert.True(Run(task, task.StartDownload));

            Assert.Equal(DownloadStatus.Completed, task.GetStatus());
            string pathA = Path.Combine(_folder, "a.bin"), pathC = Path.Combine(_folder, "c.bin");
            Assert.Equal(a, File.ReadAllBytes(pathA));
            Assert.Equal(b, File.ReadAllBytes(pathC));
            // FileNames joins "path|60|md5" entries with "|70|", and FinishedTask.FileName reads
            // back the first path.
            Assert.Equal(pathA + "|60|" + Md5(a) + "|70|" + pathC + "|60|" + Md5(b), task.FileNames);
            var finished = new FinishedTask("", "", "", "", task.FileNames, "");
            Assert.Equal(pathA, finished.FileName);
        }

        [Fact]
        public void PauseThenResumeAsksForTheRestAndEndsWithTheWholeFile()
        {
            _rangeSupported = true;
            _gatedPath = "/big.bin";
            byte[] data = AddFile(_gatedPath, 4000);
            DownloadTask task = NewTask("big.bin|60|" + Md5(data));

            task.StartDownload();
            // Paused once the first part's progress has reached the task.
            Assert.True(SpinWait.SpinUntil(() => task.Status.Contains("%"), 10000));
            task.Pause();
            // Releasing the gate lets the held reply go on while the paused task stops reading it.
            _gate.Set();
            Assert.True(SpinWait.SpinUntil(() => task.GetStatus() == DownloadStatus.Paused, 10000));
            Assert.NotEqual(data, File.ReadAllBytes(Path.Combine(_folder, "big.bin")));

            Assert.True(Run(task, task.Resume));

            Assert.Equal(data, File.ReadAllBytes(Path.Combine(_folder, "big.bin")));
            // Checked once, downloaded, then only the remaining range asked for.
            Assert.Equal(3, _requests.Count);
            int from = int.Parse(_requests[2].Substring("/big.bin bytes=".Length).TrimEnd('-'));
            // The resume has to start after the 1000 bytes already sent and before the end of the
            // 4000.
            Assert.InRange(from, 1000, 3999);
        }

        [Theory]
        [InlineData("a.bin", "00000000000000000000000000000000")]
        [InlineData("missing.bin", "")]
        public void WrongMd5OrMissingFileEndsPausedWithoutSuccess(string file, string md5)
        {
            AddFile("/a.bin", 2000);
            // Both cases, a digest that does not match and a file the server answers 404, are
            // expected to end Paused with Succeed false and no file names.
            DownloadTask task = NewTask(file + "|60|" + md5);

            Assert.False(Run(task, task.StartDownload));

            Assert.Equal(DownloadStatus.Paused, task.GetStatus());
            Assert.Equal("", task.FileNames);
        }

        [Fact]
        public void DownloaderHelperRefusesZeroLengthAndAnExistingFileOfAnotherLength()
        {
            AddFile("/empty.bin", 0);
            AddFile("/a.bin", 2000);
            Directory.CreateDirectory(_folder);
            // A 10-byte local file against a 2000-byte remote one makes Check throw, as an empty
            // remote file does.
            File.WriteAllBytes(Path.Combine(_folder, "a.bin"), new byte[10]);

            Assert.Throws<ApplicationException>(() => new HttpDownloader(new Uri(_prefix + "empty.bin"), null).Check(_folder, new object()));
            Assert.Throws<ApplicationException>(() => new HttpDownloader(new Uri(_prefix + "a.bin"), null).Check(_folder, new object()));
        }

        [Fact]
        public void FinishedTaskReadsBackItsInfoStringAndCountsItsFiles()
        {
            var task = new FinishedTask("运行", "/P;component/P.xaml", "Run", "arg", "x|60|m1|70||70|y|60|m2", "rom");

            var back = new FinishedTask(task.GetInfoString());

            Assert.Equal(task.GetInfoString(), back.GetInfoString());
            Assert.Equal("x", back.FileName);
            // The empty middle entry between the two "|70|" separators is not counted, so two
            // files are expected.
            Assert.Contains("2", back.FileCount);
            // With only five "|chopper|" fields the sixth, RomID, reads back as empty.
            Assert.Equal("", new FinishedTask("t|chopper|s|chopper|f|chopper|a|chopper|x|60|m").RomID);
        }
    }
}
