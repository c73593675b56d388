/*
 * White balance of the camera the panel was initialized with: auto, or a manual value within the
 * camera's range, stepped by the camera's step. Changes are written to the camera; its
 * AutoWhitebalanceChanged and WhitebalanceChanged notices bring the state back and keep it per
 * camera, and initialization restores a kept manual value.
 */
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.MVVMKit;
using com.dormetro.windows.ToolKit;
using com.dormetro.windows.VisualizerLTSE.VLCameraKit;
using System;
using System.Collections;
using System.Windows.Input;

namespace com.dormetro.windows.VisualizerLTSE.AdjustKit
{
    public class VLWhitebalanceViewModel : VLAdjustViewModel
    {
        public double WhiteBalanceMinimum { get; private set; }
        public double WhiteBalanceMaximum { get; private set; }
        /// <summary>
        /// Defaults to 1 until a camera supplies its own Delta; Reduce and Increase move by this
        /// step.
        /// </summary>
        public double WhiteBalanceDelta { get; private set; } = 1;
        /// <summary>
        /// True whenever auto white balance is off.
        /// </summary>
        public bool IsAction { get { return !isAutoWhiteBalance; } }

        /// <summary>
        /// Starts true, so the panel shows auto until a camera reports otherwise.
        /// </summary>
        private bool isAutoWhiteBalance = true;
        public bool IsAutoWhiteBalance
        {
            get { return isAutoWhiteBalance; }
            set
            {
                isAutoWhiteBalance = value;
                // Written to the camera only when one is set. The kept setting changes only in
                // ReceiveDeviceValueChanged.
                ActionCamera?.setAutoWhiteBalance(value);
                OnPropertyChanged(null);
            }
        }

        private double whiteBalanceValue;
        /// <summary>
        /// Read-only to bindings; it changes by stepping, by initialization or by a
        /// WhitebalanceChanged notice.
        /// </summary>
        public double WhiteBalanceValue { get { return whiteBalanceValue; } }

        public ICommand ReduceClick { get; set; }
        public ICommand IncreaseClick { get; set; }

        public VLWhitebalanceViewModel()
        {
            // The lambdas read WhiteBalanceDelta at click time, so the camera's own step applies
            // after initialization.
            ReduceClick = new ICRelayCommand(parameter => StepWhiteBalance(-WhiteBalanceDelta));
            IncreaseClick = new ICRelayCommand(parameter => StepWhiteBalance(WhiteBalanceDelta));
            // Both notices share one handler, which switches on the notice name. They stay
            // registered until the finalizer removes them.
            NSNotificationCenter.defaultCenter.addNotificationObserver("AutoWhitebalanceChanged", ReceiveDeviceValueChanged);
            NSNotificationCenter.defaultCenter.addNotificationObserver("WhitebalanceChanged", ReceiveDeviceValueChanged);
        }

