/*
 * Turns the live image of the camera the panel was initialized with: the view by 0, 90, 180 or 270
 * degrees, handed to PostRotateStatus, and the camera's own 180 degree turn where the camera has
 * it. Both are kept per camera by VLCameraSettingsController and restored on initialization.
 */
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.MVVMKit;
using com.dormetro.windows.VisualizerLTSE.VLCameraKit;
using System;
using System.Windows.Input;

namespace com.dormetro.windows.VisualizerLTSE.AdjustKit
{
    public class VLRotateViewModel : VLAdjustViewModel
    {
        public ICommand RotateClick { get; set; }

        /// <summary>
        /// View angle in degrees. The IsRotate flags compare it with exact values, so any other
        /// angle, such as 45, sets none of them.
        /// </summary>
        public double RotateAngle { get; private set; } = 0;
        public bool IsRotate0 { get { return RotateAngle == 0; } }
        public bool IsRotate90 { get { return RotateAngle == 90; } }
        public bool IsRotate180 { get { return RotateAngle == 180; } }
        public bool IsRotate270 { get { return RotateAngle == 270; } }
        /// <summary>
        /// Set on initialization from the camera's ROTATE_180 capability; false for a null camera.
        /// </summary>
        public bool IsSupportedDeviceRotate { get; private set; }
        /// <summary>
        /// True when the view is turned or the camera's own turn is on; for example, angle 0 with
        /// the device turn on still counts.
        /// </summary>
        public bool IsAction { get { return RotateAngle != 0 || m_IsDeviceRotate; } }

        /// <summary>
        /// The camera's 180 degree turn. The setter writes it to the camera and keeps it.
        /// </summary>
        private bool m_IsDeviceRotate;
        public bool IsDeviceRotate
        {
            get { return m_IsDeviceRotate; }
            set
            {
                m_IsDeviceRotate = value;
                // Without a camera or the capability, only the field and the notice change;
                // nothing is written to the camera or kept.
                if (ActionCamera != null && IsSupportedDeviceRotate)
                {
                    ActionCamera.setRotate(value);
                    VLCameraSettingsController.SharedCameraSettings.AddCameraSettingsInfo(ActionCamera, VLCameraSettingsController.CameraSettingsItem.DeviceRotate180, value, true);
                }
                OnPropertyChanged(null);
            }
        }

        public VLRotateViewModel()
        {
            RotateClick = new ICRelayCommand(SwitchRotate);
        }

        public void InitializeRotateViewModel(object sender, ICCamera camera)
        {
            if (sender == null)
            {
                throw new ArgumentNullException("sender");
            }

            ActionCamera = camera;
            IsSupportedDeviceRotate = camera != null && camera.hasCapability(ICCamera.Capability.ROTATE_180);
            double angle = 0;
            // Reset before the read, so a camera without the capability, or a null camera, starts
            // with the device turn off.
            m_IsDeviceRotate = false;
            if (camera != null)
            {
                var settings = VLCameraSettingsController.SharedCameraSettings;
                if (settings.IsKeepedCameraItem(camera, VLCameraSettingsController.CameraSettingsItem.Rotate))
                {
                    angle = Convert.ToDouble(settings.CameraSettingsGroup[camera][VLCameraSettingsController.CameraSettingsItem.Rotate]);
                }
                if (IsSupportedDeviceRotate)
                {
                    // The camera's actual state is read first. The kept value is applied only when
                    // it differs; for example, kept true with the camera at false calls the setter
                    // with true, which turns the camera and keeps true again.
                    camera.getRotate(out m_IsDeviceRotate);
                    if (settings.IsKeepedCameraItem(camera, VLCameraSettingsController.CameraSettingsItem.DeviceRotate180)
                        && Convert.ToBoolean(settings.CameraSettingsGroup[camera][VLCameraSettingsController.CameraSettingsItem.DeviceRotate180]) != m_IsDeviceRotate)
                    {
                        // Goes through the property setter rather than the field, so setRotate
                        // reaches the camera and the value is kept.
                        IsDeviceRotate = !m_IsDeviceRotate;
                    }
                }
            }
            // Runs on every initialization, so PostRotateStatus receives 0 when the camera is null
            // or has no kept angle.
            SetRotate(angle);
        }

        /// <summary>
        /// The parameter is the view angle in degrees, such as "90".
        /// </summary>
        private void SwitchRotate(object parameter)
        {
            if (parameter != null)
            {
                double angle = Convert.ToDouble(parameter);
                VLCameraSettingsController.SharedCameraSettings.AddCameraSettingsInfo(ActionCamera, VLCameraSettingsController.CameraSettingsItem.Rotate, (int)angle, true);
                SetRotate(angle);
            }
        }

        private void SetRotate(double angle)
        {
            RotateAngle = angle;
            // A null name refreshes every binding, so the four IsRotate flags and IsAction update
            // together.
            OnPropertyChanged(null);
            PostRotateStatus?.Invoke(this, angle);
        }

        public delegate void PostRotateStatusDelegate(object sender, double angle);
        public PostRotateStatusDelegate PostRotateStatus;
    }
}
