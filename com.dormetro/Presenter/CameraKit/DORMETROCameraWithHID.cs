/*
 * Adds HID control to the DORMETRO camera. Incoming reports from the camera's USB receiver are
 * classified and republished through the shared NotificationCenter. Exposure, exposure lock, focus
 * start and focus readback are sent as five-byte output reports through usbSendData. Exposure and
 * lock state are cached in fields, so the getters return the last value set through this object
 * rather than asking the device. setExposure relies on setAutoExposureLock to drop and restore the
 * lock around its write.
 */
using System;
using UsbLibrary;
using DirectShowLib;
using System.Collections;
using com.dormetro.Presenter.ToolKit;
using System.Diagnostics;
using System.Threading;

namespace com.dormetro.Presenter.CameraKit
{
    /// <summary>
    /// Represents an DORMETRO camera device with HID API support.
    /// </summary>
    public class DORMETROCameraWithHID : DORMETROCamera
    {
        private const string HID_FOCUS_BTN_PRESS = "HID_FOCUS_BTN_PRESS";
        private const string MANAGER_EXPOSURE = "MANAGER_EXPOSURE";

        /// <summary>
        /// Holds the last value passed to setExposure; getExposure returns it unchanged.
        /// </summary>
        protected short m_Exposure;
        /// <summary>
        /// setAutoExposureLock updates this before its command is sent. Each CAMERA_EXPOSURE_CHANGE
        /// notification includes it under Lock.
        /// </summary>
        public bool m_this_camera_auto_exposure_isLock = false;

        public DORMETROCameraWithHID(DsDevice device)
            : base(device)
        {
            usb.OnSpecifiedDeviceArrived += new EventHandler(usb_OnSpecifiedDeviceArrived);
            usb.OnDataRecieved += new DataRecievedEventHandler(usb_OnDataRecieved);


            // Advertises exposure control, which the overrides below supply over HID.
            m_Capability[Capability.Exposure] = true;
        }

        void usb_OnSpecifiedDeviceArrived(object sender, EventArgs e)
        {
        }

        void usb_OnDataRecieved(object sender, DataRecievedEventArgs args)
        {
            SpecifiedDevice device = sender as SpecifiedDevice;
            // The port can raise data from other devices. Only reports from this camera's
            // specified device are handled, and nothing happens when no device is attached.
            if ((this.usb.SpecifiedDevice != null) && (this.usb.SpecifiedDevice.Equals(device)))
            {
                DeviceMessage msg = DeviceDataList.GetMsgType(args.data);
                // Each posted table carries the camera under Camera, with FocusStatus or FocusMode
                // added per message. Message types not listed here post nothing.
                Hashtable args_poster = new Hashtable();
                args_poster.Add("Camera", this);

                switch (msg)
                {
                    case DeviceMessage.Snap_Shot_Btn:
                        NotificationCenter.defaultCenter.postNotification("HID_SNAP_SHOT_BTN", this, args_poster);
                        break;
                    case DeviceMessage.Focus_Btn_Press:
                        // Unlike the other cases, this passes the camera itself as the argument
                        // rather than the table.
                        NotificationCenter.defaultCenter.postNotification(HID_FOCUS_BTN_PRESS, this, this);
                        break;
                    case DeviceMessage.Focus_Begin:
                        args_poster.Add("FocusStatus", 0);
                        NotificationCenter.defaultCenter.postNotification("HID_FOCUS_BEGIN", this, args_poster);
                        break;
                    case DeviceMessage.Focus_Finish:
                        args_poster.Add("FocusStatus", 1);
                        NotificationCenter.defaultCenter.postNotification("HID_FOCUS_FINISH", this, args_poster);
                        break;
                    case DeviceMessage.S_AF:
                        args_poster.Add("FocusMode", 0);
                        NotificationCenter.defaultCenter.postNotification("HID_S_AF", this, args_poster);
                        break;
                    case DeviceMessage.C_AF:
                        args_poster.Add("FocusMode", 1);
                        NotificationCenter.defaultCenter.postNotification("HID_C_AF", this, args_poster);
                        break;
                    case DeviceMessage.Exposure:
                        // Byte 2 of the report is the exposure value. Formatting the byte and
                        // parsing it back yields a number from 0 to 255.
                        int exposureValue = int.Parse(args.data[2].ToString());

                        // A separate table is built so the exposure notification carries the
                        // camera, the value and the current lock flag.
                        Hashtable args_poster_temp_Exposure = new Hashtable();
                        args_poster_temp_Exposure.Add("Camera", this);
                        args_poster_temp_Exposure.Add("ExposureValue", exposureValue);
                        args_poster_temp_Exposure.Add("Lock", m_this_camera_auto_exposure_isLock);
                        NotificationCenter.defaultCenter.postNotification("CAMERA_EXPOSURE_CHANGE", this, args_poster_temp_Exposure);
                        break;
                }
            }
        }

