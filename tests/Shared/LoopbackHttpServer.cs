/*
 * Serves HTTP on the loopback address, passing each request to the given function on one
 * background thread and writing the returned text as a UTF-8 body. Requests are answered one at a
 * time, so a slow answer holds back any later request.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace com.dormetro.Tests
{
    // An HTTP server on a free 127.0.0.1 port: each request gets the text that the test's answer returns (which may also set the status).
    public sealed class LoopbackHttpServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public LoopbackHttpServer(Func<HttpListenerContext, string> answer)
        {
            Port = FreePort();
            _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            _listener.Start();
            new Thread(() => Serve(answer)) { IsBackground = true }.Start();
        }

        public int Port { get; }

        /// <summary>
        /// Binding port 0 lets the system pick an unused port. The probe is stopped again so that
        /// the caller can bind that port.
        /// </summary>
        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve(Func<HttpListenerContext, string> answer)
        {
            try
            {
                // Close in Dispose makes GetContext throw, and the catch then ends the loop and
                // the thread. An exception thrown by answer ends it the same way.
                while (_listener.IsListening)
                {
                    HttpListenerContext context = _listener.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes(answer(context));
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
