using System;
using System.Collections.Generic;
using com.dormetro.windows.CameraKit;
using DirectShowLib;

namespace com.dormetro.Tests
{
    // Tests that plug USB video devices into the DirectShowLib stand-in; what a test plugs is unplugged when it ends.
    public abstract class DeviceTests : IDisposable
    {
        private readonly List<DsDevice> _devices = new List<DsDevice>();

        public virtual void Dispose()
        {
            lock (DsDevice.VideoInputDevices)
            {
                _devices.ForEach(device => DsDevice.VideoInputDevices.Remove(device));
            }
        }

        // vidPid as in a device path ("vid_1778&pid_0204"); each device of a test gets its own instance path.
        protected DsDevice Plug(string name, string vidPid, params DsDevice.StreamFormat[] formats)
        {
            DsDevice device = new DsDevice(name, @"\\?\usb#" + vidPid + "&mi_00#7&4d3c2b&0&" + _devices.Count.ToString("x4") + @"#{65e8773d-8f56-11d0-a3b9-00a0c9223196}\global", formats);
            _devices.Add(device);
            lock (DsDevice.VideoInputDevices)
            {
                DsDevice.VideoInputDevices.Add(device);
            }
            return device;
        }

        // A USB camera on a plugged device, ready to work.
        protected ICUVCCamera PlugCamera(string name, string vidPid, params DsDevice.StreamFormat[] formats)
        {
            ICUVCCamera camera = new ICUVCCamera(Plug(name, vidPid, formats));
            camera.PrepareToWork();
            return camera;
        }
    }
}