        public override void startFocus()
        {
            Byte[] data = { 0x02, 0x4F, 0, 0, 0 };
            usbSendData(data);
        }

        public void usbSendData(Byte[] data)
        {
            try
            {
                // Does nothing when no device is attached. Send errors are swallowed, so callers
                // never see them, and are posted to LOGKIT only when logging is enabled.
                if (usb.SpecifiedDevice != null)
                {
                    usb.SpecifiedDevice.SendData(data);
                }
            }
            catch (Exception exc)
            {
                if (CameraManager.isSupportLog)
                {
                    Hashtable args_poster = new Hashtable();
                    args_poster.Add("0", "DORMETROCameraWithHID.cs");
                    // Frame 0 is this method and frame 1 is its caller, which gives the log its
                    // file, line, method and calling method.
                    args_poster.Add("1", new StackTrace(true).GetFrame(0).GetFileName());
                    args_poster.Add("2", new StackTrace(true).GetFrame(0).GetFileLineNumber());
                    args_poster.Add("3", new StackTrace(true).GetFrame(0).GetMethod().Name);
                    args_poster.Add("4", new StackTrace(true).GetFrame(1).GetMethod().Name);
                    args_poster.Add("5", exc.Message);
                    args_poster.Add("6", new StackTrace(exc));
                    NotificationCenter.defaultCenter.postNotification("LOGKIT", this, args_poster);
                }
            }
        }


        public override CommandReturnValue setExposure(short value)
        {
            // When the lock is on, it is released and the thread waits 200 ms before the write,
            // then the lock is set again, so the exposure command is always sent with the lock
            // off.
            bool lockWasOn = m_this_camera_auto_exposure_isLock;
            if (lockWasOn)
            {
                setAutoExposureLock(false);
                Thread.Sleep(200);
            }

            Byte[] data = { 0x02, 0x06, 0x00, 0x00, 0x00 };
            data[2] = 0x06; // USER MODE
            // Values 0 to 15 are sent as they are. Any other value sends 0x06 in byte 2, yet
            // m_Exposure still stores the requested value and the call reports success.
            if (value >= 0 && value <= 15)
            {
                data[2] = Convert.ToByte(value);
            }
            usbSendData(data);

            if (lockWasOn)
            {
                setAutoExposureLock(true);
            }

            m_Exposure = value;
            return CommandReturnValue.Succeeded;
        }

        public override CommandReturnValue getExposure(out short value, PropertyValueType type)
        {
            value = m_Exposure;
            return CommandReturnValue.Succeeded;
        }

        public override CommandReturnValue setAutoExposureLock(bool isLock)
        {
            // The flag is recorded before sending, so it reflects the request even if the send
            // fails and is swallowed.
            m_this_camera_auto_exposure_isLock = isLock;
            Byte[] data = { 0x02, 0x05, 0x00, 0x00, 0x00 };//auto exposure lock on 5 1 ,5 0 
            if (isLock)
            {
                data[2] = 0x01;
            }
            else
            {
                data[2] = 0x00;
            }
            usbSendData(data);
            return CommandReturnValue.Succeeded;
        }

        public override CommandReturnValue getAutoExposureLock(out bool value)
        {
            value = m_this_camera_auto_exposure_isLock;
            return CommandReturnValue.Succeeded;
        }

        public override CommandReturnValue getFocus(out short value, PropertyValueType type)
        {
            value = 0;
            // Sends a query, then reads an input report whose byte 1 becomes the focus value. type
            // is ignored, and value stays 0 when no device is attached.
            Byte[] data = { 0x02, 0x00, 0x03, 0x00, 0x00 };
            usbSendData(data);

            if (usb != null)
            {
                if (usb.SpecifiedDevice != null)
                {
                    Byte[] buf = { 0x01, 0x00, 0x00, 0x00, 0x00 };
                    usb.SpecifiedDevice.GetInputData(ref buf);
                    value = buf[1];
                }
            }
            return CommandReturnValue.Succeeded;
        }
    }
}
