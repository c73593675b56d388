/*
 * Links one camera's exposure setting to a bound exposure slider. InitializeExposureViewModel
 * stores the camera, reads its minimum, maximum, step and default exposure, and refreshes every
 * binding at once. Slider writes to ExposureValue go straight to the camera. The "ExposureChanged"
 * observer accepts reports only for the stored camera and raises a change for ExposureValue.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;

using com.dormetro.windows.CameraKit;
using com.dormetro.windows.ToolKit;

namespace com.dormetro.windows.CamControl
{
    public class CCExpusureControllerViewModel : INotifyPropertyChanged
    {
        public CCExpusureControllerViewModel()
        {
            // Registered before any camera is set, so ReceiveDeviceValueChanged ignores
            // notifications until InitializeExposureViewModel has stored one.
            NSNotificationCenter.defaultCenter.addNotificationObserver("ExposureChanged", ReceiveDeviceValueChanged);
        }

        private ICCamera ActionCamera { get; set; }

        public void InitializeExposureViewModel(ICCamera camera)
        {
            ActionCamera = camera;

            // With a null camera, the capability and range values keep what they held before, and
            // the ExposureValue setter stops forwarding to a device.
            if (camera != null)
            {
                IsExposureEnabled = camera.hasCapability(ICCamera.Capability.Exposure);
                if (IsExposureEnabled)
                {
                    short _min;
                    camera.getExposure(out _min, ICCamera.PropertyValueType.Minimum);
                    short _max;
                    camera.getExposure(out _max, ICCamera.PropertyValueType.Maximum);
                    short _delta;
                    camera.getExposure(out _delta, ICCamera.PropertyValueType.Delta);
                    short _defalue;
                    camera.getExposure(out _defalue, ICCamera.PropertyValueType.Default);

                    ExposureMinimum = _min;
                    ExposureMaximum = _max;
                    ExposureDelta = _delta;

                    // Written to the field rather than the property, so the default is not sent
                    // back to the camera through setExposure.
                    exposureValue = _defalue;
                }
                // A null property name tells WPF that every property changed, which refreshes
                // the enabled state and the minimum, maximum and step bindings; those properties
                // raise no notification of their own.
                OnPropertyChanged(null);
            }            
        }
        private double exposureValue = 0;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Noti Receiver

        private void ReceiveDeviceValueChanged(string notificationName, object sender, object userInfo)
        {
            if (ActionCamera != null && userInfo != null)
            {
                Hashtable hashtable = userInfo as Hashtable;
                ICCamera camera = hashtable["Camera"] as ICCamera;
                // A reference comparison, so only notifications for this
                // exact camera instance get through.
                if (camera == ActionCamera)
                {
                    // Convert.ToInt32 accepts whatever boxed numeric type the sender used.
                    int updatedValue = Convert.ToInt32(hashtable["ExposureValue"]);
                    if (ExposureValue != updatedValue)
                    {
                        exposureValue = updatedValue;
                        OnPropertyChanged("ExposureValue");
                    }
                }
            }
        }
        #endregion

        public double ExposureValue
        {
            get { return exposureValue; }
            set
            {
                exposureValue = value;
                if (ActionCamera != null)
                {
                    // The cast drops the fraction, so a slider value of 12.7 is sent as 12.
                    ActionCamera.setExposure((short)value);
                }
            }
        }

        public double ExposureMinimum { get; set; }
        public double ExposureMaximum { get; set; }
        public double ExposureDelta { get; set; }

        /// <summary>
        /// i.e. Turn on/off the Exposure Function.
        /// </summary>
        public bool IsExposureEnabled { get; set; } = true;

        #region Dispose/Destructor

        ~CCExpusureControllerViewModel()
        {
            Release();
        }

        private void Release()
        {
            NSNotificationCenter.defaultCenter.removeNotificationObserver("ExposureChanged", ReceiveDeviceValueChanged);
        }

        #endregion
    }
}
