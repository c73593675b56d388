using System;
using System.Net;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.VisualizerLTSE.VLCameraKit;
using Microsoft.Win32;
using Xunit;

namespace com.dormetro.Tests.VisualizerLTSE
{
    /// <summary>
    /// Choosing a camera loads what the program kept for it under
    /// HKCU\Software\DORMETRO\VisualizerLTSE (Mono's own registry here). Mono's DependencyObject
    /// has no Equals/GetHashCode, so only the path that keeps no camera in a dictionary runs here.
    /// </summary>
    public class VLCameraSettingsControllerTests : IDisposable
    {
        private readonly string _key = @"Software\DORMETRO\VisualizerLTSE\VL Test " + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(_key + " #2", false);
        }

        [Fact]
        public void WirelessLoginIsLoadedByModelAndNumber()
        {
            string model = _key.Substring(_key.LastIndexOf('\\') + 1);
            using (RegistryKey kept = Registry.CurrentUser.CreateSubKey(_key + " #2"))
            {
                kept.SetValue(VLCameraSettingsController.CameraSettingsItem.WirelessDeviceAccount.ToString(), "teacher");
                kept.SetValue(VLCameraSettingsController.CameraSettingsItem.WirelessDevicePassword.ToString(), "chalk");
            }
            var camera = new ICNetCamera(model, IPAddress.Loopback, ICCamera.WirelessDeviceMode.WS01, ICNetCamera.APIFormatType.apicgi, 1.0) { CameraInstanceName = "Classroom #2" };

            VLCameraSettingsController.SharedCameraSettings.LoadCameraSettings(this, camera);

            Assert.Equal("teacher", camera.NetDeviceAccount);
            Assert.Equal("chalk", camera.NetDevicePassword);
        }
    }
}
