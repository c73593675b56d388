/*
 * Extends the VZ-R camera: firmware version decides audio support, and each fast update polls a
 * UVC extension unit, posting "DeviceSnapshot" with this camera when the snapshot bit is set.
 */
using System;
using System.Collections;
using System.Text;
using DirectShowLib;
using com.dormetro.windows.ToolKit;


namespace com.dormetro.windows.CameraKit
{
    public class ICCameraVZX : ICCameraVZR
    {
        readonly byte[] _devicePathByte;
        /// <summary>
        /// Passed by reference, so whatever the native call stores is kept for later polls.
        /// </summary>
        IntPtr _deviceHandle = IntPtr.Zero;
        Hashtable _postDeviceSnapshotData = new Hashtable();
        byte[] _pollingCommand = new byte[16];
        public ICCameraVZX(object device) :base(device) {
            _devicePathByte = Encoding.Default.GetBytes(Device.DevicePath);
            String version;
            getFirmwareVersion(out version);
            // Audio needs a firmware version of at least 2011 as an integer, e.g. 2011 enables it,
            // 2010 does not.
            SupportCapability[Capability.Audio] = System.Convert.ToInt32(version) >= 2011;

        }
        public override string Model => "DORMETRO VZ-X USB Camera";
        public override string ShortModel => "VZ-X";

        public override void UpdateSelfInfoFast()
        {
            base.UpdateSelfInfoFast();
            //Bit3 is snapshot
            _pollingCommand[0] = 0x65;
            _pollingCommand[1] = 0x60;
            try
            {
                // A zero return counts as success; then bit 3 of reply byte 2 flags a snapshot,
                // e.g. 0x08 gives 1, 0x04 gives 0.
                if ((ICCameraVZR.UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, 1, 8, 0, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0) && (((_pollingCommand[2] >> 3) & 1) == 1))
                {
                    // The payload is filled once and reused by later notifications.
                    if (_postDeviceSnapshotData.Count == 0)
                    {
                        _postDeviceSnapshotData.Add("Camera", this);
                    }
                    NSNotificationCenter.defaultCenter.postNotification("DeviceSnapshot", this, _postDeviceSnapshotData);

                }
            }
            catch (Exception) { }
        }
    }
}
