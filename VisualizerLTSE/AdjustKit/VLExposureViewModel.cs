/*
 * Maps a camera's raw exposure range onto a scale centred on zero, lets the user step that value
 * by the camera's step size, and mirrors it into bound display strings and the camera.
 * InitializeExposureViewModel must run first. It reads the range, step, current value and default
 * value, then restores a value kept in the shared per-camera settings or falls back to the
 * default. Camera notifications come back through ReceiveDeviceValueChanged, which updates the
 * same fields and stores the new values in those settings. Every change ends in
 * SetParentActionStatus, which tells the parent whether exposure is away from its resting state,
 * and refreshTooltip, which updates the lock button's tooltip on the owning controller.
 */
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.MVVMKit;
using com.dormetro.windows.ToolKit;
using com.dormetro.windows.VisualizerLTSE.VLCameraKit;
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace com.dormetro.windows.VisualizerLTSE.AdjustKit
{
    public class VLExposureViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Must be the owning VLExposureController. refreshTooltip casts it and sets the tooltip on
        /// its LockButton, so it has to be assigned before the IsAutoExposure setter, any command
        /// or InitializeExposureViewModel runs.
        /// </summary>
        public object owner;

        public ICommand BackClick { get; set; }
        public ICommand ReduceClick { get; set; }
        public ICommand IncreaseClick { get; set; }
        public ICommand AutoExposureClick { get; set; }

        /// <summary>
        /// These three display strings raise no change notification on their own. Every writer
        /// follows the write with an explicit OnPropertyChanged call, or with
        /// OnPropertyChanged(null), so that the bindings update.
        /// </summary>
        public string TitleExposureValue { get; set; } = "+0ev";
        public string ExposureValue { get; set; } = "+0";
        public string ExposureToolTip { get; set; } = "Exposure 0";
        /// <summary>
        /// True is the unlocked state, since refreshTooltip shows the unlocked tooltip for it. The
        /// setter passes the value to nowUsingCamera only when that camera reports AutoExposure
        /// capability. Any exception from that call is discarded, including the one raised before a
        /// camera has been set, and the bound state still updates.
        /// </summary>
        private bool m_IsAutoExposure = true;
        public bool IsAutoExposure {
            get { return m_IsAutoExposure; }
            set
            {
                m_IsAutoExposure = value;
                OnPropertyChanged("IsAutoExposure");
                refreshTooltip();
                try
                {
                    if (nowUsingCamera.hasCapability(ICCamera.Capability.AutoExposure))
                    {
                        nowUsingCamera.setAutoExposure(value);
                    }
                }
                catch (Exception)
                {
                    
                }
            }
        }

        public bool IsSupportedAutoExposure { get; set; } = true;

        /// <summary>
        /// Exposure values are stored centred: the raw camera value minus the midpoint of the
        /// camera's range. For a raw range of 0..10 the midpoint is 5, so minimum is -5, maximum is
        /// 5, and a raw 3 is stored as -2. The -7..7 range and step 1 stay in effect only until a
        /// camera with Exposure capability is initialized.
        /// </summary>
        private short exposureValue;
        private short defaultValue;
        private short minimum = -7;
        private short maximum = 7;
        private short delta = 1;

        /// <summary>
        /// Assigned only when InitializeExposureViewModel gets a non-null camera, and used only by
        /// the IsAutoExposure setter. ActionCamera is assigned on every call, even when the camera
        /// is null.
        /// </summary>
        private ICCamera nowUsingCamera;

        public VLExposureViewModel()
        {
            // The observers stay registered for the life of the instance and are removed in the
            // finalizer. The handler ignores notifications for any camera other than ActionCamera.
            NSNotificationCenter.defaultCenter.addNotificationObserver("AutoExposureChanged", ReceiveDeviceValueChanged);
            NSNotificationCenter.defaultCenter.addNotificationObserver("ExposureChanged", ReceiveDeviceValueChanged);

            BackClick = new ICRelayCommand(BackAction);
            AutoExposureClick = new ICRelayCommand(AutoExposureSwitch);
            IncreaseClick = new ICRelayCommand(IncreaseExposure);
            ReduceClick = new ICRelayCommand(ReduceExposure);
        }

        private ICCamera ActionCamera { get; set; }

        /// <summary>
        /// sender is only checked for null. With a null camera nothing is read or written and
        /// ActionCamera becomes null, so the commands then change only the displayed values.
        /// </summary>
        public void InitializeExposureViewModel(object sender, ICCamera camera)
        {
            if (sender == null)
            {
                throw new ArgumentNullException("sender");
            }

            if (camera != null)
            {
                nowUsingCamera = camera;
                if (camera.hasCapability(ICCamera.Capability.Exposure))
                {
                    short min = 0, max = 0;
                    int avgE = 0;
                    camera.getExposure(out min, ICCamera.PropertyValueType.Minimum);
                    camera.getExposure(out max, ICCamera.PropertyValueType.Maximum);
                    // Integer division truncates toward zero, so an odd span rounds the midpoint
                    // toward zero. For example, min -10 and max -1 give -11/2 = -5, which makes
                    // minimum -5 and maximum 4.
                    avgE = (max + min) / 2;
                    minimum = (short)(min - avgE);
                    maximum = (short)(max - avgE);
                    // delta becomes the camera's step in raw units; centring leaves steps
                    // unchanged.
                    camera.getExposure(out delta, ICCamera.PropertyValueType.Delta);

                    short val = 0;
                    camera.getExposure(out val, ICCamera.PropertyValueType.Current);
                    exposureValue = (short)(val - avgE);
                    camera.getExposure(out val, ICCamera.PropertyValueType.Default);
                    defaultValue = (short)(val - avgE);

                    // The camera is put into auto exposure whenever it supports it, and the bound
                    // state follows, so each initialization starts from that mode.
                    IsSupportedAutoExposure = camera.hasCapability(ICCamera.Capability.AutoExposure);
                    if (IsSupportedAutoExposure)
                    {
                        camera.setAutoExposure(true);
                        m_IsAutoExposure = true;
                    }

                    // A value kept in the shared settings takes priority over the camera's
                    // default. It is stored centred, so the midpoint is added back before writing
                    // to the camera, and the write is skipped when the current value already
                    // matches. Without a kept value, the camera is reset to its default.
                    if (VLCameraSettingsController.SharedCameraSettings.IsKeepedCameraItem(camera,
                        VLCameraSettingsController.CameraSettingsItem.ExposureValue)
                        )
                    {
                        short c = (short)Convert.ToInt32(VLCameraSettingsController.SharedCameraSettings.CameraSettingsGroup[camera]
                            [VLCameraSettingsController.CameraSettingsItem.ExposureValue]);
                        
                        if (exposureValue != c)
                        {
                            camera.setExposure((short)(c + avgE));
                            exposureValue = c;
                        }
                    }
                    else
                    {
                        camera.setExposure((short)(defaultValue + avgE));
                        exposureValue = defaultValue;
                    }

                    TitleExposureValue = string.Format("{0}{1}ev", exposureValue >= 0 ? "+" : string.Empty, exposureValue.ToString());
                    ExposureValue = string.Format("{0}{1}", exposureValue >= 0 ? "+" : string.Empty, exposureValue.ToString());
                    ExposureToolTip = System.Windows.Application.Current.Resources.MergedDictionaries[0]["lang_Increase_exposure"].ToString().Replace("{0}", ExposureValue);
                    OnPropertyChanged("ExposureToolTip");
                    // A null property name makes WPF refresh every binding on this object. This
                    // covers TitleExposureValue, ExposureValue and IsSupportedAutoExposure, none
                    // of which notify on their own.
                    OnPropertyChanged(null);
                }
            }
            ActionCamera = camera;
            SetParentActionStatus();
            refreshTooltip();

        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// userInfo is treated as a Hashtable whose Camera entry names the source camera, and only
        /// notifications for ActionCamera are handled.
        /// </summary>
        private void ReceiveDeviceValueChanged(string notificationName, object sender, object userInfo)
        {
            if (ActionCamera != null && userInfo != null)
            {
                var values = userInfo as Hashtable;
                if ((values["Camera"] as ICCamera) == ActionCamera)
                {
                    switch (notificationName)
                    {
                        case "AutoExposureChanged":
                            if (values.ContainsKey("AutoExposureStatus"))
                            {
                                var v = Convert.ToBoolean(values["AutoExposureStatus"]);
                                // The setter already raises IsAutoExposure and passes the value
                                // back to the camera. The state is stored in the shared settings
                                // whether or not it changed.
                                if (IsAutoExposure != v)
                                {
                                    IsAutoExposure = v;
                                    OnPropertyChanged("IsAutoExposure");
                                }
                                VLCameraSettingsController.SharedCameraSettings.AddCameraSettingsInfo(ActionCamera,
                                VLCameraSettingsController.CameraSettingsItem.AutoExposure, v, true);
                            }
                            break;
                        case "ExposureChanged":
                            if (values.ContainsKey("ExposureValue"))
                            {
                                // The notification carries a raw camera value, which is centred
                                // using the camera's current range; for example, raw 7 in a 0..10
                                // range becomes +2. It is then written to the display strings and
                                // kept in the shared settings, so a later
                                // InitializeExposureViewModel restores it.
                                var v = short.Parse(values["ExposureValue"].ToString());
                                short min = 0, max = 0;
                                int avgE = 0;
                                ActionCamera.getExposure(out min, ICCamera.PropertyValueType.Minimum);
                                ActionCamera.getExposure(out max, ICCamera.PropertyValueType.Maximum);
                                avgE = (max + min) / 2;
                                short val = (short)(v - avgE);
                                if (ExposureValue != val.ToString())
                                {
                                    exposureValue = val;
                                    TitleExposureValue = string.Format("{0}{1}ev", val >= 0 ? "+" : string.Empty, val.ToString());
                                    OnPropertyChanged("TitleExposureValue");
                                    ExposureValue = string.Format("{0}{1}", val >= 0 ? "+" : string.Empty, val.ToString());
                                    OnPropertyChanged("ExposureValue");
                                    ExposureToolTip = System.Windows.Application.Current.Resources.MergedDictionaries[0]["lang_Increase_exposure"].ToString().Replace("{0}", ExposureValue);
                                    OnPropertyChanged("ExposureToolTip");
                                }
                                VLCameraSettingsController.SharedCameraSettings.AddCameraSettingsInfo(ActionCamera,
                                VLCameraSettingsController.CameraSettingsItem.ExposureValue, val, true);
                            }
                            break;
                        default:
                            break;
                    }
                    // Runs after either notification so that the parent's IsAction flag follows
                    // changes made at the device.
                    SetParentActionStatus();
                }
            }
        }

        /// <summary>
        /// A null parameter is ignored. Otherwise the parameter is handed to PostBackEvent if a
        /// handler is attached.
        /// </summary>
        private void BackAction(object parameter)
        {
            if (parameter != null)
            {
                if (PostBackEvent != null)
                {
                    PostBackEvent(parameter);
                }
            }
        }

        /// <summary>
        /// Flips the state through the IsAutoExposure setter, then writes it directly to
        /// ActionCamera without the capability check the setter makes.
        /// </summary>
        private void AutoExposureSwitch(object parameter)
        {
            IsAutoExposure = !IsAutoExposure;
            OnPropertyChanged("IsAutoExposure");
            if (ActionCamera != null)
            {
                ActionCamera.setAutoExposure(IsAutoExposure);
            }
            SetParentActionStatus();
            refreshTooltip();
        }

        /// <summary>
        /// Write-only. It formats the centred value as the display strings, so 2 gives +2ev and +2
        /// while -3 gives -3ev and -3. It then turns the value back into a raw one by adding the
        /// range midpoint and writes it to the camera only when the camera's current value differs.
        /// </summary>
        private short SetExposureValue {
            set {
                TitleExposureValue = string.Format("{0}{1}ev", value >= 0 ? "+" : string.Empty, value.ToString());
                OnPropertyChanged("TitleExposureValue");
                ExposureValue = string.Format("{0}{1}", value >= 0 ? "+" : string.Empty, value.ToString());
                OnPropertyChanged("ExposureValue");
                ExposureToolTip = System.Windows.Application.Current.Resources.MergedDictionaries[0]["lang_Increase_exposure"].ToString().Replace("{0}", ExposureValue);
                OnPropertyChanged("ExposureToolTip");
                if (ActionCamera != null)
                {

                    short min = 0, max = 0;
                    int avgE = 0;
                    ActionCamera.getExposure(out min, ICCamera.PropertyValueType.Minimum);
                    ActionCamera.getExposure(out max, ICCamera.PropertyValueType.Maximum);
                    avgE = (max + min) / 2;
                    short val = 0;
                    ActionCamera.getExposure(out val, ICCamera.PropertyValueType.Current);
                    if ((val - avgE) != value)
                    {
                        ActionCamera.setExposure((short)(value + avgE));
                    }
                }
                SetParentActionStatus();
                refreshTooltip();
            }
        }

        /// <summary>
        /// Stepping exposure also sets auto exposure on, which is the unlocked state. The step is
        /// applied only if the result stays within maximum and is not clamped: with maximum 5, step
        /// 2 and value 4, the value stays at 4. SetExposureValue is assigned either way, which
        /// re-syncs the display and the camera.
        /// </summary>
        private void IncreaseExposure(object parameter)
        {
            IsAutoExposure = true;
            if (ActionCamera != null)
            {
                ActionCamera.setAutoExposure(true);
            }
            OnPropertyChanged("IsAutoExposure");
            if (exposureValue + delta <= maximum)
            {
                exposureValue += delta;
            }
            SetExposureValue = exposureValue;
            SetParentActionStatus();
            refreshTooltip();
        }

        /// <summary>
        /// Works like IncreaseExposure but checks against minimum: with minimum -5, step 2 and
        /// value -4, the value stays at -4.
        /// </summary>
        private void ReduceExposure(object parameter)
        {
            IsAutoExposure = true;
            if (ActionCamera != null)
            {
                ActionCamera.setAutoExposure(true);
            }
            OnPropertyChanged("IsAutoExposure");
            if (exposureValue - delta >= minimum)
            {
                exposureValue -= delta;
            }
            SetExposureValue = exposureValue;
            SetParentActionStatus();
            refreshTooltip();
        }

        /// <summary>
        /// Reports IsAction to the parent as true whenever auto exposure is off or the centred
        /// value differs from the camera's default; for example, default 0 and value +1 give true.
        /// Nothing is sent when no handler is attached.
        /// </summary>
        private void SetParentActionStatus()
        {
            PostPropertyChanged?.Invoke(this, "IsAction", (!IsAutoExposure || exposureValue != defaultValue));
        }

        public delegate void PostBackEventDelegate(object sender);
        public PostBackEventDelegate PostBackEvent;

        public delegate void PostParentPropertyChangedDelegate(object sender, string propertyName, object data);
        public PostParentPropertyChangedDelegate PostPropertyChanged;

        /// <summary>
        /// The lock button shows the unlocked text while IsAutoExposure is true and the locked text
        /// otherwise. The exposure tooltip's {0} placeholder is filled with the current
        /// ExposureValue text, such as +2. Both strings come from the application's first merged
        /// resource dictionary.
        /// </summary>
        public void refreshTooltip()
        {
            if (IsAutoExposure)
                (owner as VLExposureController).LockButton.ToolTip =
                            System.Windows.Application.Current.Resources.MergedDictionaries[0]["lang_EXP_unlocked_tooltip"].ToString();
            else
                (owner as VLExposureController).LockButton.ToolTip =
                            System.Windows.Application.Current.Resources.MergedDictionaries[0]["lang_EXP_locked_tooltip"].ToString();

            ExposureToolTip = System.Windows.Application.Current.Resources.MergedDictionaries[0]["lang_Increase_exposure"].ToString().Replace("{0}", ExposureValue);
            OnPropertyChanged("ExposureToolTip");
            OnPropertyChanged("IsAutoExposure");
        }

        /// <summary>
        /// Removes the two observers that the constructor registered.
        /// </summary>
        ~VLExposureViewModel()
        {
            NSNotificationCenter.defaultCenter.removeNotificationObserver("AutoExposureChanged", ReceiveDeviceValueChanged);
            NSNotificationCenter.defaultCenter.removeNotificationObserver("ExposureChanged", ReceiveDeviceValueChanged);
        }
    }
}
