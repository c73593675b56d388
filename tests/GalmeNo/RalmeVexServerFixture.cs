/*
 * Runs the storage server as a dotnet child process and exposes its gateway address and its log.
 * The constructor finds the newest built server DLL and starts it with a free port, the SID, the
 * program key and two user logins. It then reads the process output: one line gives the
 * certificate hash, another says the server is listening, and every line is kept for Lines to
 * search.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Threading;

namespace com.dormetro.Tests.GalmeNo
{
    // Starts the stand-in storage server (stubs/RalmeVexServer) on a free 127.0.0.1 port and trusts its certificate in this process only.
    public sealed class RalmeVexServerFixture : IDisposable
    {
        /// <summary>
        /// The server is started with these values, and the tests build their configuration and
        /// logins from them.
        /// </summary>
        public const string SID = "test-sid";
        public const string ProgKey = "test-progkey";
        public const string Password = "secret";

        public string Gateway { get; }

        private readonly Process server;
        /// <summary>
        /// Written by the output-reading thread and read by Lines, so both sides lock it.
        /// </summary>
        private readonly List<string> output = new List<string>();
        private readonly RemoteCertificateValidationCallback previousCallback;

        public RalmeVexServerFixture()
        {
            int port = LoopbackHttpServer.FreePort();

            // The folder is found relative to this source file. Among the RalmeVexServer.dll files
            // under the bin folder, the one written last is used, whatever build made it; First
            // throws if there is none.
            var dll = Directory.GetFiles(Path.Combine(SourceDirectory(), "..", "..", "stubs", "RalmeVexServer", "bin"), "RalmeVexServer.dll", SearchOption.AllDirectories).OrderByDescending(File.GetLastWriteTimeUtc).First();

            string thumbprint = null;
            var listening = new ManualResetEventSlim();
            server = new Process { StartInfo = new ProcessStartInfo("dotnet", $"\"{dll}\" {port} {SID} {ProgKey} alice:{Password} dora:{Password}") { UseShellExecute = false, RedirectStandardOutput = true } };
            server.OutputDataReceived += (sender, e) => {
                // Null data marks the end of the output stream.
                if (e.Data == null) { return; }
                if (e.Data.StartsWith("certificate ")) { thumbprint = e.Data.Substring("certificate ".Length); }
                if (e.Data.StartsWith("listening ")) { listening.Set(); }
                lock (output) { output.Add(e.Data); }
            };
            server.Start();
            server.BeginOutputReadLine();
            // If no listening line appears within 60 seconds, the process is killed and the
            // constructor throws, which fails every test in the class.
            if (!listening.Wait(TimeSpan.FromSeconds(60)))
            {
                Dispose();
                throw new InvalidOperationException("RalmeVexServer did not start");
            }

            previousCallback = ServicePointManager.ServerCertificateValidationCallback;
            // Certificates that pass the normal checks still pass; any other is accepted only if
            // its hash equals the one the server printed. thumbprint is read when a certificate is
            // checked, not when the callback is set.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => errors == SslPolicyErrors.None || certificate?.GetCertHashString() == thumbprint;
            Gateway = $"https://127.0.0.1:{port}/gateway";
        }

        // The server's log lines ("created <user> <path>", "stored <user> <path> <size> <sha256>"), waiting a little for one that matches.
        public string[] Lines(Func<string, bool> match)
        {
            // Polls up to 50 times at 100 ms, about five seconds, because the server may log after
            // the client's callback has run. Then returns all matches, which may be none.
            for (int i = 0; i < 50; i++)
            {
                lock (output)
                {
                    if (output.Any(match)) { break; }
                }
                Thread.Sleep(100);
            }
            lock (output) { return output.Where(match).ToArray(); }
        }

        private static string SourceDirectory([CallerFilePath] string file = "")
        {
            return Path.GetDirectoryName(file);
        }

        public void Dispose()
        {
            // Also called when startup fails in the constructor; the process is killed only if it
            // is still running.
            ServicePointManager.ServerCertificateValidationCallback = previousCallback;
            if (!server.HasExited) { server.Kill(); }
            server.Dispose();
        }
    }
}
