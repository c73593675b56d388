using System;
using System.Collections;
using System.Net;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.ToolKit;
using Xunit;

namespace com.dormetro.Tests.CameraKitStream
{
    // A wireless camera's HTTP API served on 127.0.0.1: "Admin"/"secret" is the only account it accepts.
    [Collection("DirectShow devices")]
    public class ICNetCameraTests : IDisposable
    {
        private readonly LoopbackHttpServer _server = new LoopbackHttpServer(Answer);
        private ICNetCamera _camera;
        private Hashtable _posted;

        public ICNetCameraTests()
        {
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

        private static string Answer(HttpListenerContext context)
        {
            bool ok = context.Request.QueryString["id"] == "Admin" && context.Request.QueryString["pwd"] == "secret";
            return context.Request.Url.AbsolutePath == "/api.cgi"
                ? "{\"login\":" + (ok ? "0" : "-1") + "}"
                : "{\"Status\":" + (ok ? "0" : "1") + ",\"Resolution\":\"1280x720\"}";
        }

        [Theory]
        [InlineData(ICNetCamera.APIFormatType.apicgi, "secret", true)]
        [InlineData(ICNetCamera.APIFormatType.apicgi, "admin", false)]
        [InlineData(ICNetCamera.APIFormatType.ipevoapicgi, "secret", true)]
        public void WirelessAuthenticationChecksTheAccountOnTheCameraAndPostsTheResult(ICNetCamera.APIFormatType api, string password, bool expected)
        {
            ICNetCamera camera = _camera = new ICNetCamera("WS01", IPAddress.Loopback, ICCamera.WirelessDeviceMode.IPCamera, api, 1.5);
            camera.GatewayPath = "127.0.0.1:" + _server.Port;
            camera.NetDevicePassword = password;
            Assert.False(camera.isLoginStatus);

            bool result;
            camera.WirelessAuthentication(true, out result);

            Assert.Equal(expected, result);
            Assert.Equal(expected, camera.isLoginStatus);
            Assert.Same(camera, _posted["Camera"]);
            Assert.Equal(expected, _posted["WirelessAuthenticationStatus"]);
        }

        [Fact]
        public void CameraWithoutAccountApiIsLoggedInWithoutAsking()
        {
            ICNetCamera camera = _camera = new ICNetCameraVZX("VZ-X_1234", IPAddress.Loopback, ICCamera.WirelessDeviceMode.VZX, ICNetCamera.APIFormatType.ipevoipcam, 1.0);
            camera.GatewayPath = "127.0.0.1:1";

            bool result;
            camera.WirelessAuthentication(true, out result);

            Assert.True(result);
            Assert.True(camera.isLoginStatus);
            Assert.Equal(true, _posted["WirelessAuthenticationStatus"]);
        }
    }
}
