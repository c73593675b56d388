/*
 * Connects a camera's light and focus controls to bindable commands and flags. The constructor
 * subscribes one handler to two device notifications, and InitializeAppendFunctionViewModel then supplies
 * the camera, reads its capabilities and refreshes every binding. Incoming notifications are acted
 * on only when they name that same camera. The finalizer removes both subscriptions.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.MVVMKit;
using com.dormetro.windows.ToolKit;

namespace com.dormetro.windows.CamControl.AppendFunctionKit {
    internal class CCAppendFunctionControllerViewModel: INotifyPropertyChanged {
        /// <summary>
        /// Setting this property raises no change event by itself; the view learns of new values
        /// only through explicit OnPropertyChanged calls.
        /// </summary>
        public bool IsLightAction { get; set; }
        public bool IsLightEnabled { get; set; } = true;
        public ICommand LightButtonClick { get; set; }
        public bool IsFocusEnabled { get; set; } = true;
        public ICommand FocusButtonClick { get; set; }

        public CCAppendFunctionControllerViewModel() {
            // Both notification names go to the same handler, which branches on the name it
            // receives.
            NSNotificationCenter.defaultCenter.addNotificationObserver("LightStatusChanged", ReceiveDeviceValueChanged);
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceFocusButtonPress", ReceiveDeviceValueChanged);

            this.LightButtonClick   =  new ICRelayCommand((p) => this.LightAction(p));
            this.FocusButtonClick   =  new ICRelayCommand((p) => this.FocusAction(p));
        }

        private ICCamera ActionCamera { get; set; }
        public void InitializeAppendFunctionViewModel(ICCamera camera)
        {
            this.ActionCamera = camera;
            // With a null camera, the enabled flags keep their earlier values, which start as
            // true, and no change event is raised.
            if(camera != null)
            {
                this.IsLightEnabled = camera.hasCapability(ICCamera.Capability.Light);
                if(this.IsLightEnabled)
                {
                    bool value;
                    camera.getLight(out value);
                    this.IsLightAction = value;
                }

                this.IsFocusEnabled = camera.hasCapability(ICCamera.Capability.Focus);
                // A null property name tells bindings that all properties changed, so every flag
                // set above refreshes at once.
                this.OnPropertyChanged(null);
            }
        }

        #region Notify Methods
            
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName){
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void ReceiveDeviceValueChanged(string notificationName, object sender, object userInfo)
        {
            if(this.ActionCamera != null && userInfo != null) {
                Hashtable ht = userInfo as Hashtable;
                // Notifications from any other camera instance are ignored.
                if(ht["Camera"] as ICCamera == this.ActionCamera) {
                    if(notificationName == "LightStatusChanged") {
                        // Convert.ToBoolean turns a missing status value into false.
                        this.IsLightAction = Convert.ToBoolean(ht["LightStatus"]);
                        this.OnPropertyChanged("IsLightAction");
                    } else if(notificationName == "DeviceFocusButtonPress") {
                        this.FocusAction(null);
                    }
                }
            }
        }
        #endregion
        #region Control Methods
        private void LightAction(object parameter)
        {
            if(this.ActionCamera != null) {
                // IsLightAction is not changed here. For example, with the light off, this calls
                // setLight(true), and the flag becomes true only when the device reports
                // LightStatusChanged.
                this.ActionCamera.setLight(!this.IsLightAction);
            }
        }

        private void FocusAction(object parameter)
        {
            if(this.ActionCamera != null) {
                bool autoFocus;
                this.ActionCamera.getAutoFocus(out autoFocus);
                // Autofocus is switched on only if it is off, and always before startFocus runs.
                if(!autoFocus){
                    this.ActionCamera.setAutoFocus(true);
                }
                this.ActionCamera.startFocus();
            }
        }

        #endregion


        ~CCAppendFunctionControllerViewModel() {
            this.Release();
        }

        void Release()
        {
            NSNotificationCenter.defaultCenter.removeNotificationObserver("LightStatusChanged", ReceiveDeviceValueChanged);
            NSNotificationCenter.defaultCenter.removeNotificationObserver("DeviceFocusButtonPress", ReceiveDeviceValueChanged);
        }
    }
}
