/*
 * Checks a remote endpoint for update details, downloads an installer into the user's temp folder,
 * and then starts or deletes it there. ReadUpdateInfo sends a non-blocking request, and its
 * callback parses a JSON array and reports the first entry through ResponesUpdateInfo.
 * DownloadFile streams a file into the temp folder and reports percentage progress through
 * DownloadInfoCallback, and StopDownload can end the transfer early. Errors are not thrown to
 * callers: their text goes to PostException, and failure is signalled with null data or a progress
 * of -1. All state is static, and IsInsideFolder checks that every path built from outside input
 * stays under the temp directory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using com.dormetro.windows.SystemKit;
using Newtonsoft.Json;

namespace com.dormetro.windows.AppKit
{
    public class ICUpdateTool
    {
        /// <summary>
        /// Keys of the Hashtable entries handed to ResponesUpdateInfo.
        /// </summary>
        public abstract class DataType
        {
            public const string Version = "Version";
            public const string ReleaseDate = "ReleaseDate";
            public const string ReleaseNote = "ReleaseNote";
        }

        /// <summary>
        /// Receives the text of every exception caught in this class; while it is null, errors are
        /// dropped silently.
        /// </summary>
        public delegate void PostExceptionDelegate(string exception);
        public static PostExceptionDelegate PostException = null;

        /// <summary>
        /// Gets a List&lt;Hashtable&gt; with at most one entry plus that entry's download and web
        /// URLs; after a failure it gets null data and two empty strings.
        /// </summary>
        public delegate void ResponesUpdateInfoDelegate(object data, string downlaodUrl, string webUrl);
        public static ResponesUpdateInfoDelegate ResponesUpdateInfo = null;

        /// <summary>
        /// Scratch buffer for ReadStreamAsString that is also its lock object, so callbacks that
        /// finish at the same time read their streams one after another.
        /// </summary>
        static byte[] _buffer = new byte[16384];

        #region Check Administrator Type

        /// <summary>
        /// Runs ICSystemInfo.AccessPermission on a thread-pool thread and returns the flag it
        /// writes out.
        /// </summary>
        public static async Task<bool> IsAdministratorType()
        {
            return await Task.Run(() =>
            {
                bool value;
                ICSystemInfo.AccessPermission(out value);
                return value;
            });
        }

        #endregion

        #region Read Update info

        /// <summary>
        /// Returns at once; the result arrives later on a callback thread. If either argument is
        /// null or empty, no request is sent and no delegate is ever called.
        /// </summary>
        public static void ReadUpdateInfo(string url, string accessToken)
        {
            if ((!string.IsNullOrEmpty(url)) && (!string.IsNullOrEmpty(accessToken)))
            {
                var request = (HttpWebRequest)WebRequest.Create(new Uri(url));
                request.Headers["DORMETRO-API-KEY"] = accessToken;
                request.Timeout = 15000;
                request.BeginGetResponse(new AsyncCallback(ResponesCallback), request);
            }
        }

        /// <summary>
        /// If the request ends with a status other than 200 and no exception is raised, neither
        /// delegate is called.
        /// </summary>
        private static void ResponesCallback(IAsyncResult asynchronousResult)
        {
            var updateInfo = new List<Hashtable>();
            var downloadUrl = string.Empty;
            var webUrl = string.Empty;
            var request = (HttpWebRequest)asynchronousResult.AsyncState;
            try
            {
                var response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var json = ReadStreamAsString(response.GetResponseStream());
                    var data = JsonConvert.DeserializeObject<List<ICUpdateInfo>>(json);
                    // The loop exits at index 0, so only the first array element is used; an empty
                    // array yields an empty list and empty URLs.
                    for (int i = 0; i < data.Count; i++)
                    {
                        var info = new Hashtable();
                        if (i == 0)
                        {
                            downloadUrl = data[i].download_url;
                            webUrl = data[i].web_url;
                            info.Add(DataType.Version, data[i].version);
                            info.Add(DataType.ReleaseDate, data[i].release_date);
                            info.Add(DataType.ReleaseNote, data[i].release_note);
                            updateInfo.Add(info);
                            break;
                        }
                    }
                    ResponesUpdateInfo?.Invoke(updateInfo, downloadUrl, webUrl);
                }

                if (response != null)
                {
                    response.Dispose();
                }
                response = null;
            }
            catch (Exception exception)
            {
                // Network errors, error statuses raised by EndGetResponse and bad JSON all end
                // here.
                PostException?.Invoke(exception.ToString());
                ResponesUpdateInfo?.Invoke(null, string.Empty, string.Empty);
            }
            // Runs after both the success and the failure path to release the request.
            if (request != null)
            {
                request.Abort();
            }
            request = null;
        }

        /// <summary>
        /// Copies the whole stream into memory in 16 KB chunks and decodes it as UTF-8.
        /// </summary>
        private static string ReadStreamAsString(Stream input)
        {
            lock (_buffer)
            {
                using (var ms = new MemoryStream())
                {
                    int read;
                    while ((read = input.Read(_buffer, 0, _buffer.Length)) > 0)
                    {
                        ms.Write(_buffer, 0, read);
                    }
                    return System.Text.Encoding.UTF8.GetString(ms.ToArray());
                }
            }
        }

        #endregion

        #region Download file methood

        /// <summary>
        /// Progress is a percentage from 0 to 100; -1 with false means failure or a stop, and 100
        /// with true means the file is complete.
        /// </summary>
        public delegate void DownloadInfoCallbackDelegate(double progress, bool isFinished);
        public static DownloadInfoCallbackDelegate DownloadInfoCallback = null;

        /// <summary>
        /// Callers cannot await this method, so every outcome comes through DownloadInfoCallback;
        /// when CheckURLExite returns false, nothing is reported at all.
        /// </summary>
        public static async void DownloadFile(string url, string fileName)
        {
            if (CheckURLExite(url))
            {
                // Clears any stop requested during an earlier download so that it does not cancel
                // this one.
                _isStopDownload = false;
                var fileStream = default(FileStream);
                var webRes = default(HttpWebResponse);
                var saveDir = Path.GetTempPath();
                // The name is appended to the temp path, which ends with a separator, e.g.
                // "setup.msi" becomes "<temp>\setup.msi"; a name that climbs out with ".." is
                // rejected below.
                var savePath = saveDir + fileName;

                //Create folder
                try
                {
                    if (!IsInsideFolder(savePath, saveDir))
                    {
                        DownloadInfoCallback?.Invoke(-1, false);
                        return;
                    }
                    // The name may contain subfolders, so their parent directory is created first.
                    var parentPath = Directory.GetParent(savePath);
                    if (!parentPath.Exists)
                    {
                        parentPath.Create();
                    }
                }
                catch (Exception exception)
                {
                    DownloadInfoCallback?.Invoke(-1, false);
                    PostException?.Invoke(exception.ToString());
                    return;
                }

                try
                {
                    await Task.Run(() =>
                    {
                        var webReq = (HttpWebRequest)WebRequest.Create(url);
                        // When the status is not 200 but no exception is raised, the task ends
                        // without calling DownloadInfoCallback.
                        webRes = (HttpWebResponse)webReq.GetResponse();

                        //If header web is OK
                        if (webRes.StatusCode == HttpStatusCode.OK)
                        {
                            // If the server sends no length, ContentLength is -1, and progress
                            // stays 0 until completion.
                            double lenght = (int)webRes.ContentLength;  //file length
                            double received = 0;

                            //Get stream of file download
                            var ins = webRes.GetResponseStream();
                            byte[] bArr = new byte[1024 * 8];
                            fileStream = new FileStream(savePath, FileMode.Create, FileAccess.Write);
                            var read = 0;

                            // The stop flag is checked only after each 8 KB chunk, so a stop
                            // leaves a partial file at savePath; progress is also reported for the
                            // final zero-byte read.
                            do
                            {
                                read = ins.Read(bArr, 0, bArr.Length);
                                received += read;
                                // For example, 8192 of 81920 bytes received gives 10.
                                var progress = lenght > 0 ? received / lenght * 100 : 0;
                                DownloadInfoCallback?.Invoke(progress, false);
                                if (read > 0)
                                {
                                    fileStream.Write(bArr, 0, read);
                                }
                            }
                            while (read > 0 && !_isStopDownload);

                            fileStream.Close();
                            if (fileStream != null)
                            {
                                fileStream.Dispose();
                            }
                            fileStream = null;

                            webRes.Close();

                            // A stopped download reports -1 instead of completion.
                            if (_isStopDownload)
                            {
                                DownloadInfoCallback?.Invoke(-1, false);
                                return;
                            }
                            DownloadInfoCallback?.Invoke(100, true);
                        }
                    });

                }
                catch (Exception exception)
                {
                    // Releases whatever was opened before the failure.
                    fileStream?.Dispose();
                    webRes?.Close();
                    DownloadInfoCallback?.Invoke(-1, false);
                    PostException?.Invoke(exception.ToString());
                }
            }
        }

        /// <summary>
        /// Sends a full request with a 15-second timeout; any exception, including one raised for
        /// an error status, gives false, and a null or empty URL also gives false.
        /// </summary>
        public static bool CheckURLExite(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                var webRequest = WebRequest.Create(url);
                webRequest.Timeout = 15000;
                WebResponse webResponse;

                try
                {
                    webResponse = webRequest.GetResponse();
                }
                catch
                {
                    return false;
                }
                if (webRequest != null)
                {
                    webRequest.Abort();
                }
                webRequest = null;

                if (webResponse != null)
                {
                    webResponse.Dispose();
                }
                webResponse = null;

                return true;
            }
            return false;
        }

        /// <summary>
        /// One flag shared by every download and read by the loop on its worker thread.
        /// </summary>
        private static bool _isStopDownload = false;
        /// <summary>
        /// Only sets the flag; the loop notices it after its current read returns.
        /// </summary>
        public static void StopDownload()
        {
            _isStopDownload = true;
        }

        /// <summary>
        /// Both paths are made absolute and compared as a case-insensitive prefix; the trailing
        /// separator stops "C:\Temp" from matching "C:\TempX\a".
        /// </summary>
        private static bool IsInsideFolder(string path, string baseDir)
        {
            var fullBase = Path.GetFullPath(baseDir);
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                fullBase += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Delete file downloaded

        /// <summary>
        /// isSuccess is true only when a file existed inside the temp folder and was deleted; a
        /// missing file gives false without any exception.
        /// </summary>
        public static void DeleteFile(string appName, out bool isSuccess)
        {
            isSuccess = false;
            try
            {
                string filePath = string.Format("{0}{1}", Path.GetTempPath(), appName);
                if (IsInsideFolder(filePath, Path.GetTempPath()) && File.Exists(filePath))
                {
                    File.Delete(filePath);
                    isSuccess = true;
                }
            }
            catch (Exception exception)
            {
                isSuccess = false;
                PostException?.Invoke(exception.ToString());
            }
        }

        #endregion

        #region Install App

        /// <summary>
        /// isSuccess starts as true, so an empty URL returns true with an empty file name.
        /// </summary>
        public static void InstallApp(string downloadUrl, out bool isSuccess, out string downloadFileName)
        {
            isSuccess = true;
            downloadFileName = string.Empty;
            if (!string.IsNullOrEmpty(downloadUrl))
            {
                var fileName = downloadUrl.Split(new char[] { '/' }).Last();
                downloadFileName = fileName;
                var partten = ".msi";
                // Drops the last four characters, e.g. "App-1.0.msi" becomes "App-1.0".
                var fileNameNotPartten = fileName.Substring(0, fileName.Length - 4);
                var fileNameEdit = string.Empty;

                // The unescaped dot matches any character, so the pattern finds "msi" after any
                // character, ignoring case. "App-1.0" has no match and becomes "App-1.0.msi",
                // while "setup.msi.zip", trimmed to "setup.msi", matches and stays "setup.msi".
                var regex = new Regex(partten, RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (regex.Match(fileNameNotPartten).Length > 0)
                {
                    fileNameEdit = fileNameNotPartten;
                }
                else
                {
                    fileNameEdit = string.Format("{0}{1}", fileNameNotPartten, partten);
                }

                try
                {
                    // The downloaded name is used as a folder, e.g.
                    // "<temp>\setup.msi.zip\setup.msi".
                    var installPath = string.Format("{0}{1}\\{2}", Path.GetTempPath(), fileName, fileNameEdit);
                    if (!IsInsideFolder(installPath, Path.GetTempPath()))
                    {
                        isSuccess = false;
                        return;
                    }
                    // Launches the file and returns without waiting for it.
                    System.Diagnostics.Process.Start(installPath);
                }
                catch (Exception exception)
                {
                    isSuccess = false;
                    PostException?.Invoke(exception.ToString());
                }
            }
        }

        #endregion
    }
}
