/*
 * Checks the shared stream proxy against a UVC camera: frames reach an added observer at the
 * capture size, stop after removal, follow a format change, and end when the camera is reported
 * detached. The constructor picks the 640x480 format before any test adds an observer. Dispose
 * removes the observer again in case a test did not. Frames are recorded as text under a lock,
 * since Observe may run on another thread, and WaitForFrame polls for an expected line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.ToolKit;
using DirectShowLib;
using Xunit;

namespace com.dormetro.Tests.CameraKitStream
{
    // The DirectShowLib stand-in's running graph hands out blank frames of the capture format's size.
    [Collection("DirectShow devices")]
    public class ICCameraStreamProxyTests : DeviceTests
    {
        private readonly List<string> _frames = new List<string>();
        private readonly ICUVCCamera _camera;

        public ICCameraStreamProxyTests()
        {
            _camera = PlugCamera("Stream Camera", "vid_046d&pid_0826",
                new DsDevice.StreamFormat(MediaSubType.MJPG, 1280, 720, 30),
                new DsDevice.StreamFormat(MediaSubType.MJPG, 640, 480, 30));
            // Single throws unless exactly one listed format is 640x480.
            _camera.setFormat(_camera.supportedFormats().Single(f => f[ICCamera.FormatKey.Resolution].ToString() == "640x480"));
        }

        public override void Dispose()
        {
            ICCameraStreamProxy.sharedProxy.removeStreamObserverEX(_camera, Observe);
            base.Dispose();
        }

        private void Observe(ICCamera camera, IntPtr pBitmap, int size, int width, int height)
        {
            lock (_frames)
            {
                // Recorded as "name WxH size", e.g. "Stream Camera #1 640x480 1228800".
                _frames.Add(string.Format("{0} {1}x{2} {3}", camera.CameraInstanceName, width, height, size));
            }
        }

        private string WaitForFrame(string expected)
        {
            // Up to 100 checks 50 ms apart, about 5 seconds. On timeout it returns the distinct
            // frames seen, so the failing Assert.Equal shows what did arrive.
            for (int i = 0; i < 100; i++)
            {
                lock (_frames)
                {
                    if (_frames.Contains(expected))
                    {
                        return expected;
                    }
                }
                Thread.Sleep(50);
            }
            return string.Join(", ", _frames.Distinct());
        }

        [Fact]
        public void ObserverReceivesEveryFrameAndFramesAreCounted()
        {
            _camera.CameraInstanceName = "Stream Camera #1";

            ICCameraStreamProxy.sharedProxy.addStreamObserverEX(_camera, Observe);

            Assert.True(ICCameraStreamProxy.sharedProxy.isCameraInStreamObserver(_camera));
            // 1228800 bytes is 640 × 480 × 4, four bytes per pixel.
            Assert.Equal("Stream Camera #1 640x480 1228800", WaitForFrame("Stream Camera #1 640x480 1228800"));
            Assert.True(_camera.CameraFrames > 0);

            ICCameraStreamProxy.sharedProxy.removeStreamObserverEX(_camera, Observe);
            Assert.False(ICCameraStreamProxy.sharedProxy.isCameraInStreamObserver(_camera));
            int count = _frames.Count;
            // No new frame may arrive within 300 ms of removing the observer.
            Thread.Sleep(300);
            Assert.Equal(count, _frames.Count);
        }

        [Fact]
        public void NewResolutionRestartsTheStreamInThatSize()
        {
            _camera.CameraInstanceName = "Stream Camera #2";
            ICCameraStreamProxy.sharedProxy.addStreamObserverEX(_camera, Observe);
            WaitForFrame("Stream Camera #2 640x480 1228800");

            // Changed while streaming, without adding the observer again.
            _camera.setFormat(_camera.supportedFormats().Single(f => f[ICCamera.FormatKey.Resolution].ToString() == "1280x720"));

            // 3686400 is 1280 × 720 × 4.
            Assert.Equal("Stream Camera #2 1280x720 3686400", WaitForFrame("Stream Camera #2 1280x720 3686400"));
        }

        [Fact]
        public void DetachedCameraStopsStreaming()
        {
            ICCameraStreamProxy.sharedProxy.addStreamObserverEX(_camera, Observe);

            // Posted like the manager's detach posts, with the camera as userInfo. The check right
            // after it needs the proxy to drop the camera before postNotification returns.
            NSNotificationCenter.defaultCenter.postNotification(ICCamerasManager.ICNotification.DeviceDetached, this, _camera);

            Assert.False(ICCameraStreamProxy.sharedProxy.isCameraInStreamObserver(_camera));
        }
    }
}
