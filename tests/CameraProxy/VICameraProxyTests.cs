/*
 * Checks the camera proxy facade over the camera kit: starting the monitor, filtering and picking
 * formats, listing filters and driving the exposure view model. Most tests plug a device, wrap it
 * in a camera and pass that camera to the shared proxy. The last test also reads the device back
 * through a second camera, to see what the view model wrote.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.CamControl;
using com.dormetro.windows.VICameraProxyKit;
using DirectShowLib;
using Xunit;

namespace com.dormetro.Tests.CameraProxy
{
    // The proxy reaches the camera kit by reflection; the cameras are devices of the DirectShowLib stand-in.
    [Collection("DirectShow devices")]
    public class VICameraProxyTests : DeviceTests
    {
        /// <summary>
        /// Reduces a format to its resolution text for comparing lists.
        /// </summary>
        private static string Resolution(Dictionary<ICCamera.FormatKey, object> format)
        {
            return format[ICCamera.FormatKey.Resolution].ToString();
        }

        [Fact]
        public void StartMonitorSetsTheSwitchesAndAttachesTheDevices()
        {
            // mDNS stays off so that the test sends nothing to the network.
            DsDevice device = Plug("Proxy Camera", "vid_1778&pid_0204", new DsDevice.StreamFormat(MediaSubType.MJPG, 640, 480, 30));
            // A new manager for this test; the finally stops it and sets the static switches back
            // to true for later tests.
            ICCamerasManager.sharedManager.dispose();
            try
            {
                // With all three arguments false, polling and mDNS are expected to be off
                // afterwards, and the plugged device to be listed among the proxy's cameras.
                VICameraProxy.SharedProxy.StartMonitor(false, false, false);

                Assert.False(ICCamerasManager.IsSupportPolling);
                Assert.False(ICCamerasManager.IsSupportedUPNP);
                Assert.Contains(VICameraProxy.SharedProxy.DORMETROCamera, camera => camera.UUID == device.DevicePath);
            }
            finally
            {
                ICCamerasManager.sharedManager.stopMonitor();
                ICCamerasManager.IsSupportPolling = true;
                ICCamerasManager.IsSupportedUPNP = true;
            }
        }

        [Fact]
        public void CustomFormatsKeepsTheFormatsWithinTheLimits()
        {
            ICCamera camera = PlugCamera("Proxy Camera", "vid_046d&pid_0827",
                new DsDevice.StreamFormat(MediaSubType.MJPG, 1920, 1080, 30),
                new DsDevice.StreamFormat(MediaSubType.MJPG, 1280, 720, 30),
                new DsDevice.StreamFormat(MediaSubType.MJPG, 1024, 768, 30),
                new DsDevice.StreamFormat(MediaSubType.MJPG, 640, 480, 30));

            List<Dictionary<ICCamera.FormatKey, object>> formats;
            // Minimum 1024x768, maximum 0x0. 1280x720 is dropped because 720 is below 768, so
            // width and height are each checked. The zero maximum sets no upper bound, which keeps
            // 1920x1080.
            VICameraProxy.SharedProxy.CustomFormats(camera, 1024, 768, 0, 0, out formats);
            Assert.Equal(new[] { "1920x1080", "1024x768" }, formats.Select(Resolution));

            // Bounds 640x480 to 1280x768: 1920x1080 is over, and 1280x720 fits since 1280 ≤ 1280
            // and 720 ≤ 768. Both bounds are inclusive, as 1024x768 and 640x480 stay.
            VICameraProxy.SharedProxy.CustomFormats(camera, 640, 480, 1280, 768, out formats);
            Assert.Equal(new[] { "1280x720", "1024x768", "640x480" }, formats.Select(Resolution));
        }

        [Fact]
        public void DefaultMaximumAndMinimumFormatsComeFromTheCameraFormats()
        {
            ICCamera camera = PlugCamera("Proxy Camera", "vid_046d&pid_0828",
                new DsDevice.StreamFormat(MediaSubType.MJPG, 640, 480, 30),
                new DsDevice.StreamFormat(MediaSubType.MJPG, 1920, 1080, 30),
                new DsDevice.StreamFormat(MediaSubType.MJPG, 320, 180, 30));
            // Six slots filled in pairs: default, maximum, minimum.
            int[] sizes = new int[6];

            VICameraProxy.SharedProxy.GetDefaultFormat(camera, out sizes[0], out sizes[1]);
            VICameraProxy.SharedProxy.GetMaximumFormat(camera, out sizes[2], out sizes[3]);
            VICameraProxy.SharedProxy.GetMinimumFormat(camera, out sizes[4], out sizes[5]);

            // The default is 640x480, neither the largest nor the smallest size; the maximum is
            // 1920x1080 and the minimum 320x180.
            Assert.Equal(new[] { 640, 480, 1920, 1080, 320, 180 }, sizes);
        }

        [Fact]
        public void SupportedFiltersAreThoseTheAppOffersInItsOrder()
        {
            ICCamera camera = new ICIPEVOCamera(Plug("Proxy Camera", "vid_1778&pid_0fff", new DsDevice.StreamFormat(MediaSubType.MJPG, 640, 480, 30)));
            List<ICCamera.FilterType> filters;

            // A vendor-class camera with an unknown pid still gets all ten filters, in this order.
            VICameraProxy.SharedProxy.GetSupportedFilters(camera, out filters);
            Assert.Equal(new List<ICCamera.FilterType> { ICCamera.FilterType.None, ICCamera.FilterType.BlackAndWhite, ICCamera.FilterType.InvertedBW,
                ICCamera.FilterType.RedOnBlack, ICCamera.FilterType.YellowOnBlack, ICCamera.FilterType.YellowOnBlue, ICCamera.FilterType.WhiteOnBlue,
                ICCamera.FilterType.InvertedColor, ICCamera.FilterType.Grayscale, ICCamera.FilterType.Sepia }, filters);

            VICameraProxy.SharedProxy.GetSupportedFilters(new ICNetCamera("WS01", IPAddress.Loopback, ICCamera.WirelessDeviceMode.WS01, ICNetCamera.APIFormatType.apicgi, 1.0), out filters);
            // A network camera gets an empty list, not null, since Assert.Empty throws on null.
            Assert.Empty(filters);
        }

        [Fact]
        public void ExposureViewModelReadsTheRangeAndWritesTheValueToTheCamera()
        {
            DsDevice device = Plug("Proxy Camera", "vid_1778&pid_0fff", new DsDevice.StreamFormat(MediaSubType.MJPG, 640, 480, 30));
            ICCamera camera = new ICIPEVOCamera(device);
            camera.PrepareToWork();
            CCExpusureControllerViewModel viewModel = new CCExpusureControllerViewModel();

            viewModel.InitializeExposureViewModel(camera);
            Assert.True(viewModel.IsExposureEnabled);
            // Minimum, maximum, step and current value read from the camera: 1, 15, 1 and 8.
            Assert.Equal(new double[] { 1, 15, 1, 8 }, new[] { viewModel.ExposureMinimum, viewModel.ExposureMaximum, viewModel.ExposureDelta, viewModel.ExposureValue });

            viewModel.ExposureValue = 12;

            // A second camera object on the same device reads the value, so the check sees the
            // device, not a value kept by the first object.
            ICCamera reader = new ICUVCCamera(device);
            reader.PrepareToWork();
            short value;
            reader.getExposure(out value);
            Assert.Equal(12, value);

            // A camera without exposure turns the slider off.
            var changed = new List<string>();
            viewModel.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            viewModel.InitializeExposureViewModel(new ICNetCamera("WS01", IPAddress.Loopback, ICCamera.WirelessDeviceMode.WS01, ICNetCamera.APIFormatType.apicgi, 1.0));
            Assert.False(viewModel.IsExposureEnabled);
            // Exactly one PropertyChanged, with a null name, which by the INotifyPropertyChanged
            // convention means every property changed.
            Assert.Equal(new string[] { null }, changed);
        }
    }
}
