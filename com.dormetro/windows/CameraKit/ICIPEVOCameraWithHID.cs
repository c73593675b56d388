/*
 * Adds a HID report channel to the camera. The constructor subscribes to the USB helper's arrival
 * and data events, and PrepareToDetach removes those handlers again. Incoming reports are matched
 * against fixed five-byte patterns, turned into a command type and rebroadcast as named
 * notifications that carry the camera. Focus reports toggle _isFocusAction, which suppresses
 * button-press notices and blocks startFocus while a focus runs. Settings are written as five-byte
 * reports through SendUSBData; readings send a request and then read one input report back.
 */
using System;
using System.Collections;
using System.Threading;
using System.Timers;
using com.dormetro.windows.ToolKit;
using com.dormetro.windows.USBLibrary;
using Microsoft.Win32;

namespace com.dormetro.windows.CameraKit
{
    public class ICIPEVOCameraWithHID : ICIPEVOCamera
    {
        /// <summary>
        /// True between a FocusBegin and a FocusEnd report from the device.
        /// </summary>
        private bool _isFocusAction;
        /// <summary>
        /// Written only by setAutoExposure, so it reflects the last mode this object requested, not
        /// one read from the camera.
        /// </summary>
        private bool _isAutoExposure;

        public ICIPEVOCameraWithHID(Object device) : base(device)
        {
            // Without a USB helper no HID reports are received, and every send or read below is
            // skipped.
            if (USB != null)
            {
                USB.OnSpecifiedDeviceArrived += USB_OnSpecifiedDeviceArrived;
                USB.OnDataReceived += USB_OnDataReceived;
                USB.CheckDevicePresent();
            }
        }

        public override string PID
        {
            get
            {
                if (Device != null)
                {
                    // Takes the four characters after the first "pid_" in the device path, so
                    // "...&pid_0a1b&..." gives "0a1b" in the path's own letter case, unlike the
                    // upper-case getPidHex.
                    return Device.DevicePath.Substring(Device.DevicePath.IndexOf("pid_") + 4, 4);
                }
                return base.PID;
            }
        }

        public override void PrepareToDetach()
        {
            if (USB != null)
            {
                // Removing both handlers before the base detach stops reports from reaching a
                // camera that is being torn down.
                USB.OnSpecifiedDeviceArrived -= USB_OnSpecifiedDeviceArrived;
                USB.OnDataReceived -= USB_OnDataReceived;
            }

            base.PrepareToDetach();
        }

        void USB_OnSpecifiedDeviceArrived(object sender, EventArgs e)
        {

        }

        void USB_OnDataReceived(object sender, DataReceivedEventArgs args)
        {
            USBSpecifiedDevice specifiedDevice = sender as USBSpecifiedDevice;
            // Reports from any device other than this camera's own specified device are ignored.
            if (USB != null && USB.SpecifiedDevice != null && USB.SpecifiedDevice.Equals(specifiedDevice))
            {
                ICCamera.CommandType commandType = GetDeviceReportMessage(args.data);

                // Every notification carries the camera under "Camera"; exposure reports also add
                // "ExposureValue" to this same table.
                Hashtable info = new Hashtable() { { "Camera", this } };

                switch (commandType)
                {
                    case ICCamera.CommandType.Snapshot:
                        NSNotificationCenter.defaultCenter.postNotification("DeviceSnapshot", this, info);
                        break;
                    case ICCamera.CommandType.FocusButtonPress:
                        // Button presses are not announced while a device focus is in progress.
                        if (_isFocusAction == false)
                        {
                            NSNotificationCenter.defaultCenter.postNotification("DeviceFocusButtonPress", this, info);
                        }
                        break;
                    case ICCamera.CommandType.FocusBegin:
                        NSNotificationCenter.defaultCenter.postNotification("DeviceFocusBegin", this, info);
                        // Blocks startFocus and button-press notices until FocusEnd clears the
                        // flag.
                        _isFocusAction = true;
                        break;
                    case ICCamera.CommandType.FocusEnd:
                        NSNotificationCenter.defaultCenter.postNotification("DeviceFocusEnd", this, info);
                        _isFocusAction = false;
                        break;
                    case ICCamera.CommandType.FocusFailed:
                        break;
                    case ICCamera.CommandType.FocusAgain:
                        break;
                    case ICCamera.CommandType.SetToSingleFocus:
                        NSNotificationCenter.defaultCenter.postNotification("DeviceSingleFocus", this, info);
                        break;
                    case ICCamera.CommandType.SetToContinuousFocus:
                        NSNotificationCenter.defaultCenter.postNotification("DeviceContinuousFocus", this, info);
                        break;
                    case ICCamera.CommandType.ReportExposureValue:
                        // If this object believes auto exposure is off, it switches it on first.
                        // That sends a report and posts AutoExposureChanged before
                        // ExposureChanged.
                        if (_isAutoExposure == false)
                        {
                            setAutoExposure(true);
                        }
                        // The third byte of the report is the value; for example, a report of 01
                        // 06 09 00 00 gives 9.
                        int exposureValue = args.data[2];
                        info.Add("ExposureValue", exposureValue);
                        NSNotificationCenter.defaultCenter.postNotification("ExposureChanged", this, info);
                        break;
                    default:
                        break;
                }

            }
        }

