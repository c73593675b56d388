/*
 * Describes a DORMETRO HID camera model: it turns on manual focus and auto exposure, keeps the
 * device path, and reports fixed model names plus a product ID cut from that path. Its format list
 * is the base list filtered to widths of 640 or more, minus YUY2, with repeats removed.
 */
using DirectShowLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.dormetro.Presenter.CameraKit
{
    public class P2V_R : DORMETROCameraWithHID
    {
        private string m_DevicePath;
        public P2V_R(DsDevice device) : base(device)
        {
            m_Capability[Camera.Capability.ManualFocus] = true;
            m_Capability[Camera.Capability.AutoExposure] = true;

            m_DevicePath = device.DevicePath;
            usb.CheckDevicePresent();
        }

        #region Camera Defination

        override public string model
        {
            get
            {
                return "DORMETRO Point 2 View";
            }
        }

        override public string shortModel
        {
            get
            {
                return "P2V";
            }
        }

        override public String devicePath
        {
            get
            {
                return m_DevicePath;
            }
        }

        override public string PID
        {
            get
            {
                // Takes the four characters after the first "pid_", so a path containing
                // "pid_1a2b" gives "1a2b"; the match is case-sensitive.
                return devicePath.Substring(devicePath.IndexOf("pid_") + 4, 4);
            }
        }
        #endregion

        #region Public method
        public override List<VideoResolutionFormat> supportedFormats()
        {
            List<VideoResolutionFormat> defaultSupportedFormats = base.supportedFormats();
            List<VideoResolutionFormat> newSupportedFormats = new List<VideoResolutionFormat>();

            for (int i = 0; i < defaultSupportedFormats.Count; i++)
            {
                // Keeps formats at least 640 wide in any media type except YUY2.
                if (defaultSupportedFormats[i].width >= 640 && defaultSupportedFormats[i].mediaType != MediaSubType.YUY2)
                {
                    newSupportedFormats.Add(defaultSupportedFormats[i]);
                }
            }

            // Distinct uses the default equality of VideoResolutionFormat.
            newSupportedFormats = newSupportedFormats.Distinct().ToList();
            return newSupportedFormats;
        }
        #endregion
    }
}
