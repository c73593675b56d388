/*
 * Checks ICUpdateTool's version query and file download, and the language mapping of
 * ICLanguageFormatConversion, by catching what the tool hands to its static callbacks in fields of
 * the test instance. The constructor hooks PostException and ResponesUpdateInfo, and Dispose
 * clears those and DownloadInfoCallback, since they are static and would otherwise outlive the
 * test. CheckAgainst serves one canned status and body from a loopback HTTP server, starts the
 * query and blocks until ResponesUpdateInfo has run, so each test reads the fields only after the
 * answer is in.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using com.dormetro.windows.AppKit;
using Xunit;

namespace com.dormetro.Tests.AppKit
{
    public class ICUpdateToolTests : IDisposable
    {
        private string _apiKey;
        private object _data;
        private string _downloadUrl;
        private string _exception;
        /// <summary>
        /// Set by ResponesUpdateInfo; CheckAgainst waits on it, so an answer delivered on another
        /// thread is still seen before the asserts run.
        /// </summary>
        private readonly ManualResetEventSlim _responded = new ManualResetEventSlim();

        public ICUpdateToolTests()
        {
            ICUpdateTool.PostException = e => _exception = e;
            ICUpdateTool.ResponesUpdateInfo = (data, downloadUrl, webUrl) =>
            {
                _data = data;
                _downloadUrl = downloadUrl;
                _responded.Set();
            };
        }

        public void Dispose()
        {
            ICUpdateTool.PostException = null;
            ICUpdateTool.ResponesUpdateInfo = null;
            ICUpdateTool.DownloadInfoCallback = null;
        }

        private void CheckAgainst(int status, string body)
        {
            using (var server = new LoopbackHttpServer(context =>
            {
                // Records the key header so a test can check that the token passed to
                // ReadUpdateInfo is sent as DORMETRO-API-KEY.
                _apiKey = context.Request.Headers["DORMETRO-API-KEY"];
                context.Response.StatusCode = status;
                return body;
            }))
            {
                ICUpdateTool.ReadUpdateInfo(string.Format("http://127.0.0.1:{0}/api/update/version?product_id=163", server.Port), "TEST_TOKEN");
                // Fails the test if no answer comes within 20 seconds; the server stays up until
                // then because the using block ends only after the wait.
                Assert.True(_responded.Wait(20000));
            }
        }

        [Fact]
        public void NewerVersionReachesResponesUpdateInfo()
        {
            CheckAgainst(200, "[{\"version\":\"2.0.0.1\",\"release_date\":\"2024-01-02\",\"release_note\":\"Faster zoom\",\"download_url\":\"http://127.0.0.1/app.msi\",\"web_url\":\"http://127.0.0.1/\"}]");

            Assert.Equal("TEST_TOKEN", _apiKey);
            // The data arrives as a List of Hashtable keyed by DataType values, one Hashtable for
            // the single JSON entry, while its download_url comes as the second callback argument.
            var info = Assert.Single((List<Hashtable>)_data);
            Assert.Equal("2.0.0.1", info[ICUpdateTool.DataType.Version]);
            Assert.Equal("Faster zoom", info[ICUpdateTool.DataType.ReleaseNote]);
            Assert.Equal("http://127.0.0.1/app.msi", _downloadUrl);
        }

        [Fact]
        public void EmptyListGivesNoUpdate()
        {
            // An empty JSON list must still call back, with no entries, an empty string rather
            // than null as download URL, and no exception.
            CheckAgainst(200, "[]");

            Assert.Empty((List<Hashtable>)_data);
            Assert.Equal(string.Empty, _downloadUrl);
            Assert.Null(_exception);
        }

        [Fact]
        public void ServerErrorReachesPostException()
        {
            // The wait in CheckAgainst must still end here, so the tool calls ResponesUpdateInfo
            // with null data after the failure, besides posting an exception text that names the
            // status.
            CheckAgainst(500, "error");

            Assert.Contains("500", _exception);
            Assert.Null(_data);
        }

        [Fact]
        public void DownloadFileSavesTheBytesInTheTempFolderUnlessStopped()
        {
            // 50000 numbers of four hex digits each give a 200000-character ASCII body, so its
            // length in chars equals the file's bytes, which the check on the partial file relies
            // on.
            string body = string.Concat(Enumerable.Range(0, 50000).Select(i => i.ToString("x4")));
            string name = "update-" + Guid.NewGuid().ToString("N") + ".msi";
            string path = Path.Combine(Path.GetTempPath(), name);
            var ended = new BlockingCollection<double>();
            bool stop = true;
            // While stop is true the first progress report stops the download; a -1 or a finished
            // report ends the wait below.
            ICUpdateTool.DownloadInfoCallback = (progress, isFinished) =>
            {
                if (stop) ICUpdateTool.StopDownload();
                if (progress == -1 || isFinished) ended.Add(progress);
            };
            try
            {
                using (var server = new LoopbackHttpServer(context => body))
                {
                    string url = string.Format("http://127.0.0.1:{0}/app.msi", server.Port);
                    ICUpdateTool.DownloadFile(url, name);
                    Assert.True(ended.TryTake(out double stopped, 20000));
                    // -1 is the progress the tool reports for a stopped download, and the file it
                    // leaves is shorter than the body.
                    Assert.Equal(-1, stopped);
                    Assert.True(new FileInfo(path).Length < body.Length);

                    stop = false;
                    // Downloading again to the same name must leave exactly the whole body in the
                    // file, not the partial file from the first run.
                    ICUpdateTool.DownloadFile(url, name);
                    Assert.True(ended.TryTake(out double done, 20000));
                    Assert.Equal(100, done);
                    Assert.Equal(body, File.ReadAllText(path));
                }
            }
            finally
            {
                // Deletes the temp file even when an assert failed.
                File.Delete(path);
            }
        }

        /// <summary>
        /// A region is dropped for French and kept for Traditional Chinese, and Russian falls back
        /// to en.
        /// </summary>
        [Theory]
        [InlineData("fr-FR", "fr")]
        [InlineData("zh-TW", "zh-TW")]
        [InlineData("ru", "en")]
        public void LanguageBecomesAppCulture(string input, string expected)
        {
            string output;
            ICLanguageFormatConversion.TransformLanguageFormat(input, ICLanguageFormatConversion.LanguageFormatType.App, out output);
            Assert.Equal(expected, output);
        }
    }
}
