/*
 * Keeps a WPF focus panel in step with one camera. The constructor subscribes to four device
 * notifications and wires both mode commands. InitializeManualFocusViewModel then attaches the
 * camera: it reads the focus range, turns autofocus on and runs one focus pass. Device
 * notifications update the panel's state, and each path ends with a blanket PropertyChanged so
 * bindings refresh. Until a camera is attached, ActionCamera is null, and notifications and
 * commands do nothing.
 */
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.MVVMKit;
using com.dormetro.windows.ToolKit;
using System;

namespace com.dormetro.windows.CamControl {
    public class CCManualFocusControllerViewModel : INotifyPropertyChanged {
        #region Properties  
        public bool IsManualFocusEnabled { get; set; } = true;
        public bool IsManualAutoFocusModeEnabled { get; set; } = true;
        public double FocusMinimum { get; set; }
        public double FocusMaximum { get; set; }
        public double FocusDelta { get; set; }
        /// <summary>
        /// Backing field of FocusPoint. Initialization and device notifications write it directly,
        /// so values that came from the device are not sent back through setFocus.
        /// </summary>
        private double focusPoint;
        public bool IsSingle { get; set; }
        public bool IsContinuous { get; set; }
        public Thickness ShowThickness { get; set; } = new Thickness(0, 0, 0, 20);
        public ICommand SingleClickCommand { get; set; }
        public ICommand ContinuousClickCommand { get; set; }
        #endregion
        #region Control
        private ICCamera ActionCamera { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Public Method        
        public CCManualFocusControllerViewModel() {
            // All four names route to one handler, which dispatches on the notification name.
            NSNotificationCenter.defaultCenter.addNotificationObserver("FocusChanged", ReceiveDeviceValueChanged);
            NSNotificationCenter.defaultCenter.addNotificationObserver("AutoFocusChanged", ReceiveDeviceValueChanged);
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceSingleFocus", ReceiveDeviceValueChanged);
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceContinuousFocus", ReceiveDeviceValueChanged);

            // Both commands share one handler; the command parameter's string picks the mode.
            SingleClickCommand = new ICRelayCommand(SetAutoFocusMode);
            ContinuousClickCommand = new ICRelayCommand(SetAutoFocusMode);
        }

        public void InitializeManualFocusViewModel(ICCamera camera) {
            ActionCamera = camera;
            // ActionCamera is assigned before the null check, so passing null detaches any earlier
            // camera and later notifications and commands are ignored.
            if (camera == null) return;
            IsManualFocusEnabled = camera.hasCapability(ICCamera.Capability.Focus);
            IsManualAutoFocusModeEnabled = camera.hasCapability(ICCamera.Capability.AUTO_FOCUS);

            if (IsManualFocusEnabled) {
                // The device reports short values; they are widened to double for binding.
                camera.getFocus(out short min, ICCamera.PropertyValueType.Minimum);
                camera.getFocus(out short max, ICCamera.PropertyValueType.Maximum);
                camera.getFocus(out short delta, ICCamera.PropertyValueType.Delta);
                camera.getFocus(out short value, ICCamera.PropertyValueType.Default);

                FocusMinimum = min;
                FocusMaximum = max;
                FocusDelta = delta;
                // Set through the field, so starting up does not move the lens.
                focusPoint = value;
            }
            if (IsManualAutoFocusModeEnabled) {
                camera.getAutoFocus(out bool isAuto);
                if (!isAuto) {
                    ActionCamera.setAutoFocus(true);
                }
                // First time make camera auto focus.
                camera.startFocus();

                // Re-read after the focus pass, so the flag ends up holding whether autofocus is
                // actually on rather than whether it is supported.
                camera.getAutoFocus(out isAuto);
                IsManualAutoFocusModeEnabled = isAuto;
            }


            // Read whatever the capabilities are; a mode other than Single or Continuous sets
            // neither flag.
            camera.getAutoFocusMode(out ICCamera.AutoFocusMode mode);
            switch (mode) {
                case ICCamera.AutoFocusMode.Single:
                    IsSingle = true;
                    IsContinuous = false;
                    break;
                case ICCamera.AutoFocusMode.Continuous:
                    IsContinuous = true;
                    IsSingle = false;
                    break;
            }

            // A null name tells WPF that every property changed, which is needed because the
            // auto-properties raise no events themselves.
            OnPropertyChanged(null);
        }
        #endregion

        #region Hardware Interaction
        private void ReceiveDeviceValueChanged(string notificationName, object sender, object userInfo) {
            if (ActionCamera == null || userInfo == null) return;
            var data = userInfo as Hashtable;
            var receiveCamera = data["Camera"] as ICCamera;
            // Reference comparison, so notifications about any other camera are dropped.
            if (receiveCamera != ActionCamera) return;

            switch (notificationName) {
                case "FocusChanged":
                    // Convert.ToInt32 accepts whichever boxed numeric type the device posts.
                    var focusValue = Convert.ToInt32(data["FocusValue"]);
                    if (FocusPoint != focusValue) {
                        focusPoint = focusValue;
                    }
                    break;

                case "AutoFocusChanged":
                    // Without the capability, the flag keeps the value initialization left.
                    if (!receiveCamera.hasCapability(ICCamera.Capability.AUTO_FOCUS)) { break; }

                    IsManualAutoFocusModeEnabled = Convert.ToBoolean(data["AutoFocusStatus"]);
                    break;
                case "DeviceSingleFocus":
                    IsSingle = true;
                    IsContinuous = false;
                    break;
                case "DeviceContinuousFocus":
                    IsContinuous = true;
                    IsSingle = false;
                    break;
            }

            // Raised for every matching notification, including ones that changed nothing.
            OnPropertyChanged(null);
        }

        public double FocusPoint {
            get { return focusPoint; }
            set {
                focusPoint = value;
                if (ActionCamera != null) {
                    // The cast truncates toward zero, so a slider value of 12.7 is sent as 12.
                    ActionCamera.setFocus((short)value);
                }
            }
        }

        private void SetAutoFocusMode(object parameter) {
            // The flags are not changed here; IsSingle and IsContinuous change only through
            // initialization or the device notifications.
            if (ActionCamera == null || parameter == null) return;
            switch (parameter.ToString()) {
                case "Single":
                    ActionCamera.setAutoFocusMode(ICCamera.AutoFocusMode.Single);
                    break;
                case "Continuous":
                    ActionCamera.setAutoFocusMode(ICCamera.AutoFocusMode.Continuous);
                    break;
                default:
                    break;
            }
        }

        ~CCManualFocusControllerViewModel() {
            Release();
        }

        /// <summary>
        /// Removes the same four name and handler pairs the constructor registered.
        /// </summary>
        private void Release() {
            NSNotificationCenter.defaultCenter.removeNotificationObserver("FocusChanged", ReceiveDeviceValueChanged);
            NSNotificationCenter.defaultCenter.removeNotificationObserver("AutoFocusChanged", ReceiveDeviceValueChanged);
            NSNotificationCenter.defaultCenter.removeNotificationObserver("DeviceSingleFocus", ReceiveDeviceValueChanged);
            NSNotificationCenter.defaultCenter.removeNotificationObserver("DeviceContinuousFocus", ReceiveDeviceValueChanged);
        }
        #endregion

    }
}
