/*
 * Drives the message window's Wireless login against a loopback HTTP server, which it reaches
 * through the camera's GatewayPath. A notification observer records each WirelessAuthentication
 * status posted for this camera. The test checks the window state, the camera's login flag and its
 * stored password, first after a wrong password and then after the right one.
 */
using System;
using System.Collections;
using System.Net;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.ToolKit;
using com.dormetro.windows.VisualizerLTSE;
using com.dormetro.windows.VisualizerLTSE.MessageController;
using Xunit;

namespace com.dormetro.Tests.VisualizerLTSESettings
{
    /// <summary>
    /// The message window in Wireless mode logs a camera in with what the user typed; the camera
    /// here is a small api.cgi answerer on 127.0.0.1.
    /// </summary>
    [Collection("DirectShow devices")]
    public class WirelessLoginTests : IDisposable
    {
        /// <summary>
        /// Answers login 0 only when id is teacher and pwd is chalk; any other pair gets -1.
        /// </summary>
        private readonly LoopbackHttpServer _server = new LoopbackHttpServer(context =>
            context.Request.QueryString["id"] == "teacher" && context.Request.QueryString["pwd"] == "chalk" ? "{\"login\":0}" : "{\"login\":-1}");

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public void WrongPasswordStaysOpenAndTheRightOneLogsTheCameraIn()
        {
            var camera = new ICNetCamera("Classroom", IPAddress.Loopback, ICCamera.WirelessDeviceMode.WS01, ICNetCamera.APIFormatType.apicgi, 1.0) { GatewayPath = "127.0.0.1:" + _server.Port };
            var login = new VLMessageBoxViewModel();
            login.InstallMessageViewModel(null, new Hashtable
            {
                { VLMainController.CommonString.MessageMode, "Wireless" },
                { VLMainController.CommonString.Device, camera }
            });
            var posted = new ArrayList();
            // Matching on sender keeps notifications from other cameras out of the list.
            NSNotificationCenter.NotificationObserver observer = (name, sender, info) => { if (sender == camera) posted.Add(((Hashtable)info)["WirelessAuthenticationStatus"]); };
            NSNotificationCenter.defaultCenter.addNotificationObserver("WirelessAuthentication", observer);
            try
            {
                login.Account = "teacher";
                login.Password = "board";
                login.OKClick.Execute(null);
                Assert.True(login.IsLoginFailed);
                Assert.False(camera.isLoginStatus);

                login.Password = "chalk";
                // The login is done before the window closes; closing names the WPF window type, which Mono lacks.
                Exception closing = Record.Exception(() => login.OKClick.Execute(null));
                Assert.True(closing == null || closing is TypeLoadException);
                Assert.False(login.IsLoginFailed);
                Assert.True(camera.isLoginStatus);
                Assert.Equal("chalk", camera.NetDevicePassword);
                // One status is posted per click, in order: false for board, then true for chalk.
                Assert.Equal(new object[] { false, true }, posted.ToArray());
            }
            finally
            {
                // Removed in finally, so a failing assert doesn't leave the observer on the shared
                // center.
                NSNotificationCenter.defaultCenter.removeNotificationObserver("WirelessAuthentication", observer);
            }
        }
    }
}
