/*
 * Specialises the UVC camera for one family of devices: the constructor recovers the vendor and
 * product IDs from the device path and marks exposure and focus as supported. Format listing keeps
 * only modes of at least 640x480. For each kept mode at 60 FPS or more it adds a 30 FPS copy and
 * labels the original as high-FPS. The firmware version is read from the Windows registry entry of
 * the USB device named in the device path. Exposure ranges are fixed constants rather than queried
 * from the camera.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using com.dormetro.windows.ToolKit;
using com.dormetro.windows.USBLibrary;
using Microsoft.Win32;

namespace com.dormetro.windows.CameraKit
{
    public class ICIPEVOCamera : ICUVCCamera
    {

        public ICIPEVOCamera(Object device) : base(device)
        {
            // Sets USB's vendor and product IDs from the path before any subclass constructor uses
            // USB.
            SetDevicePidVid(Device.DevicePath);
            // Exposure, auto exposure, focus and manual focus are marked supported for every
            // camera of this class.
            SupportCapability[ICCamera.Capability.Exposure] = true;
            SupportCapability[ICCamera.Capability.AutoExposure] = true;
            SupportCapability[ICCamera.Capability.Focus] = true;
            SupportCapability[ICCamera.Capability.ManualFocus] = true;
        }


        // Insert 0 to 4 zeroes before the number to generate a string of 4 chars.
        public string getPidHex()
        {
            // For example, ProductId 26 becomes "1a" in base 16, then "001a" after padding, then
            // "001A".
            return Convert.ToString(USB.ProductId, 16).PadLeft(4, '0').ToUpper();
        }



        //Control if camera is P2V when vid is 1778
        private void SetDevicePidVid(string devicePath)
        {
            // Paths without "vid_1778" leave USB's IDs untouched.
            if ((devicePath.IndexOf("vid_1778") > 0))
            {
                if (USB != null)
                {
                    // 6008 is hex 1778, the vendor ID matched in the path.
                    USB.VendorId = 6008;
                    // "vid_1778&pid_" is 13 characters long, so the next four characters are the
                    // product ID; for example "...vid_1778&pid_0a1b&..." gives "0a1b", parsed
                    // below as 0x0A1B = 2587.
                    string PID = devicePath.Substring(devicePath.IndexOf("vid_1778&pid_") + 13, 4);
                    USB.ProductId = Convert.ToInt32(PID, 16); 

               }
            }           
        }

        public override List<Dictionary<ICCamera.FormatKey, object>> supportedFormats(bool isSupportFullFormats = false)
        {
            List<Dictionary<ICCamera.FormatKey, object>> tempFormats
                = base.supportedFormats(isSupportFullFormats);

            List<Dictionary<ICCamera.FormatKey, object>> newFormats
                = new List<Dictionary<ICCamera.FormatKey, object>>();

            for (int i = 0; i < tempFormats.Count; i++)
            {
                // Formats below 640 wide or 480 high are dropped entirely and never reach the
                // result.
                if (Convert.ToInt32(tempFormats[i][ICCamera.FormatKey.Width]) >= 640
                    && Convert.ToInt32(tempFormats[i][ICCamera.FormatKey.Height]) >= 480)
                {
                    // Handle high FPS
                    if (Convert.ToInt32(tempFormats[i][ICCamera.FormatKey.FPS]) >= 60)
                    {
                        // Copy to new object instead of reference copy.
                        Dictionary<ICCamera.FormatKey, object> dict =
                            new Dictionary<ICCamera.FormatKey, object>(tempFormats[i]);
                        // For example, a 1920x1080 entry at 60 FPS yields a copy with FPS 30,
                        // Resolution "1920x1080" and FormatInfo "1920x1080 <media type>, FPS 30".
                        dict[ICCamera.FormatKey.FPS] = 30;
                        dict[ICCamera.FormatKey.Resolution] = string.Format("{0}x{1}",
                            dict[ICCamera.FormatKey.Width], dict[ICCamera.FormatKey.Height]);
                        dict[ICCamera.FormatKey.FormatInfo] = string.Format("{0}x{1} {2}, FPS {3}",
                            dict[ICCamera.FormatKey.Width], dict[ICCamera.FormatKey.Height],
                            dict[ICCamera.FormatKey.MediaType], 30);

                        // The 30 FPS copy is added before the original, so it comes first in the
                        // result.
                        newFormats.Add(dict);

                        // The original keeps its real frame rate, but its Resolution label gets a
                        // "(Hi-FPS)" suffix to tell it apart from the copy with the same width and
                        // height.
                        tempFormats[i][ICCamera.FormatKey.Resolution] = string.Format("{0}x{1} (Hi-FPS)",
                            tempFormats[i][ICCamera.FormatKey.Width], tempFormats[i][ICCamera.FormatKey.Height]);
                    }

                    // Every kept format is added here, so each 60+ FPS mode appears twice and the
                    // rest appear once.
                    newFormats.Add(tempFormats[i]);
                }
            }

            return newFormats;
        }

        public override ICCamera.CommandReturnValue getFirmwareVersion(out string version)
        {
            version = string.Empty;
            if (Device != null)
            {
                // The device path is split on '#'; its second and third segments together name the
                // device's subkey under Enum\USB.
                string[] id = Device.DevicePath.Split('#');

                // Any exception, such as too few '#' segments or failed registry access, is
                // swallowed, and the method then reports Unsupported with an empty version.
                try
                {
                    using (RegistryKey _USBRegistryKey = Registry.LocalMachine.OpenSubKey(
                    "SYSTEM\\CurrentControlSet\\Enum\\USB\\" + id[1] + "\\" + id[2]))
                    if (_USBRegistryKey != null)
                    {
                        // HardwareID is a multi-string value, and only its first entry is used.
                        string[] list = _USBRegistryKey.GetValue("HardwareID") as string[];

                        if (list != null)
                        {
                            id = list[0].Split('&');

                            // With more than three '&' parts, the third part loses its first four
                            // characters; for example "USB\VID_1778&PID_0A1B&REV_0102&MI_00" gives
                            // "0102". Fewer parts fall through to Unsupported.
                            if (id != null && id.Length > 3)
                            {
                                version = id[2].Substring(4, id[2].Length - 4);
                                return ICCamera.CommandReturnValue.Successed;
                            }
                        }
                    }
                }
                catch { }
            }

            return ICCamera.CommandReturnValue.Unsupported;
        }

        public override ICCamera.CommandReturnValue getExposure(out short value, ICCamera.PropertyValueType type)
        {
            // Returns a fixed range of 1 to 15 with default 8 and step 1, without asking the
            // device; Current and any other type give 0 but still report success.
            switch (type) 
	    {
                	case ICCamera.PropertyValueType.Minimum: value = 1; break;
                	case ICCamera.PropertyValueType.Maximum: value = 15; break;
                	case ICCamera.PropertyValueType.Default: value = 8; break;
                	case ICCamera.PropertyValueType.Delta: value = 1; break;
                	default: value = 0; break;
            }

            return ICCamera.CommandReturnValue.Successed;
        }

    }
}
