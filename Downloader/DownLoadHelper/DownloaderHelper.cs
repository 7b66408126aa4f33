/*
 * Probes a remote file over HTTP and prepares a same-sized local file before the downloader writes
 * into it. CheckUrl sends a request built by InitializeHttpWebRequest, records range support and
 * total size on the downloader, and may send a second ranged request to size the requested part.
 * CheckFileOrCreateFile then relies on that TotalSize to check or preallocate the file at
 * DownloadPath, under a caller-supplied lock.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace Downloader.DownLoadHelper
{
    public static class DownloaderHelper
    {
        /// <summary>
        /// Builds a fresh request for the downloader's Url, using its own credentials and proxy
        /// when set and the process-wide defaults otherwise.
        /// </summary>
        public static HttpWebRequest InitializeHttpWebRequest(IDownloader downloader)
        {
            HttpWebRequest request;
            request = (HttpWebRequest)WebRequest.Create(downloader.Url);

            if (downloader.Credentials != null)
            {
                request.Credentials = downloader.Credentials;
            }
            else
            {
                request.Credentials = CredentialCache.DefaultCredentials;
            }
            if (downloader.Proxy != null)
            {
                request.Proxy = downloader.Proxy;
            }
            else
            {
                request.Proxy = WebRequest.DefaultWebProxy;
            }

            return request;
        }        

        /// <summary>
        /// Returns the name taken from the ETag header, or an empty string when none matches, and
        /// fills IsRangeSupported and TotalSize on the downloader as side effects.
        /// </summary>
        public static string CheckUrl(IDownloader downloader)
        {
            string realFileName = string.Empty;
            HttpWebRequest request = InitializeHttpWebRequest(downloader);

            WebResponse response = null;
            try
            {
                response = request.GetResponse();
                string[] keys = response.Headers.AllKeys;
                for (int i = 0; i < keys.Length; i++)
                {
                    string headName = keys[i];

                    // Only the presence of the header is checked, so even a value of "none" marks
                    // ranges as supported.
                    if (headName.Equals("Accept-Ranges", StringComparison.OrdinalIgnoreCase))
                    {
                        downloader.IsRangeSupported = true;
                    }

                    if (headName.Equals("ETag", StringComparison.OrdinalIgnoreCase))
                    {
                        string headValue = response.Headers[headName];
                        // Takes the text between =" and the next quote, so a value of
                        // abc="file.bin" yields file.bin.
                        string pattern = "=\"(?<myg>[^\"]+)\"";
                        Regex rgx = new Regex(pattern);
                        Match m = rgx.Match(headValue);

                        if (m.Success)
                        {
                            realFileName = m.Groups["myg"].Value;
                        }
                    }
                }

                // ContentLength is -1 when the server sends no length, which the check below
                // rejects.
                downloader.TotalSize = response.ContentLength;

                if (downloader.TotalSize <= 0)
                {
                    throw new ApplicationException("【服务端文件长度无效！】");
                }

                // Without range support the download covers the whole file, from 0 to an open end.
                if (!downloader.IsRangeSupported)
                {
                    downloader.StartPoint = 0;
                    downloader.EndPoint = int.MaxValue;
                }
            }
            finally
            {
                // Runs on every path, including the invalid-length exception, so the connection is
                // released.
                if (response != null)
                {
                    response.Close();
                }
            }

            if (downloader.IsRangeSupported)
            {
                if (downloader.StartPoint != 0 || downloader.EndPoint != long.MaxValue)
                {
                    // A new request is built because the first one has already been sent and
                    // closed.
                    request = InitializeHttpWebRequest(downloader);
                    // An int.MaxValue end means an open range from StartPoint; otherwise
                    // StartPoint 100 and EndPoint 199 request 100 bytes.
                    if (downloader.EndPoint == int.MaxValue)
                    {
                        request.AddRange(downloader.StartPoint);
                    }
                    else
                    {
                        request.AddRange(downloader.StartPoint, downloader.EndPoint);
                    }

                    using (WebResponse rangeResponse = request.GetResponse())
                    {
                        // TotalSize is replaced by the length of the requested range, not the
                        // whole file.
                        downloader.TotalSize = rangeResponse.ContentLength;
                    }
                }
            }

            return realFileName;
        }


        /// <summary>
        /// The lock keeps concurrent callers sharing fileLocker from creating or checking the file
        /// at the same time.
        /// </summary>
        public static void CheckFileOrCreateFile(IDownloader downloader, Object fileLocker)
        {
            lock (fileLocker)
            {
                FileInfo localFile = new FileInfo(downloader.DownloadPath);
                if (localFile.Exists)
                {
                    // An existing file is reused only when its length equals TotalSize exactly.
                    if (localFile.Length != downloader.TotalSize)
                    {
                        throw new ApplicationException("【本地文件长度与服务端文件不符！】");
                    }
                }
                else if (downloader.TotalSize == 0)
                {
                    throw new ApplicationException("【无法获取的文件长度！可能服务端资源不存在或影响该大气压堵塞！】");
                }
                else
                {
                    using (FileStream fs = File.Create(downloader.DownloadPath))
                    {
                        byte[] zeros = new byte[4096];
                        int length;
                        // Writes zeros in 4096-byte blocks with a shorter final block; TotalSize
                        // 10000 writes 4096, 4096, then 1808.
                        for (long i = 0; i < downloader.TotalSize; i += length)
                        {
                            if ((downloader.TotalSize - i) >= 4096)
                            {
                                length = 4096;
                            }
                            else
                            {
                                length = (int)(downloader.TotalSize - i);
                            }

                            fs.Write(zeros, 0, length);
                        }
                    }
                }
            }
        }
    }
}
