/*
 * Checks how the UVC camera class builds its format list from a device's stream formats, reads and
 * writes image properties, and announces changes through the default notification center. Each
 * test plugs a device with chosen formats and calls PrepareToWork before any format or property
 * call. The notification tests register an observer that keeps only posts whose sender is the
 * camera under test. They remove it in a finally block, because the center is shared by every
 * test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.ToolKit;
using DirectShowLib;
using Xunit;

namespace com.dormetro.Tests.CameraKit
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, so these tests and those of the other
    /// classes in this collection don't change the shared device list and notification center at
    /// the same time.
    /// </summary>
    [Collection("DirectShow devices")]
    public class ICUVCCameraTests : DeviceTests
    {
        /// <summary>
        /// Renders a format as "resolution media type fps", e.g. "1280x720 MJPEG 30"; the indexer
        /// throws KeyNotFoundException if any of the three keys is missing.
        /// </summary>
        private static string Describe(Dictionary<ICCamera.FormatKey, object> format)
        {
            return string.Format("{0} {1} {2}", format[ICCamera.FormatKey.Resolution], format[ICCamera.FormatKey.MediaType], format[ICCamera.FormatKey.FPS]);
        }

        [Fact]
        public void SupportedFormatsAreSortedOnePerResolutionPreferringMjpeg()
        {
            // Seven formats: 640x480 and 1280x720 in both YUY2 and MJPG, a 1920x1080 one in a
            // third subtype, and YUY2-only 320x240 and 160x120.
            DsDevice device = Plug("Test Camera", "vid_046d&pid_0825",
                new DsDevice.StreamFormat(MediaSubType.YUY2, 640, 480, 30),
                new DsDevice.StreamFormat(MediaSubType.YUY2, 1280, 720, 10),
                new DsDevice.StreamFormat(MediaSubType.MJPG, 1280, 720, 30),
                new DsDevice.StreamFormat(new Guid("34363248-0000-0010-8000-00AA00389B71"), 1920, 1080, 30),
                new DsDevice.StreamFormat(MediaSubType.MJPG, 640, 480, 30),
                new DsDevice.StreamFormat(MediaSubType.YUY2, 320, 240, 30),
                new DsDevice.StreamFormat(MediaSubType.YUY2, 160, 120, 30));
            ICUVCCamera camera = new ICUVCCamera(device);
            camera.PrepareToWork();

            // The default list keeps one entry per resolution, largest first, and takes MJPEG
            // where a size has it: 1280x720 offers YUY2 at 10 fps and MJPEG at 30, and only the
            // MJPEG one stays. The 1920x1080 and 160x120 formats are expected to be absent.
            Assert.Equal(new[] { "1280x720 MJPEG 30", "640x480 MJPEG 30", "320x240 YUY2 30" },
                camera.supportedFormats().Select(Describe));
            // Passing true keeps every accepted format of a resolution, so 1280x720 and 640x480
            // each appear twice, once per subtype, while the same two sizes as above stay out.
            Assert.Equal(new[] { "1280x720", "1280x720", "640x480", "640x480", "320x240" },
                camera.supportedFormats(true).Select(f => f[ICCamera.FormatKey.Resolution].ToString()));
        }

        [Fact]
        public void UnopenedDeviceHasNoFormats()
        {
            // The device is created with the constructor instead of Plug; with it the camera is
            // expected to end up without formats despite the MJPG format given here.
            DsDevice device = new DsDevice("Gone", @"\\?\usb#vid_046d&pid_0825#1#{65e8773d-8f56-11d0-a3b9-00a0c9223196}",
                new DsDevice.StreamFormat(MediaSubType.MJPG, 640, 480, 30));
            ICUVCCamera camera = new ICUVCCamera(device);
            camera.PrepareToWork();

            // After PrepareToWork the retry counter is expected to read 5, and the format list to
            // be empty rather than null, since Assert.Empty throws on null.
            Assert.Equal(5, camera.retryTime_ToGetSource);
            Assert.Empty(camera.supportedFormats());
        }

        [Fact]
        public void SetBrightnessReachesTheDeviceAndPostsBrightnessChanged()
        {
            DsDevice device = Plug("Test Camera", "vid_046d&pid_0825",
                new DsDevice.StreamFormat(MediaSubType.MJPG, 640, 480, 30));
            ICCamera camera = new ICUVCCamera(device);
            camera.PrepareToWork();
            Hashtable posted = null;
            // Keeps the userInfo of a BrightnessChanged post from this camera; posts from other
            // senders are ignored.
            NSNotificationCenter.NotificationObserver observer = (name, sender, userInfo) =>
            {
                if (sender == camera)
                {
                    posted = (Hashtable)userInfo;
                }
            };
            NSNotificationCenter.defaultCenter.addNotificationObserver("BrightnessChanged", observer);
            try
            {
                camera.setBrightness(42);
            }
            finally
            {
                // Removed in finally so the observer doesn't outlive the test in the shared
                // center, even if setBrightness throws.
                NSNotificationCenter.defaultCenter.removeNotificationObserver("BrightnessChanged", observer);
            }

            // Read after the observer is removed, so the test relies on the post being delivered
            // before setBrightness returns. The (short) cast matters: the boxed value equals it
            // only if it was boxed as a short.
            Assert.Equal((short)42, posted["BrightnessValue"]);
            // Reading back through getBrightness shows the value reached the camera, not only the
            // notification.
            camera.getBrightness(out short read);
            Assert.Equal(42, read);
        }

        // The filter of a device that supports no VideoProcAmp property: each read fails with E_PROP_ID_UNSUPPORTED.
        private class NoProcAmpFilter : IBaseFilter, IAMVideoProcAmp
        {
            /// <summary>
            /// unchecked is needed because 0x80070490 is above int.MaxValue; as an int it is
            /// negative, which COM treats as a failure code.
            /// </summary>
            const int E_PROP_ID_UNSUPPORTED = unchecked((int)0x80070490);

            public int GetRange(VideoProcAmpProperty property, out int min, out int max, out int steppingDelta, out int defaultValue, out VideoProcAmpFlags flags)
            {
                // Out parameters must be assigned before returning, even though the call reports
                // failure.
                min = max = steppingDelta = defaultValue = 0;
                flags = VideoProcAmpFlags.None;
                return E_PROP_ID_UNSUPPORTED;
            }

            public int Set(VideoProcAmpProperty property, int value, VideoProcAmpFlags flags)
            {
                return E_PROP_ID_UNSUPPORTED;
            }

            public int Get(VideoProcAmpProperty property, out int value, out VideoProcAmpFlags flags)
            {
                value = 0;
                flags = VideoProcAmpFlags.None;
                return E_PROP_ID_UNSUPPORTED;
            }
        }

        [Fact]
        public void UnsupportedPropertyReadFailsAndIsNotReportedAsAChange()
        {
            ICUVCCamera camera = PlugCamera("Test Camera", "vid_046d&pid_0825", new DsDevice.StreamFormat(MediaSubType.MJPG, 640, 480, 30));
            // Replaces the camera's private _baseFilter with the filter above, so later property
            // calls reach it. If the field is renamed, GetField returns null and SetValue throws
            // NullReferenceException.
            typeof(ICUVCCamera).GetField("_baseFilter", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(camera, new NoProcAmpFilter());
            List<object> posted = new List<object>();
            NSNotificationCenter.NotificationObserver observer = (name, sender, userInfo) =>
            {
                if (sender == camera)
                {
                    posted.Add(((Hashtable)userInfo)["HueValue"]);
                }
            };
            NSNotificationCenter.defaultCenter.addNotificationObserver("HueChanged", observer);
            try
            {
                // A full property refresh must post no HueChanged when every read fails.
                camera.UpdateSelfInfoSlow();
            }
            finally
            {
                NSNotificationCenter.defaultCenter.removeNotificationObserver("HueChanged", observer);
            }

            Assert.Empty(posted);
            // The failed read returns Failed and leaves the out value at 0.
            Assert.Equal(ICCamera.CommandReturnValue.Failed, camera.getHue(out short hue, ICCamera.PropertyValueType.Current));
            Assert.Equal(0, hue);
        }

        [Fact]
        public void SetAutoExposurePostsAutoExposureChanged()
        {
            DsDevice device = Plug("Test Camera", "vid_046d&pid_0825",
                new DsDevice.StreamFormat(MediaSubType.MJPG, 640, 480, 30));
            ICCamera camera = new ICUVCCamera(device);
            camera.PrepareToWork();
            List<string> posted = new List<string>();
            // The same observer also listens to AutoFocusChanged, so a focus post caused by the
            // exposure change would show up as an extra entry.
            NSNotificationCenter.NotificationObserver observer = (name, sender, userInfo) =>
            {
                if (sender == camera)
                {
                    posted.Add(name + " " + ((Hashtable)userInfo)["AutoExposureStatus"]);
                }
            };
            NSNotificationCenter.defaultCenter.addNotificationObserver("AutoExposureChanged", observer);
            NSNotificationCenter.defaultCenter.addNotificationObserver("AutoFocusChanged", observer);
            try
            {
                camera.setAutoExposure(false);
            }
            finally
            {
                NSNotificationCenter.defaultCenter.removeNotificationObserver("AutoExposureChanged", observer);
                NSNotificationCenter.defaultCenter.removeNotificationObserver("AutoFocusChanged", observer);
            }

            // Exactly one entry: the exposure post, with its status as bool.ToString() writes it,
            // and no focus post.
            Assert.Equal(new[] { "AutoExposureChanged False" }, posted);
            camera.getAutoExposure(out bool isAuto);
            Assert.False(isAuto);
        }

        [Fact]
        public void VendorCameraKeepsFormatsFrom640x480AndAddsA30FpsCopyOf60Fps()
        {
            // A vendor device whose only 60 fps format is 1920x1080, with sizes below 640x480 and
            // a YUY2 640x480.
            DsDevice device = Plug("Test Camera", "vid_1778&pid_0208",
                new DsDevice.StreamFormat(MediaSubType.MJPG, 1920, 1080, 60),
                new DsDevice.StreamFormat(MediaSubType.MJPG, 1280, 720, 30),
                new DsDevice.StreamFormat(MediaSubType.MJPG, 640, 360, 30),
                new DsDevice.StreamFormat(MediaSubType.YUY2, 640, 480, 30),
                new DsDevice.StreamFormat(MediaSubType.MJPG, 320, 240, 30));
            ICIPEVOCamera camera = new ICIPEVOCamera(device);
            camera.PrepareToWork();

            // 640x360 and 320x240 are expected to be dropped. 640x480 stays in YUY2, its only
            // subtype, and the 60 fps 1920x1080 format shows twice: first as a 30 fps copy, then
            // labelled "(Hi-FPS)" at 60.
            Assert.Equal(new[] { "1920x1080 MJPEG 30", "1920x1080 (Hi-FPS) MJPEG 60", "1280x720 MJPEG 30", "640x480 YUY2 30" },
                camera.supportedFormats().Select(Describe));
            // The product id comes back as four hex digits, matching the pid_0208 part of the id
            // passed to Plug.
            Assert.Equal("0208", camera.getPidHex());
        }
    }
}
