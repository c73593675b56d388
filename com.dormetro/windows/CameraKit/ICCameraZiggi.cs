/*
 * Adapts the base HID camera for the Ziggi. The constructor turns auto exposure on and manual
 * focus off, and supportedFormats narrows the base list. Each slow refresh runs after the base
 * refresh and sends a five-byte request. It posts "ExposureChanged" with the reply's second byte
 * when that byte differs from the value kept in m_currentValue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.dormetro.windows.ToolKit;

namespace com.dormetro.windows.CameraKit {
    /// <summary>
    /// Ziggi
    /// </summary>
    public class ICCameraZiggi : ICIPEVOCameraWithHID {
        /// <summary>
        /// Last reply byte posted; it starts at 0, so a first reply of 0 posts nothing.
        /// </summary>
        short m_currentValue;

        /// <summary>
        /// Ziggi's Constructor, specifies the capabilities
        /// </summary>
        /// <param name="device"></param>
        public ICCameraZiggi(Object device)
            : base(device) {
            // Set after the base constructor has run, so these values replace any it set.
            SupportCapability[Capability.AutoExposure] = true;
            SupportCapability[Capability.ManualFocus] = false;
        }

        public override string Model { get { return "DORMETRO Ziggi"; } }

        public override string ShortModel { get { return "Ziggi"; } }

        /// <summary>
        /// A Custom Supported Format Modifier
        /// </summary>
        /// <returns></returns>
        public override List<Dictionary<FormatKey, object>> supportedFormats(bool isSupportFullFormats = false) {
            List<Dictionary<FormatKey, object>> baseSupportedFormats = base.supportedFormats(isSupportFullFormats);
            List<Dictionary<FormatKey, object>> supportedFormats = new List<Dictionary<FormatKey, object>>();
            // Keeps only non-YUY2 formats at least 640 wide: a non-YUY2 format 640 wide is kept,
            // while one 320 wide, or YUY2 at 1280, is dropped. An empty base list gives an empty
            // result.
            for (int i = 0; i < baseSupportedFormats.Count; i++) {
                // Not YUY2 and Width >= 640
                if ((MediaType)baseSupportedFormats[i][FormatKey.MediaType] != MediaType.YUY2 && Convert.ToInt32(baseSupportedFormats[i][FormatKey.Width]) >= 640) {
                    supportedFormats.Add(baseSupportedFormats[i]);
                }
            }
            return supportedFormats;
        }

        /// <summary>
        /// update exposure receive message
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
                // Only a change posts: with m_currentValue at 5, a reply byte of 5 is silent,
                // while a reply of 7 posts ExposureValue 7 and becomes the stored value.
                if (m_currentValue != inData[1]) {
                    m_currentValue = inData[1];
                    Hashtable log = new Hashtable();
                    log.Add("Camera", this);
                    log.Add("ExposureValue", (int)inData[1]);
                    NSNotificationCenter.defaultCenter.postNotification("ExposureChanged", this, log);
                }
            }
        }
    }
}
