/*
 * Identifies a DORMETRO camera from its DirectShow device path. The constructor copies the vendor
 * and product IDs found in the path into the inherited USB HID port, so later HID traffic goes to
 * the matching receiver. getFirmwareVersion finds the device in the Windows USB enumeration
 * registry and reads a version string from its hardware ID.
 */
using System;
using System.Management;
using Microsoft.Win32;
using UsbLibrary;
using DirectShowLib;


namespace com.dormetro.Presenter.CameraKit
{
    /// <summary>
    /// Represents a single DORMETRO Camera device.
    /// </summary>
    public class DORMETROCamera : UVCCamera
    {
        public DORMETROCamera(DsDevice device)
            : base(device)
        {
            // Runs after the base constructor has created usb, which this method writes into.
            setUsbReceiverPidVid(device.DevicePath);
        }

        private void setUsbReceiverPidVid(String devicePath)
        {
            // Only lowercase substrings that begin after the first character of the path match. A
            // vendor other than 1778, or a product ID not listed, leaves the port's IDs as the
            // base left them. Each assigned number is the path's hex digits read as hexadecimal,
            // e.g. vid_1778 gives 0x1778 = 6008 and pid_0210 gives 0x210 = 528.
            if (devicePath.IndexOf("vid_1778") > 0)
            {
                usb.VendorId = 6008;
                if (devicePath.IndexOf("pid_0204") > 0)
                {
                    usb.ProductId = 516;
                }
                else if (devicePath.IndexOf("pid_0205") > 0)
                {
                    usb.ProductId = 517;
                }
                else if (devicePath.IndexOf("pid_0206") > 0)
                {
                    usb.ProductId = 518;
                }
                else if (devicePath.IndexOf("pid_0207") > 0)
                {
                    usb.ProductId = 519;
                }
                else if (devicePath.IndexOf("pid_0208") > 0)
                {
                    usb.ProductId = 520;
                }
                else if (devicePath.IndexOf("pid_0209") > 0)
                {
                    usb.ProductId = 521;
                }
                else if (devicePath.IndexOf("pid_0210") > 0)
                {
                    usb.ProductId = 528;
                }
                else if (devicePath.IndexOf("pid_0211") > 0)
                {
                    usb.ProductId = 529;
                }
                else if (devicePath.IndexOf("pid_0212") > 0)
                {
                    usb.ProductId = 530;
                }
                else if (devicePath.IndexOf("pid_0214") > 0)
                {
                    usb.ProductId = 532;
                }
                else if (devicePath.IndexOf("pid_0215") > 0)
                {
                    usb.ProductId = 533;
                }
                else if (devicePath.IndexOf("pid_0216") > 0)
                {
                    usb.ProductId = 534;
                }
                else if (devicePath.IndexOf("pid_0219") > 0)
                {
                    usb.ProductId = 537;
                }
            }
        }

        public override CommandReturnValue getFirmwareVersion(out String ver)
        {
            ver = "";
            if (mdevice != null)
            {
                string[] RecordArray = null;
                // The path is split on '#', and parts 1 and 2 become the subkey under Enum\USB, so
                // the path needs at least three parts.
                string[] DeviceSource = mdevice.DevicePath.Split('#');

                string KeyStr = @"SYSTEM\CurrentControlSet\Enum\USB\" + DeviceSource[1] + @"\" + DeviceSource[2];

                RegistryKey LocalMachine = Registry.LocalMachine;
                using (RegistryKey MyRegKey = LocalMachine.OpenSubKey(KeyStr))
                {
                    if (MyRegKey != null)
                    {
                        // HardwareID is read as a multi-string, and only its first entry is used
                        // below.
                        RecordArray = (string[])MyRegKey.GetValue("HardwareID");

                        if (RecordArray != null)
                        {
                            DeviceSource = RecordArray[0].Split('&');
                            if (DeviceSource != null)
                                if (DeviceSource.Length > 3)
                                {
                                    // Takes the third '&'-separated segment and drops its first
                                    // four characters, e.g. a segment ABCD0100 gives 0100. At
                                    // least four segments are required.
                                    ver = DeviceSource[2].Substring(4, DeviceSource[2].Length - 4);
                                    return CommandReturnValue.Succeeded;
                                }
                        }
                    }
                }
            }
            // Reached when the device, the key, the value or enough segments is missing; ver stays
            // empty.
            return CommandReturnValue.Unsupported;
        }

       
    }
}