        /// <summary>
        /// Exact five-byte reports the device sends, compared byte for byte by
        /// GetDeviceReportMessage.
        /// </summary>
        private static readonly byte[] _snapshot = new byte[5] { 0x01, 0x01, 0x00, 0x00, 0x00 };
        private static readonly byte[] _focusButtonPress = new byte[5] { 0x01, 0x02, 0x03, 0x00, 0x00 };
        private static readonly byte[] _focusBegin = new byte[5] { 0x01, 0x02, 0x01, 0x00, 0x00 };
        private static readonly byte[] _focusFinish = new byte[5] { 0x01, 0x02, 0x02, 0x00, 0x00 };
        private static readonly byte[] _singleFocus = new byte[5] { 0x01, 0x03, 0x00, 0x00, 0x00 };
        private static readonly byte[] _continuousFocus = new byte[5] { 0x01, 0x03, 0x01, 0x00, 0x00 };
        private static readonly byte[] _exposure = new byte[5] { 0x01, 0x06, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Checks the patterns in order and returns the first match. Any length other than five
        /// fails every exact match, exposure reports are recognised by their first two bytes alone,
        /// and anything else becomes None.
        /// </summary>
        private static ICCamera.CommandType GetDeviceReportMessage(byte[] receivedData)
        {
            if (ByteArrayCompare(receivedData, _snapshot))
            {
                return ICCamera.CommandType.Snapshot;
            }
            else if (ByteArrayCompare(receivedData, _focusButtonPress))
            {
                return ICCamera.CommandType.FocusButtonPress;
            }
            else if (ByteArrayCompare(receivedData, _focusBegin))
            {
                return ICCamera.CommandType.FocusBegin;
            }
            else if (ByteArrayCompare(receivedData, _focusFinish))
            {
                return ICCamera.CommandType.FocusEnd;
            }
            else if (ByteArrayCompare(receivedData, _singleFocus))
            {
                return ICCamera.CommandType.SetToSingleFocus;
            }
            else if (ByteArrayCompare(receivedData, _continuousFocus))
            {
                return ICCamera.CommandType.SetToContinuousFocus;
            }
            else if (receivedData[0] == 0x01 && receivedData[1] == 0x06)
            {
                // Exposure value on camera changed.
                return ICCamera.CommandType.ReportExposureValue;
            }
            return ICCamera.CommandType.None;
        }

        /// <summary>
        /// Equal only when the lengths match and every byte matches; the first differing byte
        /// returns false at once.
        /// </summary>
        private static bool ByteArrayCompare(byte[] receiveData, byte[] compareData)
        {
            if (receiveData.Length != compareData.Length)
            {
                return false;
            }
            for (int i = 0; i < compareData.Length; i++)
            {
                if (receiveData[i] != compareData[i])
                {
                    return false;
                }
            }
            return true;
        }

        public override ICCamera.CommandReturnValue startFocus()
        {
            // While the device reports a focus in progress, the request is refused with Failed
            // instead of being sent.
            if (_isFocusAction == false)
            {
                byte[] data = new byte[5] { 0x02, 0x4F, 0x00, 0x00, 0x00, };
                SendUSBData(data);
                // Success only means the report was handed to SendUSBData, which ignores send
                // errors and a missing device.
                return ICCamera.CommandReturnValue.Successed;
            }
            return ICCamera.CommandReturnValue.Failed;
        }

        public override ICCamera.CommandReturnValue setExposure(short value)
        {
            // Auto exposure is switched on before every manual value, which also posts
            // AutoExposureChanged; the sleep then blocks the calling thread for 200 ms before the
            // value report goes out.
            setAutoExposure(true);

            Thread.Sleep(200);

            byte[] data = new byte[5] { 0x02, 0x06, 0x06, 0x00, 0x00 };
            // Values outside 1 to 15 leave the third byte at 6, so 0 or 20 is sent as 6 and still
            // reports success.
            if (value >= 1 && value <= 15)
            {
                data[2] = (byte)value;
            }
            SendUSBData(data);
            return ICCamera.CommandReturnValue.Successed;
        }

        public override ICCamera.CommandReturnValue getExposure(out short value, ICCamera.PropertyValueType type)
        {
            switch (type)
            {
                case ICCamera.PropertyValueType.Minimum:
                case ICCamera.PropertyValueType.Maximum:
                case ICCamera.PropertyValueType.Default:
                case ICCamera.PropertyValueType.Delta:
                    // Range queries use the base class's fixed table: 1 to 15, default 8, step 1.
                    return base.getExposure(out value, type);
                case ICCamera.PropertyValueType.Current:
                    // Current is read from the device: a request report is written, then one input
                    // report is read into a buffer whose first byte is preset to 1.
                    byte[] data = new byte[5] { 0x02, 0x00, 0x06, 0x00, 0x00 };
                    SendUSBData(data);
                    if (USB != null && USB.SpecifiedDevice != null)
                    {
                        byte[] receiveData = new byte[5] { 0x01, 0x00, 0x00, 0x00, 0x00 };
                        USB.SpecifiedDevice.GetInputData(ref receiveData);
                        // A reply byte of 0 counts as failure; with no device the value is 0 but
                        // Successed is returned.
                        if (receiveData[1] > 0)
                        {
                            value = receiveData[1];
                        }
                        else
                        {
                            value = 0;
                            return ICCamera.CommandReturnValue.Failed;
                        }
                    }
                    else
                    {
                        value = 0;
                    }
                    break;
                default:
                    value = 0;
                    break;
            }
            return ICCamera.CommandReturnValue.Successed;
        }

        public override ICCamera.CommandReturnValue setAutoExposure(bool value)
        {
            // Cached before sending, so getAutoExposure returns the requested mode even if the
            // write was silently dropped.
            _isAutoExposure = value;
            byte[] data = new byte[5] { 0x02, 0x05, 0x00, 0x00, 0x00 };
            // True is sent as 0 in the third byte and false as 1.
            if (value)
            {
                data[2] = 0x00;
            }
            else
            {
                data[2] = 0x01;
            }
            SendUSBData(data);

            // Listeners receive the requested mode under "AutoExposureStatus", whether or not the
            // device received the report.
            Hashtable info = new Hashtable() { { "Camera", this }, { "AutoExposureStatus", value } };
            NSNotificationCenter.defaultCenter.postNotification("AutoExposureChanged", this, info);

            return ICCamera.CommandReturnValue.Successed;
        }

        public override ICCamera.CommandReturnValue getAutoExposure(out bool value)
        {
            value = _isAutoExposure;
            return ICCamera.CommandReturnValue.Successed;
        }

        public override ICCamera.CommandReturnValue getAutoFocusMode(out ICCamera.AutoFocusMode value)
        {
            value = ICCamera.AutoFocusMode.Unknown;
            byte[] data = new byte[5] { 0x02, 0x00, 0x03, 0x00, 0x00 };
            SendUSBData(data);
            if (USB != null && USB.SpecifiedDevice != null)
            {
                byte[] receiveData = new byte[5] { 0x01, 0x00, 0x00, 0x00, 0x00 };
                USB.SpecifiedDevice.GetInputData(ref receiveData);
                // The second reply byte is cast directly to AutoFocusMode; with no device the
                // result stays Unknown, and Successed is returned either way.
                value = (ICCamera.AutoFocusMode)receiveData[1];
            }
            return ICCamera.CommandReturnValue.Successed;
        }

        public override ICCamera.CommandReturnValue setFrequency(ICCamera.PowerlineFrequency value)
        {
            byte[] data = new byte[5] { 0x02, 0x04, 0x00, 0x00, 0x00 };
            int powerlineFrequency = 0;
            // 50 Hz is sent as 1 and 60 Hz as 0 in the third byte, while the notification's
            // PowerlineFrequencyMode uses the opposite numbering (0 for 50 Hz, 1 for 60 Hz); any
            // other value sends 0 and reports 0.
            switch (value)
            {
                case ICCamera.PowerlineFrequency._50Hz:
                    data[2] = 0x01;
                    powerlineFrequency = 0;
                    break;
                case ICCamera.PowerlineFrequency._60Hz:
                    data[2] = 0x00;
                    powerlineFrequency = 1;
                    break;
                default:
                    break;
            }
            SendUSBData(data);

            Hashtable info = new Hashtable() { { "Camera", this }, { "PowerlineFrequencyMode", powerlineFrequency } };
            NSNotificationCenter.defaultCenter.postNotification("PowerlineFrequencyChanged", this, info);
            return ICCamera.CommandReturnValue.Successed;
        }

        public override ICCamera.CommandReturnValue getFrequency(out ICCamera.PowerlineFrequency value, ICCamera.PropertyValueType type)
        {
            // Default is a constant 60 Hz and needs no device; every other type, including Minimum
            // and Maximum, reads the current setting.
            if (type == ICCamera.PropertyValueType.Default)
            {
                value = ICCamera.PowerlineFrequency._60Hz;
            }
            else
            {
                value = ICCamera.PowerlineFrequency.None;
                byte[] data = new byte[5] { 0x02, 0x00, 0x04, 0x00, 0x00 };
                SendUSBData(data);
                if (USB != null && USB.SpecifiedDevice != null)
                {
                    byte[] receiveData = new byte[5] { 0x01, 0x00, 0x00, 0x00, 0x00 };
                    USB.SpecifiedDevice.GetInputData(ref receiveData);
                    // Reply byte 0 maps to 60 Hz and 1 to 50 Hz, matching setFrequency's encoding;
                    // any other byte or a missing device leaves None, still with Successed.
                    if (receiveData[1] == 0 || receiveData[1] == 1)
                    {
                        if (receiveData[1] == 0)
                        {
                            value = ICCamera.PowerlineFrequency._60Hz;
                        }
                        else if (receiveData[1] == 1)
                        {
                            value = ICCamera.PowerlineFrequency._50Hz;
                        }
                    }
                }
            }
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Write packet data to DORMETRO peripherals.
        /// </summary>
        protected void SendUSBData(byte[] data)
        {
            // Write errors are swallowed and a missing device sends nothing, so callers cannot
            // tell whether a report reached the camera.
            try
            {
                if (USB != null && USB.SpecifiedDevice != null)
                {
                    USB.SpecifiedDevice.SendData(data);
                }
            }
            catch (Exception) { }
        }
    }
}
