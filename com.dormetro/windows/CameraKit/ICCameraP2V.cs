/*
 * Defines a camera model on the HID-capable base camera class that turns off auto exposure and
 * manual focus and narrows the base format list.
 */
using System;
using System.Collections.Generic;

namespace com.dormetro.windows.CameraKit
{
    public class ICCameraP2V : ICIPEVOCameraWithHID
    {
        public ICCameraP2V(Object device) : base(device)
        {
            // Capabilities not set here keep whatever the base constructor left.
            SupportCapability[Capability.AutoExposure] = false;
            SupportCapability[Capability.ManualFocus] = false;
        }

        #region Camera Defination

        override public string Model
        {
            get
            {
                return "DORMETRO Point 2 View";
            }
        }

        override public string ShortModel
        {
            get
            {
                return "P2V";
            }
        }
        #endregion

        #region Public method
        public override List<Dictionary<FormatKey, object>> supportedFormats(bool isSupportFullFormats = false)
        {
            List<Dictionary<FormatKey, object>> defaultSupportedFormats = base.supportedFormats(isSupportFullFormats);
            List<Dictionary<FormatKey, object>> newSupportedFormats = new List<Dictionary<FormatKey, object>>();

            for (int i = 0; i < defaultSupportedFormats.Count; i++)
            {
                // Keeps the base order and drops any format narrower than 640 pixels or of media
                // type YUY2: 320x240 is dropped, 1280x720 YUY2 is dropped, and 1280x720 of another
                // media type is kept.
                if (Convert.ToInt32(defaultSupportedFormats[i][FormatKey.Width]) >= 640 && (MediaType)defaultSupportedFormats[i][FormatKey.MediaType] != MediaType.YUY2)
                {
                    newSupportedFormats.Add(defaultSupportedFormats[i]);
                }
            }

            return newSupportedFormats;
        }
        #endregion
    }
}
