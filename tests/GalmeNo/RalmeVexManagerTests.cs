using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using GalmeNo;
using GalmeNo.Helpers;
using GalmeNo.RalmeVex;
using Xunit;

namespace com.dormetro.Tests.GalmeNo
{
    public class RalmeVexManagerTests : IClassFixture<RalmeVexServerFixture>
    {
        private readonly RalmeVexServerFixture server;

        public RalmeVexManagerTests(RalmeVexServerFixture server)
        {
            this.server = server;
        }

        private RalmeVexManager NewManager(string progKey = RalmeVexServerFixture.ProgKey)
        {
            return new RalmeVexManager(new RalmeVexManager.Configuration(RalmeVexServerFixture.SID, progKey, server.Gateway));
        }

        private static T Wait<T>(TaskCompletionSource<T> done)
        {
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(60)), "no callback");
            return done.Task.Result;
        }

        private static CloudAPIResult Authorize(RalmeVexManager manager, string userID, string password = RalmeVexServerFixture.Password)
        {
            var done = new TaskCompletionSource<CloudAPIResult>();
            manager.Authorize(new LoginCredentials(userID, password), result => done.TrySetResult(result));
            return Wait(done);
        }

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
            CancellationTokenSource cts = null;
            UploadProgressDelegate onProgress = (tx, sent, total) => {
                lock (progress) { progress.Add(Tuple.Create(tx, sent, total)); }
                if (cancelAfterFirstProgress) { cts.Cancel(); }
            };
            cts = manager.UploadToDefaultFolder(path, name, result => done.TrySetResult(result), onProgress, transactionID);
            return Wait(done);
        }

        [Fact]
        public void AuthorizeSucceedsOnlyWithTheRightPasswordAndProgramKey()
        {
            var manager = NewManager();
            Assert.Equal(0, Authorize(manager, "alice").Status);
            Assert.True(manager.IsAuthorized);

            var wrongPassword = NewManager();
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
            var path = TempFile(700000, out var sha256);
            var progress = new List<Tuple<string, long, long>>();

            Assert.Equal(0, Upload(manager, path, "first.bin", progress).Status);
            Assert.Equal(new long[] { 262144, 524288, 700000 }, progress.Select(p => p.Item2));
            Assert.All(progress, p => Assert.Equal(700000, p.Item3));
            Assert.Single(server.Lines(l => l == $"stored dora /MySync/DORMETRO/first.bin 700000 {sha256}"));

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
            var path = TempFile(700001, out var sha256);
            var progress = new List<Tuple<string, long, long>>();

            var cancelled = Upload(manager, path, "resumed.bin", progress, cancelAfterFirstProgress: true);
            Assert.Equal(999, cancelled.Status);
            var transactionID = progress.Single().Item1;
            Assert.Equal(262144, progress.Single().Item2);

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
            var path = TempFile(10000, out var sha256);
            var progress = new List<Tuple<string, long, long>>();
            var done = new TaskCompletionSource<CloudAPIResult>();

            manager.UploadToDefaultFolderDirect(path, "direct.bin", result => done.TrySetResult(result), (tx, sent, total) => { lock (progress) { progress.Add(Tuple.Create(tx, sent, total)); } });

            Assert.Equal(0, Wait(done).Status);
            Assert.Equal(progress.Last().Item3, progress.Last().Item2);
            Assert.Single(server.Lines(l => l == $"stored alice /MySync/DORMETRO/direct.bin 10000 {sha256}"));
        }

        [Fact]
        public void UploadsBeforeLoginAreNotAuthorized()
        {
            var manager = NewManager();
            var results = new List<int>();
            manager.UploadToDefaultFolder("none.bin", "none.bin", result => results.Add(result.Status), null);
            manager.UploadToDefaultFolderDirect("none.bin", "none.bin", result => results.Add(result.Status), null);
            Assert.Equal(new[] { 10001, 10001 }, results);
        }

        [Fact]
        public void UserTokenSavedClearedAndRestoredGivesTheLoginBack()
        {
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
