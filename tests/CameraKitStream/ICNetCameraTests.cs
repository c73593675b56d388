/*
 * Runs a wireless camera's stream and login against a local HTTP server whose replies come from
 * Answer. Answer hands stream requests to Stream, which writes the same JPEG frame over and over.
 * Any other request gets its id and pwd query values checked and a JSON status as reply. The
 * stream theory checks that a frame reaches a stream observer whatever the JPEG size. The login
 * tests check the result, the login flag and the WirelessAuthentication post, which
 * OnAuthentication keeps when its sender is the camera in _camera.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.ToolKit;
using Xunit;

namespace com.dormetro.Tests.CameraKitStream
{
    // A wireless camera's HTTP API served on 127.0.0.1: "Admin"/"secret" is the only account it accepts. Its MJPEG
    // stream sends a 320x240 frame every 20 ms until the kit hangs up: noise, which outgrows one 16 KB read of the
    // kit, or one grey, which fits in one read.
    [Collection("DirectShow devices")]
    public class ICNetCameraTests : IDisposable
    {
        private readonly LoopbackHttpServer _server;
        private ICNetCamera _camera;
        private Hashtable _posted;
        /// <summary>
        /// Set per theory case before the camera connects, and read by Stream when the stream
        /// request arrives.
        /// </summary>
        private bool _noise;

        public ICNetCameraTests()
        {
            _server = new LoopbackHttpServer(Answer);
            NSNotificationCenter.defaultCenter.addNotificationObserver("WirelessAuthentication", OnAuthentication);
        }

        public void Dispose()
        {
            NSNotificationCenter.defaultCenter.removeNotificationObserver("WirelessAuthentication", OnAuthentication);
            _server.Dispose();
        }

        private void OnAuthentication(string name, object sender, object userInfo)
        {
            if (sender == _camera)
            {
                _posted = userInfo as Hashtable;
            }
        }

        private string Answer(HttpListenerContext context)
        {
            if (context.Request.QueryString["action"] == "stream")
            {
                return Stream(context.Response.OutputStream);
            }
            // The account check applies to every non-stream request, so the kit must send exactly
            // "Admin" as id and "secret" as password to succeed.
            bool ok = context.Request.QueryString["id"] == "Admin" && context.Request.QueryString["pwd"] == "secret";
            // /api.cgi answers with login 0 or -1; any other path with Status 0 or 1 and a
            // resolution.
            return context.Request.Url.AbsolutePath == "/api.cgi"
                ? "{\"login\":" + (ok ? "0" : "-1") + "}"
                : "{\"Status\":" + (ok ? "0" : "1") + ",\"Resolution\":\"1280x720\"}";
        }

        private string Stream(Stream output)
        {
            // Fixed seed, so the noise frame is the same on every run.
            Random random = new Random(1);
            Bitmap bitmap = new Bitmap(320, 240);
            for (int i = 0; i < 320 * 240; i++)
            {
                // Pixel i goes to column i % 320 and row i / 320, filling the bitmap row by row.
                bitmap.SetPixel(i % 320, i / 320, _noise ? Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)) : Color.Gray);
            }
            MemoryStream frame = new MemoryStream();
            // Each part starts with the "--frame" boundary and a JPEG content type, followed by
            // the JPEG bytes.
            byte[] head = Encoding.ASCII.GetBytes("--frame\r\nContent-Type: image/jpeg\r\n\r\n");
            frame.Write(head, 0, head.Length);
            bitmap.Save(frame, ImageFormat.Jpeg);
            try
            {
                while (true)
                {
                    // The loop ends only when a write throws; the catch then returns an empty
                    // body.
                    frame.WriteTo(output);
                    Thread.Sleep(20);
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void StreamFramesReachTheStreamObserver(bool noise)
        {
            _noise = noise;
            ICNetCamera camera = new ICNetCameraIDocCam("iDocCam", IPAddress.Loopback, ICCamera.WirelessDeviceMode.IPCamera, ICNetCamera.APIFormatType.ipevoipcam, 1.0, null, (ushort)_server.Port);
            TaskCompletionSource<string> frame = new TaskCompletionSource<string>();
            // TrySetResult keeps the first frame and ignores the later ones, since frames keep
            // coming.
            ICCameraStreamProxy.StreamObserverEX observer = (sender, bitmap, size, width, height) => frame.TrySetResult(width + "x" + height + " " + size);

            ICCameraStreamProxy.sharedProxy.addStreamObserverEX(camera, observer);
            try
            {
                Assert.True(frame.Task.Wait(20000));
                // 307200 is 320 × 240 × 4, the same for the noise and the grey frame.
                Assert.Equal("320x240 307200", frame.Task.Result);
            }
            finally
            {
                ICCameraStreamProxy.sharedProxy.removeStreamObserverEX(camera, observer);
            }
        }

        [Theory]
        [InlineData(ICNetCamera.APIFormatType.apicgi, "admin", false)]
        [InlineData(ICNetCamera.APIFormatType.ipevoapicgi, "secret", true)]
        public void WirelessAuthenticationChecksTheAccountOnTheCameraAndPostsTheResult(ICNetCamera.APIFormatType api, string password, bool expected)
        {
            // Stored in _camera so OnAuthentication keeps only this camera's post.
            ICNetCamera camera = _camera = new ICNetCamera("WS01", IPAddress.Loopback, ICCamera.WirelessDeviceMode.IPCamera, api, 1.5);
            camera.GatewayPath = "127.0.0.1:" + _server.Port;
            camera.NetDevicePassword = password;
            Assert.False(camera.isLoginStatus);

            bool result;
            camera.WirelessAuthentication(true, out result);

            // With apicgi the wrong password must fail; with ipevoapicgi the right one must
            // succeed.
            Assert.Equal(expected, result);
            Assert.Equal(expected, camera.isLoginStatus);
            // _posted is read right after the call, so the post must be delivered before
            // WirelessAuthentication returns.
            Assert.Same(camera, _posted["Camera"]);
            Assert.Equal(expected, _posted["WirelessAuthenticationStatus"]);
        }

        [Fact]
        public void CameraWithoutAccountApiIsLoggedInWithoutAsking()
        {
            ICNetCamera camera = _camera = new ICNetCameraVZX("VZ-X_1234", IPAddress.Loopback, ICCamera.WirelessDeviceMode.VZX, ICNetCamera.APIFormatType.ipevoipcam, 1.0);
            // The gateway points at port 1, not at the test server, so the result must not depend
            // on a reply from it.
            camera.GatewayPath = "127.0.0.1:1";

            bool result;
            camera.WirelessAuthentication(true, out result);

            Assert.True(result);
            Assert.True(camera.isLoginStatus);
            // Compared as object, so the posted status must be a boxed bool.
            Assert.Equal(true, _posted["WirelessAuthenticationStatus"]);
        }
    }
}
