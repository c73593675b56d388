/*
 * Resolution of the camera the panel was initialized with. A chosen format is set on the camera
 * through SetCameraFormat and its resolution kept per camera by VLCameraSettingsController;
 * initialization picks the kept resolution among the listed formats and sets it when the camera
 * runs another one; a camera with neither is set to its largest format when the list holds it,
 * else to the list's first.
 */
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.MVVMKit;
using com.dormetro.windows.VICameraProxyKit;
using com.dormetro.windows.VisualizerLTSE.VLCameraKit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace com.dormetro.windows.VisualizerLTSE.AdjustKit
{
    public class VLResolutionViewModel : VLAdjustViewModel
    {
        public ICommand ResolutionClick { get; set; }

        public VLResolutionViewModel()
        {
            ResolutionClick = new ICRelayCommand(SwitchResolution);
        }

        /// <summary>
        /// Returns the format of the kept resolution, or else of the camera's current one, or null
        /// when the list holds neither; a camera that has neither is set to its largest listed format.
        /// </summary>
        public Dictionary<ICCamera.FormatKey, object> InitializeResolutionViewModel(object sender, ICCamera camera, List<Dictionary<ICCamera.FormatKey, object>> formats)
        {
            if (sender == null)
            {
                throw new ArgumentNullException("sender");
            }

            ActionCamera = camera;
            if (camera == null)
            {
                return null;
            }
            Dictionary<ICCamera.FormatKey, object> current;
            camera.getFormat(out current);
            string currentResolution = current != null ? current[ICCamera.FormatKey.Resolution].ToString() : null;
            string resolution = currentResolution;
            if (VLCameraSettingsController.SharedCameraSettings.IsKeepedCameraItem(camera, VLCameraSettingsController.CameraSettingsItem.Resolution))
            {
                resolution = VLCameraSettingsController.SharedCameraSettings.CameraSettingsGroup[camera][VLCameraSettingsController.CameraSettingsItem.Resolution].ToString();
            }
            var format = formats.Find(f => f[ICCamera.FormatKey.Resolution].ToString() == resolution);
            if (resolution == null)
            {
                // A camera seen for the first time runs no format: start it in its largest one.
                int width, height;
                VICameraProxy.SharedProxy.GetMaximumFormat(camera, out width, out height);
                format = formats.Find(f => Convert.ToInt32(f[ICCamera.FormatKey.Width]) == width && Convert.ToInt32(f[ICCamera.FormatKey.Height]) == height) ?? formats.FirstOrDefault();
            }
            if (format != null && format[ICCamera.FormatKey.Resolution].ToString() != currentResolution)
            {
                camera.setFormat(format);
            }
            return format;
        }

        /// <summary>
        /// The parameter is one of the camera's formats.
        /// </summary>
        private void SwitchResolution(object parameter)
        {
            if (parameter != null)
            {
                SetCameraFormat(parameter as Dictionary<ICCamera.FormatKey, object>);
            }
        }

        public void SetCameraFormat(Dictionary<ICCamera.FormatKey, object> format)
        {
            if (ActionCamera != null)
            {
                ActionCamera.setFormat(format);
                VLCameraSettingsController.SharedCameraSettings.AddCameraSettingsInfo(ActionCamera,
                    VLCameraSettingsController.CameraSettingsItem.Resolution, format[ICCamera.FormatKey.Resolution].ToString(), true);
            }
        }
    }
}
