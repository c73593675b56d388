/*
 * Opens the HID device matching VendorId and ProductId and relays its input reports as events.
 * CheckDevicePresent opens at most one device per port and then raises OnSpecifiedDeviceArrived.
 * The device reports each input through RaiseDataReceived, which raises OnDataReceived.
 */
using System;
using System.Linq;
using HidSharp;

namespace com.dormetro.windows.USBLibrary
{
    public delegate void DataReceivedEventHandler(object sender, DataReceivedEventArgs args);

    public class DataReceivedEventArgs : EventArgs
    {
        public readonly byte[] data;

        public DataReceivedEventArgs(byte[] data)
        {
            this.data = data;
        }
    }

    /// <summary>
    /// The HID link to a DORMETRO camera: the HID device of the camera's vendor and product id.
    /// </summary>
    public class USBHidPort
    {
        public string VideoDevPath { get; set; }
        public int VendorId { get; set; }
        public int ProductId { get; set; }

        public event EventHandler OnSpecifiedDeviceArrived;
        public event DataReceivedEventHandler OnDataReceived;

        public USBSpecifiedDevice SpecifiedDevice { get; private set; }

        /// <summary>
        /// Opens the HID device of VendorId/ProductId when it is present and raises OnSpecifiedDeviceArrived.
        /// </summary>
        public void CheckDevicePresent()
        {
            try
            {
                // Once a device is open, later calls return at once and do not raise the arrival
                // event again.
                if (SpecifiedDevice != null)
                {
                    return;
                }
                // Only interfaces that accept output reports qualify; the first one in enumeration
                // order is taken.
                HidDevice device = DeviceList.Local.GetHidDevices(VendorId, ProductId).FirstOrDefault(d => d.GetMaxOutputReportLength() > 0);
                HidStream stream;
                // If the device is absent or will not open, nothing changes and a later call can
                // try again; exceptions are swallowed too.
                if (device != null && device.TryOpen(out stream))
                {
                    SpecifiedDevice = new USBSpecifiedDevice(device, stream, RaiseDataReceived);
                    OnSpecifiedDeviceArrived?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception) { }
        }

        private void RaiseDataReceived(USBSpecifiedDevice device, byte[] data)
        {
            // The sender is the USBSpecifiedDevice, not this port, and the event is raised on the
            // device's reader thread.
            OnDataReceived?.Invoke(device, new DataReceivedEventArgs(data));
        }
    }
}
