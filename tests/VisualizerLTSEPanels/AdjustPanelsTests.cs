/*
 * Tests the zoom, white balance, resolution and rotate panel view models against small camera
 * classes. KeepingCamera marks capabilities in SupportCapability, answers white balance range
 * queries with fixed values and counts setFormat calls. TurnedCamera reports that the camera
 * rotates by itself. Each test initializes a view model with a camera and then drives it or reads
 * what it posted.
 */
using System.Collections.Generic;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.VisualizerLTSE.AdjustKit;
using Xunit;

namespace com.dormetro.Tests.VisualizerLTSEPanels
{
    /// <summary>
    /// A camera that keeps what is set on it. (Mono's DependencyObject cannot be hashed, so the
    /// per-camera keeping of VLCameraSettingsController, keyed by camera, is not reached here.)
    /// </summary>
    internal class KeepingCamera : ICCamera
    {
        /// <summary>
        /// Starts mid-range, so steps either way can be seen.
        /// </summary>
        public short WhiteBalance = 4600;
        public Dictionary<FormatKey, object> Format;
        public int SetFormatCount;

        /// <summary>
        /// Marks each given capability as supported; Without marks one as unsupported.
        /// </summary>
        public KeepingCamera(params Capability[] capabilities)
        {
            foreach (var capability in capabilities)
            {
                SupportCapability[capability] = true;
            }
        }

        public void Without(Capability capability)
        {
            SupportCapability[capability] = false;
        }

        /// <summary>
        /// Format is returned as is and replaced on set, and setFormat counts its calls, so a test
        /// can see whether a format was written back.
        /// </summary>
        public override CommandReturnValue getFormat(out Dictionary<FormatKey, object> format) { format = Format; return CommandReturnValue.Successed; }
        public override CommandReturnValue setFormat(Dictionary<FormatKey, object> format) { Format = format; SetFormatCount++; return CommandReturnValue.Successed; }

        /// <summary>
        /// Range queries get fixed answers: 2800 to 6500 in steps of 100. Any other type reads the
        /// kept value.
        /// </summary>
        public override CommandReturnValue getWhiteBalance(out short value, PropertyValueType type)
        {
            value = type == PropertyValueType.Minimum ? (short)2800 : type == PropertyValueType.Maximum ? (short)6500
                : type == PropertyValueType.Delta ? (short)100 : WhiteBalance;
            return CommandReturnValue.Successed;
        }

        public override CommandReturnValue setWhiteBalance(short value) { WhiteBalance = value; return CommandReturnValue.Successed; }
    }

    public class AdjustPanelsTests
    {
        /// <summary>
        /// A format with only its resolution set, which is the only key these tests give.
        /// </summary>
        private static Dictionary<ICCamera.FormatKey, object> Format(string resolution)
        {
            return new Dictionary<ICCamera.FormatKey, object> { { ICCamera.FormatKey.Resolution, resolution } };
        }

        [Fact]
        public void ZoomRatioStaysWithinTheCameraRangeAndReachesTheView()
        {
            var zoom = new VLZoomViewModel();
            var posted = new List<double>();
            zoom.PostZoomRatio = (sender, ratio) => posted.Add(ratio);

            // Initializing posts 1. Then 3 is taken, 8 is held at 6 and 0.5 is raised to 1, as the
            // posted list shows.
            zoom.InitializeZoomViewModel(this, new KeepingCamera());
            zoom.setZoomRatio(3);
            zoom.setZoomRatio(8);
            zoom.setZoomRatio(0.5);

            Assert.Equal(new double[] { 1, 3, 6, 1 }, posted);
            // With zoom marked unsupported, a request for 3 leaves the ratio at 1.
            var fixedCamera = new KeepingCamera();
            fixedCamera.Without(ICCamera.Capability.Zoom);
            zoom.InitializeZoomViewModel(this, fixedCamera);
            zoom.setZoomRatio(3);
            Assert.Equal(1, zoom.ZoomRatio);
        }

        [Fact]
        public void WhiteBalanceStepsTheCameraWithinItsRange()
        {
            var camera = new KeepingCamera(ICCamera.Capability.WhiteBalance);
            var whitebalance = new VLWhitebalanceViewModel();
            whitebalance.InitializeWhitebalanceViewModel(this, camera);

            // One step up from 4600 gives 4700, and two steps down give 4500.
            whitebalance.IncreaseClick.Execute(null);
            Assert.Equal(4700, camera.WhiteBalance);
            whitebalance.ReduceClick.Execute(null);
            whitebalance.ReduceClick.Execute(null);
            Assert.Equal(4500, camera.WhiteBalance);

            // At the maximum of 6500, a further step keeps both the camera and the shown value at
            // 6500.
            camera.WhiteBalance = 6500;
            whitebalance.InitializeWhitebalanceViewModel(this, camera);
            whitebalance.IncreaseClick.Execute(null);
            Assert.Equal(6500, camera.WhiteBalance);
            Assert.Equal(6500, whitebalance.WhiteBalanceValue);
        }

        [Fact]
        public void ResolutionListSelectsTheFormatTheCameraRuns()
        {
            var camera = new KeepingCamera { Format = Format("1280x720") };
            var formats = new List<Dictionary<ICCamera.FormatKey, object>> { Format("1920x1080"), Format("1280x720") };

            // The result must be the list's own entry for the running 1280x720, and no format is
            // written to the camera. A camera running a size that is not in the list gives null.
            var selected = new VLResolutionViewModel().InitializeResolutionViewModel(this, camera, formats);

            Assert.Same(formats[1], selected);
            Assert.Equal(0, camera.SetFormatCount);
            Assert.Null(new VLResolutionViewModel().InitializeResolutionViewModel(this, new KeepingCamera { Format = Format("640x480") }, formats));
        }

        // A camera that is turned by 180 degrees by itself. (Turning the view or the camera from the panel keeps the
        // choice per camera in VLCameraSettingsController, keyed by camera, which Mono cannot hash.)
        private class TurnedCamera : KeepingCamera
        {
            /// <summary>
            /// Declares ROTATE_180 support and reports the camera as turned.
            /// </summary>
            public TurnedCamera() : base(ICCamera.Capability.ROTATE_180) { }

            public override CommandReturnValue getRotate(out bool value) { value = true; return CommandReturnValue.Successed; }
        }

        [Fact]
        public void RotatePanelShowsTheCameraTurnedByItself()
        {
            var rotate = new VLRotateViewModel();
            var posted = new List<double>();
            rotate.PostRotateStatus = (sender, angle) => posted.Add(angle);

            rotate.InitializeRotateViewModel(this, new TurnedCamera());

            // Since the camera turns itself, the panel marks it as rotated and posts a single
            // angle of 0.
            Assert.True(rotate.IsDeviceRotate);
            Assert.Equal(new double[] { 0 }, posted);
        }
    }
}
