/*
 * Drives a camera selection page: device clicks go through SwitchDevice, which records the
 * outgoing camera, makes the chosen one current and hands it to InitializeInterface.
 * InitializeInterface posts an "InitializeInterface" notification so other parts of the app
 * rebuild their controls, then decides whether the power-frequency control applies. Wireless
 * cameras that need a login are first initialized with no camera, and they only get a full
 * initialization once authentication succeeds, either at once or through the
 * "WirelessAuthentication" notification. A failed login clears the current camera and raises
 * PostResetSelectedStatus so the view can reselect the previous camera. The view must be stored in
 * owner before any switch or rollback.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using com.dormetro.windows.CameraKit;
using System.Collections;
using com.dormetro.windows.ToolKit;
using System.Collections.Generic;
using com.dormetro.windows.VisualizerLTSE.VLCameraKit;

namespace com.dormetro.windows.VisualizerLTSE.AdjustKit
{
    /// <summary>
    /// Device Page View Model 	
    /// </summary>
    public class VLDeviceViewModel : INotifyPropertyChanged
    {
        #region PropertyChangedEventHandler
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the event to a local first, so a handler removed between the null test and the
        /// call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Command
        /// <summary>
        /// BackClick Command
        /// </summary>
        public ICommand BackClick { get; set; }
        /// <summary>
        /// Device List ComboBox Click Command 
        /// </summary>
        public ICommand DeviceClick { get; set; }
        #endregion

        #region LIVE Page Controller method
        /// <summary>
        /// For LIVE Page Controller 
        /// </summary>
        public VLDeviceViewModel()
        {
            // The handler is registered for the lifetime of this instance and is unregistered in
            // the finalizer.
            NSNotificationCenter.defaultCenter.addNotificationObserver(
             "WirelessAuthentication",
             new NSNotificationCenter.NotificationObserver(ReciveAuthenticationResult));
            BackClick = new MVVMKit.ICRelayCommand((parameter) => BackAction(parameter));
            DeviceClick = new MVVMKit.ICRelayCommand((position) => SwitchDevice(position));
            PWR_FREQ_SET_Click = new MVVMKit.ICRelayCommand((setHz) => PWR_FREQ_Set(setHz));
            // Hidden until InitializeInterface sees a camera that supports the software
            // power-frequency setting.
            this.IsSupportedSoftware_PowerFrequency = false;
        }

        /// <summary>
        /// Only the exact strings "50Hz" and "60Hz" change the camera. Null, any other text, a
        /// non-string parameter or a missing current camera all do nothing.
        /// </summary>
        private void PWR_FREQ_Set(object setHz)
        {
            if (setHz != null && ActionCamera != null)
            {
                if (setHz as string == "50Hz")
                {
                    this.ActionCamera.setFrequency(ICCamera.PowerlineFrequency._50Hz);
                }
                else
                {
                    if (setHz as string == "60Hz")
                        this.ActionCamera.setFrequency(ICCamera.PowerlineFrequency._60Hz);
                }
            }
        }

        private bool m_IsSupportedSoftware_PowerFrequency;
        public bool IsSupportedSoftware_PowerFrequency
        {
            get { return m_IsSupportedSoftware_PowerFrequency; }
            set
            {
                m_IsSupportedSoftware_PowerFrequency = value;
                this.OnPropertyChanged("IsSupportedSoftware_PowerFrequency");
            }
        }
        /// <summary>
        /// Has no change notification of its own. The page picks up the reset to true only through
        /// the refresh-all notification at the end of InitializeInterface.
        /// </summary>
        public bool IsSet60Hz { get; set; } = true;
        /// <summary>
        /// LIVE PAGE PWR_FREQ SET Button Click Action
        /// </summary>
        public ICommand PWR_FREQ_SET_Click { get; set; }

        /// <summary>
        /// Invoked after a failed wireless login, with the camera that was active before the
        /// attempt (null if there was none), so the view can restore its selection.
        /// </summary>
        public delegate void PostResetSelectedStatusDelegate(object sender, object device);
        public PostResetSelectedStatusDelegate PostResetSelectedStatus;
        public delegate void PostBackEventDelegate(object sender);
        public PostBackEventDelegate PostBackEvent;
        /// <summary>
        /// Handles the wireless authentication result of the current camera
        /// </summary>
        /// <param name="notificationName"></param>
        /// <param name="sender"></param>
        /// <param name="userInfo"></param>
        private void ReciveAuthenticationResult(string notificationName, object sender, object userInfo)
        {
            // Ignores results that are not a Hashtable. A failed result for a camera other than
            // the current one is dropped; a login made in the message window chooses its camera.
            if (userInfo != null && userInfo is Hashtable)
            {
                Hashtable infomation = userInfo as Hashtable;
                ICCamera camera = null;
                if (infomation.ContainsKey("Camera"))
                {
                    camera = infomation["Camera"] as ICCamera;
                }
                if (camera is ICNetCamera && this.ActionCamera != camera && (camera as ICNetCamera).isLoginStatus)
                {
                    // Switching logs the camera in again, so its result comes back here as the
                    // current camera's.
                    this._previousCamera = camera;
                    rollbackToPreviousCam();
                    return;
                }
                if (camera != null &&
                   this.ActionCamera == camera && notificationName == "WirelessAuthentication")
                {
                    // A missing status key counts as a failed login, and a failure changes nothing
                    // here.
                    bool status = false;
                    if (infomation.ContainsKey("WirelessAuthenticationStatus"))
                    {
                        status = Convert.ToBoolean(infomation["WirelessAuthenticationStatus"]);
                    }
                    if (status)
                    {
                        // After a successful login the account and password are saved for this
                        // camera, and only then is the interface initialized with it.
                        VLCameraSettingsController.SharedCameraSettings.AddCameraSettingsInfo(
                            this.ActionCamera, VLCameraSettingsController.CameraSettingsItem.WirelessDeviceAccount,
                            (ActionCamera as ICNetCamera).NetDeviceAccount, true);
                        VLCameraSettingsController.SharedCameraSettings.AddCameraSettingsInfo(
                            this.ActionCamera, VLCameraSettingsController.CameraSettingsItem.WirelessDevicePassword,
                            (ActionCamera as ICNetCamera).NetDevicePassword, true);
                        InitializeInterface(camera);
                    }
                }
            }
        }

        /// <summary>
        /// Unregisters the same notification name and handler method that the constructor
        /// registered.
        /// </summary>
        ~VLDeviceViewModel()
        {
            NSNotificationCenter.defaultCenter.removeNotificationObserver(
            "WirelessAuthentication",
            new NSNotificationCenter.NotificationObserver(ReciveAuthenticationResult));
        }
        #endregion
        /// <summary>
        /// Current Camera
        /// </summary>
        public ICCamera ActionCamera { get; set; }
        /// <summary>
        /// Previous Camera
        /// </summary>
        private ICCamera _previousCamera = null;
        /// <summary>
        /// Back Button Click Action
        /// </summary>
        /// <param name="parameter"></param>
        private void BackAction(object parameter)
        {
            // A null parameter is ignored, and the back event is raised only if a listener is
            // attached.
            if (parameter != null)
            {
                if (PostBackEvent != null)
                {
                    PostBackEvent.Invoke(parameter);
                }
            }
        }

        /// <summary>
        /// Must hold the VL_DeviceView that hosts this model, because rollback and switching cast
        /// it to that type.
        /// </summary>
        public object owner;
        /// <summary>
        /// RollBack to the preview camera if testing wireless failed
        /// </summary>
        public void rollbackToPreviousCam()
        {
            // Finds the radio button whose text equals the previous camera's instance name, checks
            // it and stops at the first match. It then switches back to that camera. With no
            // previous camera, the current camera is simply cleared.
            if (this._previousCamera != null)
            {
                for (int x = 0; x < (owner as VL_DeviceView).DevicesWrapPanel.Children.Count; x++)
                {
                    if (_previousCamera.CameraInstanceName == ((owner as VL_DeviceView).DevicesWrapPanel.Children[x] as CustomElementKit.ICRadioButton).Content.ToString())
                    {
                        ((owner as VL_DeviceView).DevicesWrapPanel.Children[x] as CustomElementKit.ICRadioButton).IsChecked = true;
                        break;
                    }
                }
                SwitchDevice(this._previousCamera);
            }
            else
            {
                this.ActionCamera = null;
            }
        }
        /// <summary>
        /// Choose Camera after click devices item button
        /// </summary>
        /// <param name="switchToCam">Camera</param>
        public void SwitchDevice(object switchToCam)
        {
            // Cameras are matched by reference against the shared manager's list, so an object
            // that is not in that list changes nothing.
            if (switchToCam != null)
            {
                // Set Camera For UI 
                List<ICCamera> cameras = ICCamerasManager.sharedManager.cameras;
                for (int index = 0; index < cameras.Count; index++)
                {
                    if (cameras[index] == (switchToCam as ICCamera))
                    {
                        // The outgoing camera is only remembered if it is not wireless or is
                        // logged in, so rollback never returns to an unauthenticated wireless
                        // camera. If nothing was selected yet, the remembered camera becomes null.
                        if (!(ActionCamera is ICNetCamera) || (ActionCamera as ICNetCamera).isLoginStatus)
                            this._previousCamera = this.ActionCamera;
                        // Recorded before switching because InitializeInterface uses it to decide
                        // who posts the notification.
                        if ((this.owner as VL_DeviceView).Visibility == Visibility.Visible) this.isStayInDevicePanelUI = true; else this.isStayInDevicePanelUI = false;
                        this.ActionCamera = cameras[index];
                        // These two wireless types are tested before the general wireless case, so
                        // they are initialized directly and skip the login step below.
                        if ((cameras[index] is ICNetCameraIDocCam))
                        {
                            //For iDoc-Cam Wireless
                            InitializeInterface(cameras[index]);
                        }
                        else if ((cameras[index] is ICNetCameraVZX))
                        {
                            //For VZX-USB Wireless
                            InitializeInterface(cameras[index]);
                        }
                        else if ((cameras[index] is ICNetCamera))
                        {
                            //For HD-Pro-Wireless*-WVC Wireless
                            //For HD-Pro-Wireless*-CM Wireless
                            InitializeInterface(null);//close AF and coltrol Roundstickbar and Button
                            // On a failed login the current camera is cleared and the previous
                            // camera is reported. If the login succeeds, the camera is initialized
                            // a second time, now with the real camera.
                            bool result;
                            (cameras[index] as ICNetCamera).WirelessAuthentication(true, out result);
                            if (result)
                            {
                                InitializeInterface(cameras[index]);
                            }
                            else
                            {
                                ActionCamera = null; //ActionCamera 尚未完成登入驗證
                                if (this.PostResetSelectedStatus != null)
                                {
                                    this.PostResetSelectedStatus.Invoke(this, this._previousCamera);
                                }
                                // Asks for the camera's account and password; once they are right, ReciveAuthenticationResult chooses the camera.
                                VLMainController.SharedController.MessageAction(this, VLMainController.SharedController.ActionWindows[0], new Hashtable {
                                    { VLMainController.CommonString.MessageTitle, cameras[index].CameraInstanceName },
                                    { VLMainController.CommonString.MessageMode, MessageController.VLMessageBoxViewModel.MessageMode.Wireless },
                                    { VLMainController.CommonString.Device, cameras[index] } });
                            }
                        }
                        else
                        {
                            //For ICCamera （USB Camera）
                            InitializeInterface(cameras[index]);
                        }
                    }
                    // The panel's visibility depends only on the requested camera's type and is
                    // set with a change notification on each pass of the loop. With an empty
                    // camera list it is left as it was.
                    if ((switchToCam as ICCamera) is ICCameraV4KPro)
                    {
                        this.aiNoisePanelVisibility = Visibility.Visible;
                        OnPropertyChanged("aiNoisePanelVisibility");
                    }
                    else
                    {
                        this.aiNoisePanelVisibility = Visibility.Collapsed;
                        OnPropertyChanged("aiNoisePanelVisibility");
                    }
                }
            }
        }
        public Visibility aiNoisePanelVisibility { get; set; }

        /// <summary>
        /// When set, the notification is always posted with a null sender, whatever the page state
        /// or camera type.
        /// </summary>
        public bool isChangingCamNumber = false;
        private bool isStayInDevicePanelUI = false;

        /// <summary>
        /// inital UI control
        /// </summary>
        /// <param name="camera"></param>
        private void InitializeInterface(ICCamera camera)
        {
            // Listeners read the camera from the "Camera" key. It may be null when a wireless
            // camera is still waiting for its login.
            var infomation = new Hashtable { { "Camera", camera } };
            // The sender is this model only while the device page stays visible or the camera is
            // wireless. For example, if InitializeInterface(null) is called while the page is
            // hidden, the sender is null because a null camera is not wireless.
            if (this.isChangingCamNumber)
            {
                NSNotificationCenter.defaultCenter.postNotification("InitializeInterface", null, infomation);
            }
            else if (this.isStayInDevicePanelUI || camera is ICNetCamera)
            {
                NSNotificationCenter.defaultCenter.postNotification("InitializeInterface", this, infomation);
            }
            else
            {
                NSNotificationCenter.defaultCenter.postNotification("InitializeInterface", null, infomation);
            }


            // These four camera types hide the power-frequency control. Every other case shows it
            // with 60 Hz preselected, including a null camera, which matches none of the type
            // tests.
            if (camera is ICCameraVZR
               || camera is ICCameraVZX
               || camera is ICNetCameraVZX
               || camera is ICNetCameraIDocCam)
            {
                this.IsSupportedSoftware_PowerFrequency = false;
            }
            else
            {
                this.IsSupportedSoftware_PowerFrequency = true;
                this.IsSet60Hz = true;
            }
            // A null property name tells bindings that every property changed, which refreshes
            // IsSet60Hz and the rest at once.
            this.OnPropertyChanged(null);
        }
    }
}
