/*
 * Adapts the base HID camera for the Ziggi-HD. The constructor turns auto exposure and manual
 * focus on, and supportedFormats drops small YUY2 formats. Each slow refresh runs after the base
 * refresh and sends two five-byte requests in turn. The reply to the first is posted as
 * "ExposureChanged" and the reply to the second as a single or continuous focus notification. Each
 * is posted only when its byte differs from the value kept in m_currentValue or m_focusMode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.dormetro.windows.ToolKit;

namespace com.dormetro.windows.CameraKit {
    /// <summary>
    /// ZiggiHD
    /// </summary>
    public class ICCameraZiggiHD : ICIPEVOCameraWithHID {
        /// <summary>
        /// Last exposure byte posted.
        /// </summary>
        short m_currentValue;
        /// <summary>
        /// Last focus-mode reply byte; it starts at 0, so a first reply of 0 posts no single-focus
        /// notification.
        /// </summary>
        short m_focusMode;

        /// <summary>
        /// ZiggiHD's Constructor, specifies the capabilities
        /// </summary>
        /// <param name="device"></param>
        public ICCameraZiggiHD(Object device)
            : base(device) {
            SupportCapability[Capability.AutoExposure] = true;
            SupportCapability[Capability.ManualFocus] = true;
        }

        public override string Model { get { return "DORMETRO Ziggi-HD"; } }

        public override string ShortModel { get { return "Ziggi-HD"; } }

        /// <summary>
        /// Custom Supported Format Modifier
        /// </summary>
        /// <returns>Filtered Format List</returns>
        public override List<Dictionary<FormatKey, object>> supportedFormats(bool isSupportFullFormats = false) {
            List<Dictionary<FormatKey, object>> baseSupportedFormats = base.supportedFormats(isSupportFullFormats);
            List<Dictionary<FormatKey, object>> supportedFormats = new List<Dictionary<FormatKey, object>>();
            // Drops only YUY2 formats 1600 or less wide: YUY2 at 1920 and any non-YUY2 format at
            // 640 are kept, while YUY2 at 1600 is dropped.
            for (int i = 0; i < baseSupportedFormats.Count; i++) {
                // Width > 1600 or not YUY2
                if (Convert.ToInt32(baseSupportedFormats[i][FormatKey.Width]) > 1600 || (MediaType)baseSupportedFormats[i][FormatKey.MediaType] != MediaType.YUY2) {
                    supportedFormats.Add(baseSupportedFormats[i]);
                }
            }
            return supportedFormats;
        }

        /// <summary>
        /// 刷新 camera 属性
        /// </summary>
        public override void UpdateSelfInfoSlow() {
            base.UpdateSelfInfoSlow();
            byte[] outData = new byte[5];
            byte[] inData;
            outData[0] = 0x02; //FunctionID
            outData[1] = 0x00; //CommandID
            outData[2] = 0x06; //CommandID
            outData[3] = 0x00; //CommandID
            outData[4] = 0x00; //CommandID
            SendUSBData(outData);
            if (USB != null && USB.SpecifiedDevice != null) {
                inData = new byte[5];
                inData[0] = 0x01;
                USB.SpecifiedDevice.GetInputData(ref inData);
                // A zero byte never posts or replaces the stored exposure, so a reply of 0 keeps
                // the last nonzero value.
                if (m_currentValue != inData[1] && inData[1] != 0x00) {
                    m_currentValue = inData[1];
                    Hashtable log = new Hashtable();
                    log.Add("Camera", this);
                    log.Add("ExposureValue", (int)inData[1]);
                    NSNotificationCenter.defaultCenter.postNotification("ExposureChanged", this, log);
                }
            }

            outData = new byte[5];
            outData[0] = 0x02; //FunctionID
            outData[1] = 0x00; //CommandID
            outData[2] = 0x03; //CommandID
            outData[3] = 0x00; //CommandID
            outData[4] = 0x00; //CommandID
            // This second exchange runs whether or not the first one found an open device.
            SendUSBData(outData);
            if (USB != null && USB.SpecifiedDevice != null) {
                inData = new byte[5];
                inData[0] = 0x01;
                USB.SpecifiedDevice.GetInputData(ref inData);
                if (m_focusMode != inData[1]) {
                    m_focusMode = inData[1];
                    Hashtable log = new Hashtable();
                    log.Add("Camera", this);
                    // 0 posts DeviceSingleFocus and 1 posts DeviceContinuousFocus; any other byte
                    // is still stored in m_focusMode but posts nothing.
                    switch (inData[1]) {
                        case 0x00:
                            NSNotificationCenter.defaultCenter.postNotification("DeviceSingleFocus", this, log);
                            break;
                        case 0x01:
                            NSNotificationCenter.defaultCenter.postNotification("DeviceContinuousFocus", this, log);
                            break;
                    }
                }
            }
        }
    }
}