        public void InitializeWhitebalanceViewModel(object sender, ICCamera camera)
        {
            if (sender == null)
            {
                throw new ArgumentNullException("sender");
            }

            // While ActionCamera is null, ReceiveDeviceValueChanged returns at once and
            // StepWhiteBalance does nothing. As a result, any notice handled during the reads and
            // restore below is ignored.
            ActionCamera = null;
            // Without a camera or the WhiteBalance capability, the range, step, value and auto
            // flag keep their earlier values.
            if (camera != null && camera.hasCapability(ICCamera.Capability.WhiteBalance))
            {
                short min, max, delta, value;
                camera.getWhiteBalance(out min, ICCamera.PropertyValueType.Minimum);
                camera.getWhiteBalance(out max, ICCamera.PropertyValueType.Maximum);
                camera.getWhiteBalance(out delta, ICCamera.PropertyValueType.Delta);
                camera.getWhiteBalance(out value, ICCamera.PropertyValueType.Current);
                // The auto state is read straight into the field, bypassing the setter, so nothing
                // is written back to the camera.
                camera.getAutoWhiteBalance(out isAutoWhiteBalance);
                WhiteBalanceMinimum = min;
                WhiteBalanceMaximum = max;
                WhiteBalanceDelta = delta;
                whiteBalanceValue = value;

                var settings = VLCameraSettingsController.SharedCameraSettings;
                // A kept manual value is restored only when auto is kept as false and a value is
                // kept too. Otherwise the camera's own current value and auto state stand.
                if (settings.IsKeepedCameraItem(camera, VLCameraSettingsController.CameraSettingsItem.AutoWhiteBalance)
                    && !Convert.ToBoolean(settings.CameraSettingsGroup[camera][VLCameraSettingsController.CameraSettingsItem.AutoWhiteBalance])
                    && settings.IsKeepedCameraItem(camera, VLCameraSettingsController.CameraSettingsItem.WhiteBalanceValue))
                {
                    whiteBalanceValue = Convert.ToInt32(settings.CameraSettingsGroup[camera][VLCameraSettingsController.CameraSettingsItem.WhiteBalanceValue]);
                    // The value is written to the camera and auto is cleared on the field only, so
                    // setAutoWhiteBalance is not called here.
                    camera.setWhiteBalance((short)whiteBalanceValue);
                    isAutoWhiteBalance = false;
                }
            }
            // The camera is assigned only after the values are set, so later notices and steps
            // apply to it.
            ActionCamera = camera;
            OnPropertyChanged(null);
        }

        /// <summary>
        /// Moves the manual value by one step, which turns auto white balance off, unless the step
        /// would leave the camera's range.
        /// </summary>
        private void StepWhiteBalance(double step)
        {
            // Both bounds are inclusive. For example, with minimum 2800, maximum 6500 and step
            // 100, a value of 6400 steps up to 6500; a further Increase does nothing, because 6600
            // exceeds the maximum.
            if (ActionCamera != null && whiteBalanceValue + step >= WhiteBalanceMinimum && whiteBalanceValue + step <= WhiteBalanceMaximum)
            {
                whiteBalanceValue += step;
                // The double is narrowed to short for the camera. The kept value changes only when
                // a WhitebalanceChanged notice for this camera arrives.
                ActionCamera.setWhiteBalance((short)whiteBalanceValue);
                OnPropertyChanged(null);
            }
        }

        /// <summary>
        /// Only notices whose "Camera" entry is the panel's camera are handled.
        /// </summary>
        private void ReceiveDeviceValueChanged(string notificationName, object sender, object userInfo)
        {
            var values = userInfo as Hashtable;
            if (ActionCamera == null || values == null || (values["Camera"] as ICCamera) != ActionCamera)
            {
                return;
            }
            switch (notificationName)
            {
                case "AutoWhitebalanceChanged":
                    // Stores the notice's auto state and keeps it for the camera; initialization
                    // reads it back.
                    isAutoWhiteBalance = Convert.ToBoolean(values["AutoWhitebalanceStatus"]);
                    VLCameraSettingsController.SharedCameraSettings.AddCameraSettingsInfo(ActionCamera,
                        VLCameraSettingsController.CameraSettingsItem.AutoWhiteBalance, isAutoWhiteBalance, true);
                    break;
                case "WhitebalanceChanged":
                    // Convert.ToInt32 takes the notice value as a string or a number alike; it is
                    // kept as an int for the camera.
                    whiteBalanceValue = Convert.ToInt32(values["WhitebalanceValue"]);
                    VLCameraSettingsController.SharedCameraSettings.AddCameraSettingsInfo(ActionCamera,
                        VLCameraSettingsController.CameraSettingsItem.WhiteBalanceValue, (int)whiteBalanceValue, true);
                    break;
            }
            // Runs after either notice, so the value, the auto flag and IsAction refresh together.
            OnPropertyChanged(null);
        }

        ~VLWhitebalanceViewModel()
        {
            // Removes the two observers that the constructor added.
            NSNotificationCenter.defaultCenter.removeNotificationObserver("AutoWhitebalanceChanged", ReceiveDeviceValueChanged);
            NSNotificationCenter.defaultCenter.removeNotificationObserver("WhitebalanceChanged", ReceiveDeviceValueChanged);
        }
    }
}
