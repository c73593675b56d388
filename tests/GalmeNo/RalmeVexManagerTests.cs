/*
 * Drives the upload manager and its lower-level API against the storage server that the shared
 * fixture runs. Each outcome is checked by the status a callback delivers and by the log lines the
 * server writes. Every call is callback based, so helpers turn callbacks into TaskCompletionSource
 * results and block on them with a 60-second limit. Authorize must come before uploads. The server
 * and its log are shared by all tests in the class, so each test uses its own file name and
 * matches exact log lines. One test uses its own slow local HTTP server and a one-thread context
 * to check that the calling thread is not held.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using GalmeNo;
using GalmeNo.Helpers;
using GalmeNo.RalmeVex;
using Xunit;

namespace com.dormetro.Tests.GalmeNo
{
    /// <summary>
    /// One fixture instance, and so one server process, serves every test in this class, so its log
    /// keeps lines from earlier tests.
    /// </summary>
    public class RalmeVexManagerTests : IClassFixture<RalmeVexServerFixture>
    {
        private readonly RalmeVexServerFixture server;

        public RalmeVexManagerTests(RalmeVexServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Each test takes a fresh manager, so login state never carries over. A different progKey
        /// lets a test send a key the server was not started with.
        /// </summary>
        private RalmeVexManager NewManager(string progKey = RalmeVexServerFixture.ProgKey)
        {
            return new RalmeVexManager(new RalmeVexManager.Configuration(RalmeVexServerFixture.SID, progKey, server.Gateway));
        }

        /// <summary>
        /// Blocks until the callback completes the source. After 60 seconds the assert fails with
        /// "no callback" instead of hanging the run. If the source was faulted, Wait throws, which
        /// also fails the test.
        /// </summary>
        private static T Wait<T>(TaskCompletionSource<T> done)
        {
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(60)), "no callback");
            return done.Task.Result;
        }

        /// <summary>
        /// Logs in and returns the callback's result. The default password is the one the fixture
        /// gave the server for both alice and dora.
        /// </summary>
        private static CloudAPIResult Authorize(RalmeVexManager manager, string userID, string password = RalmeVexServerFixture.Password)
        {
            var done = new TaskCompletionSource<CloudAPIResult>();
            manager.Authorize(new LoginCredentials(userID, password), result => done.TrySetResult(result));
            return Wait(done);
        }

        /// <summary>
        /// Writes size random bytes to a new temp file and returns its path along with the SHA-256
        /// of the data. Seeding Random with size makes the same size give the same bytes in every
        /// run. The hash is formatted by HexDescription, the form the tests compare with the
        /// server's stored lines.
        /// </summary>
        private static string TempFile(int size, out string sha256)
        {
            var data = new byte[size];
            new Random(size).NextBytes(data);
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, data);
            sha256 = SHA256.Create().ComputeHash(data).HexDescription();
            return path;
        }

        // Uploads and waits for the completion; cancelAfterFirstProgress cancels the returned source at the first progress.
        private static CloudAPIResult Upload(RalmeVexManager manager, string path, string name, List<Tuple<string, long, long>> progress, string transactionID = "", bool cancelAfterFirstProgress = false)
        {
            var done = new TaskCompletionSource<CloudAPIResult>();
            // Assigned from the upload's return value below. The progress handler reads it only
            // when it runs, so it cancels the very upload it reports on.
            CancellationTokenSource cts = null;
            UploadProgressDelegate onProgress = (tx, sent, total) => {
                // Progress may arrive on another thread, so additions to the shared list are
                // locked.
                lock (progress) { progress.Add(Tuple.Create(tx, sent, total)); }
                if (cancelAfterFirstProgress) { cts.Cancel(); }
            };
            // The empty default transactionID starts a new upload, while an ID taken from an
            // earlier progress report lets the resume test continue that upload.
            cts = manager.UploadToDefaultFolder(path, name, result => done.TrySetResult(result), onProgress, transactionID);
            return Wait(done);
        }

        [Fact]
        public void AuthorizeSucceedsOnlyWithTheRightPasswordAndProgramKey()
        {
            var manager = NewManager();
            // The right password and key give status 0 and leave the manager authorized.
            Assert.Equal(0, Authorize(manager, "alice").Status);
            Assert.True(manager.IsAuthorized);

            var wrongPassword = NewManager();
            // A wrong password must give status 2 and a wrong program key status 5; neither leaves
            // the manager authorized.
            Assert.Equal(2, Authorize(wrongPassword, "alice", "wrong").Status);
            Assert.False(wrongPassword.IsAuthorized);

            var wrongKey = NewManager("wrong-progkey");
            Assert.Equal(5, Authorize(wrongKey, "alice").Status);
            Assert.False(wrongKey.IsAuthorized);
        }

        [Fact]
        public void UploadToDefaultFolderStoresTheFileInDormetroCreatedOnceThenFound()
        {
            var manager = NewManager();
            Authorize(manager, "dora");
            // 700000 bytes is more than two 262144-byte steps, so progress should report 262144,
            // 524288 and then 700000, each with the full size as total.
            var path = TempFile(700000, out var sha256);
            var progress = new List<Tuple<string, long, long>>();

            Assert.Equal(0, Upload(manager, path, "first.bin", progress).Status);
            Assert.Equal(new long[] { 262144, 524288, 700000 }, progress.Select(p => p.Item2));
            Assert.All(progress, p => Assert.Equal(700000, p.Item3));
            // The log line must carry the path under /MySync/DORMETRO, the size and the hash,
            // which shows the bytes arrived intact.
            Assert.Single(server.Lines(l => l == $"stored dora /MySync/DORMETRO/first.bin 700000 {sha256}"));

            // The second upload must reuse the folder, so only one created line for dora may
            // exist. Using dora keeps the alice uploads of other tests, which share this server,
            // out of that count.
            Assert.Equal(0, Upload(manager, path, "second.bin", new List<Tuple<string, long, long>>()).Status);
            Assert.Single(server.Lines(l => l.StartsWith("stored dora /MySync/DORMETRO/second.bin 700000")));
            Assert.Single(server.Lines(l => l.StartsWith("created dora ")));
            Assert.NotEqual("", manager.DefaultFolderID);
        }

        [Fact]
        public void CancelledUploadResumesFromTheServersOffset()
        {
            var manager = NewManager();
            Authorize(manager, "alice");
            // With 700001 bytes, the first progress report at 262144 cancels the upload. It must
            // then end with status 999 and leave exactly one report, which carries the transaction
            // ID.
            var path = TempFile(700001, out var sha256);
            var progress = new List<Tuple<string, long, long>>();

            var cancelled = Upload(manager, path, "resumed.bin", progress, cancelAfterFirstProgress: true);
            Assert.Equal(999, cancelled.Status);
            var transactionID = progress.Single().Item1;
            Assert.Equal(262144, progress.Single().Item2);

            // Resuming with that ID must go on from 262144 rather than from zero: the reports are
            // 524288 and then 700001, and all of them keep the same ID.
            progress.Clear();
            Assert.Equal(0, Upload(manager, path, "resumed.bin", progress, transactionID).Status);
            Assert.Equal(new long[] { 524288, 700001 }, progress.Select(p => p.Item2));
            Assert.All(progress, p => Assert.Equal(transactionID, p.Item1));
            Assert.Single(server.Lines(l => l == $"stored alice /MySync/DORMETRO/resumed.bin 700001 {sha256}"));
        }

        [Fact]
        public void UploadToDefaultFolderDirectStoresTheFile()
        {
            var manager = NewManager();
            Authorize(manager, "alice");
            // A 10000-byte file; only the final report is checked, where sent must equal total.
            var path = TempFile(10000, out var sha256);
            var progress = new List<Tuple<string, long, long>>();
            var done = new TaskCompletionSource<CloudAPIResult>();

            manager.UploadToDefaultFolderDirect(path, "direct.bin", result => done.TrySetResult(result), (tx, sent, total) => { lock (progress) { progress.Add(Tuple.Create(tx, sent, total)); } });

            Assert.Equal(0, Wait(done).Status);
            Assert.Equal(progress.Last().Item3, progress.Last().Item2);
            Assert.Single(server.Lines(l => l == $"stored alice /MySync/DORMETRO/direct.bin 10000 {sha256}"));
        }

        // Runs one API call and gives its reply; a failed result fails the test.
        private static XElement Call(Action<RalmeVexAPI.SuccessResult, RalmeVexAPI.FailedResult> call)
        {
            // Success completes the source with the reply element. Failure faults it with the
            // status and message, so Wait throws and carries that text into the test failure.
            var done = new TaskCompletionSource<XElement>();
            call(root => done.TrySetResult(root), result => done.TrySetException(new Exception(result.Status + " " + result.Message)));
            return Wait(done);
        }

        [Fact]
        public void BinaryUploadInitResumeAndFinishStoreTheFile()
        {
            // Uses the API without a manager: log in, find the MySync folder, then init, resume
            // and finish the upload by hand.
            var api = new RalmeVexAPI(new RalmeVexManager.Configuration(RalmeVexServerFixture.SID, RalmeVexServerFixture.ProgKey, server.Gateway));
            // The login goes to the gateway's base address, and its reply gives the token and the
            // web and info relays that the later calls use.
            var login = Call((ok, failed) => api.AcquireTokenTT(server.Gateway.Replace("/gateway", ""), "dora", RalmeVexServerFixture.Password, ok, failed));
            string token = login.Element("token").Value, webRelay = login.Element("webrelay").Value;
            var mySync = Call((ok, failed) => api.GetMySyncFolderTT(login.Element("inforelay").Value, token, "dora", ok, failed)).Element("id").Value;
            var path = TempFile(1100000, out var sha256);
            var progress = new List<Tuple<string, long, long>>();

            // Init passes no progress handler and returns the transaction ID the later calls need.
            var transactionID = Call((ok, failed) => api.InitBinaryUpload(path, "binary.bin", mySync, webRelay, token, CancellationToken.None, null, ok, failed)).Element("transid").Value;
            // Each resume starts at the last reported sent count: the call from 0 should reach
            // 1024000, and the next 1100000. A resume that reported no progress would make
            // progress.Last() throw and end the test.
            for (long offset = 0; offset < 1100000; offset = progress.Last().Item2)
            {
                Call((ok, failed) => api.ResumeBinaryUpload(path, "binary.bin", mySync, webRelay, token, transactionID, offset, CancellationToken.None, (tx, sent, total) => progress.Add(Tuple.Create(tx, sent, total)), ok, failed));
            }
            Call((ok, failed) => api.FinishBinaryUpload(path, "binary.bin", mySync, webRelay, token, transactionID, CancellationToken.None, null, ok, failed));

            Assert.Equal(new long[] { 1024000, 1100000 }, progress.Select(p => p.Item2));
            // The upload targeted the MySync folder itself, so the file lies directly under
            // /MySync, not in DORMETRO.
            Assert.Single(server.Lines(l => l == $"stored dora /MySync/binary.bin 1100000 {sha256}"));
        }

        // A one-thread context, as a UI thread has: what is posted to it runs on its thread, one at a time.
        private sealed class OneThreadContext : SynchronizationContext
        {
            /// <summary>
            /// Actions wait here until the context's thread takes them, in the order they were
            /// posted.
            /// </summary>
            private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

            public OneThreadContext()
            {
                // A background thread, so it does not keep the test process alive. It installs
                // this context as its own current one, then runs queued actions for as long as the
                // process lives, since the queue is never completed.
                new Thread(() => {
                    SetSynchronizationContext(this);
                    foreach (var action in queue.GetConsumingEnumerable()) { action(); }
                }) { IsBackground = true }.Start();
            }

            /// <summary>
            /// Only Post is overridden: a posted callback runs later on the context's thread, never
            /// on the caller's.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                queue.Add(() => d(state));
            }
        }

        [Fact]
        public void RequestInFlightLeavesTheCallingThreadFree()
        {
            // received tells the test that the request body arrived; answer holds the server's
            // reply back for up to 20 seconds.
            var received = new ManualResetEventSlim();
            var answer = new ManualResetEventSlim();
            using (var slowServer = new LoopbackHttpServer(context => {
                new StreamReader(context.Request.InputStream).ReadToEnd();
                received.Set();
                answer.Wait(TimeSpan.FromSeconds(20));
                return "<response><status>0</status></response>";
            }))
            {
                var ui = new OneThreadContext();
                // The request is started from the one-thread context, as a UI would start it.
                ui.Post(_ => new RalmeVexAPI(new RalmeVexManager.Configuration(RalmeVexServerFixture.SID, RalmeVexServerFixture.ProgKey, server.Gateway)).ExecuteAPIRequest(new Uri($"http://127.0.0.1:{slowServer.Port}/"), new XDocument(new XElement("browse"))), null);
                Assert.True(received.Wait(TimeSpan.FromSeconds(10)));
                // If ExecuteAPIRequest held its thread until the reply, this second action could
                // not run while the server withholds the answer, and wasFree would be false after
                // 3 seconds.
                var free = new ManualResetEventSlim();
                ui.Post(_ => free.Set(), null);
                bool wasFree = free.Wait(TimeSpan.FromSeconds(3));
                // The server is released before the assert, so its thread is not left waiting when
                // the test fails.
                answer.Set();
                Assert.True(wasFree, "the calling thread waited for the response");
            }
        }

        [Fact]
        public void UploadsBeforeLoginAreNotAuthorized()
        {
            var manager = NewManager();
            var results = new List<int>();
            // No Authorize call came first, so both uploads must report 10001. The list is checked
            // right after the calls, so both callbacks must run before the calls return.
            manager.UploadToDefaultFolder("none.bin", "none.bin", result => results.Add(result.Status), null);
            manager.UploadToDefaultFolderDirect("none.bin", "none.bin", result => results.Add(result.Status), null);
            Assert.Equal(new[] { 10001, 10001 }, results);
        }

        [Fact]
        public void UserTokenSavedClearedAndRestoredGivesTheLoginBack()
        {
            // The token is empty before login and after ClearAuthorization, which also empties
            // MySyncFolderID. Setting a saved token back makes the manager authorized again
            // without another login.
            var manager = NewManager();
            Assert.Equal("", manager.UserToken);
            Authorize(manager, "alice");
            var saved = manager.UserToken;

            manager.ClearAuthorization();
            Assert.Equal("", manager.UserToken);
            Assert.Equal("", manager.MySyncFolderID);

            manager.UserToken = saved;
            Assert.True(manager.IsAuthorized);
        }
    }
}
