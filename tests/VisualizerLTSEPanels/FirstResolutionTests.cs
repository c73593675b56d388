/*
 * Checks that a camera with no saved choice starts in the largest format it lists. The Resolution
 * view model picks a format from the filtered list, the camera must then hold that very
 * dictionary, and a frame at that size must arrive through the stream proxy.
 */
using System.Collections.Generic;
using System.Threading;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.VICameraProxyKit;
using com.dormetro.windows.VisualizerLTSE.AdjustKit;
using DirectShowLib;
using Xunit;

namespace com.dormetro.Tests.VisualizerLTSEPanels
{
    /// <summary>
    /// Tests in this collection run one at a time, not in parallel with each other.
    /// </summary>
    [Collection("DirectShow devices")]
    public class FirstResolutionTests : DeviceTests
    {
        [Fact]
        public void CameraSeenForTheFirstTimeStartsInItsLargestListedFormat()
        {
            // The largest format sits in the middle of the list, so a pick of the first or the
            // last entry would fail this test.
            var camera = PlugCamera("New Camera", "vid_046d&pid_0827",
                new DsDevice.StreamFormat(MediaSubType.MJPG, 1280, 720, 30),
                new DsDevice.StreamFormat(MediaSubType.MJPG, 1920, 1080, 30),
                new DsDevice.StreamFormat(MediaSubType.MJPG, 640, 480, 30));
            List<Dictionary<ICCamera.FormatKey, object>> formats;
            // The Resolution panel's list: formats of at least VLMainController's 1024x768.
            VICameraProxy.SharedProxy.CustomFormats(camera, 1024, 768, 0, 0, out formats);

            var selected = new VLResolutionViewModel().InitializeResolutionViewModel(this, camera, formats);

            Dictionary<ICCamera.FormatKey, object> format;
            camera.getFormat(out format);
            Assert.Equal("1920x1080", format[ICCamera.FormatKey.Resolution]);
            Assert.Same(selected, format);
            var frame = new ManualResetEventSlim();
            // Only frames at 1920x1080 set the event, so frames at any other size don't end the
            // wait.
            ICCameraStreamProxy.StreamObserverEX observe = (c, bitmap, size, width, height) => { if (width == 1920 && height == 1080) frame.Set(); };
            ICCameraStreamProxy.sharedProxy.addStreamObserverEX(camera, observe);
            bool received = frame.Wait(5000);
            ICCameraStreamProxy.sharedProxy.removeStreamObserverEX(camera, observe);
            Assert.True(received);
        }
    }
}
