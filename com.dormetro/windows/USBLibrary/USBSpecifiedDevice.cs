/*
 * Pairs written requests with the input reports that answer them. A background thread reads
 * reports into _lastInputReport and counts them. SendData records the count before writing, and
 * GetInputData waits under _inputLock until the count moves past that mark, so a reply that
 * arrives before GetInputData is called is still caught.
 */
using System;
using System.IO;
using System.Threading;
using HidSharp;

namespace com.dormetro.windows.USBLibrary
{
    /// <summary>
    /// An opened camera HID device: writes output reports and reads input reports on a background thread.
    /// </summary>
    public class USBSpecifiedDevice
    {
        private const int InputReportTimeout = 500;

        private readonly HidDevice _device;
        private readonly HidStream _stream;
        private readonly Action<USBSpecifiedDevice, byte[]> _dataReceived;
        private readonly object _inputLock = new object();
        private byte[] _lastInputReport;
        private int _inputReportCount;
        private int _inputReportCountAtRequest;

        internal USBSpecifiedDevice(HidDevice device, HidStream stream, Action<USBSpecifiedDevice, byte[]> dataReceived)
        {
            _device = device;
            _stream = stream;
            _dataReceived = dataReceived;
            // The reader blocks until a report comes; only GetInputData has a timeout.
            _stream.ReadTimeout = Timeout.Infinite;
            new Thread(ReadInputReports) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Writes one output report; data[0] is the report id.
        /// </summary>
        public void SendData(byte[] data)
        {
            // Pads to the device's output report size: with a size of 65 and 5 data bytes, 60 zero
            // bytes follow. Longer data is written whole.
            byte[] report = new byte[Math.Max(_device.GetMaxOutputReportLength(), data.Length)];
            Array.Copy(data, report, data.Length);
            lock (_inputLock)
            {
                // Marked before the write so that a fast reply still counts as newer.
                _inputReportCountAtRequest = _inputReportCount;
            }
            _stream.Write(report);
        }

        /// <summary>
        /// Waits for the next input report (the answer to the request sent before) and copies it into data.
        /// </summary>
        public void GetInputData(ref byte[] data)
        {
            lock (_inputLock)
            {
                while (_inputReportCount == _inputReportCountAtRequest)
                {
                    // Gives up after 500 ms without a newer report, leaving data as the caller
                    // filled it.
                    if (!Monitor.Wait(_inputLock, InputReportTimeout))
                    {
                        return;
                    }
                }
                // Only the latest report is copied; a second call before another SendData returns
                // it at once.
                Array.Copy(_lastInputReport, data, Math.Min(data.Length, _lastInputReport.Length));
            }
        }

        private void ReadInputReports()
        {
            byte[] buffer = new byte[_device.GetMaxInputReportLength()];
            // The loop ends only through an exception; IOException and ObjectDisposedException, as
            // on removal or close, end the thread quietly.
            try
            {
                while (true)
                {
                    int length = _stream.Read(buffer, 0, buffer.Length);
                    byte[] report = new byte[length];
                    Array.Copy(buffer, report, length);
                    lock (_inputLock)
                    {
                        _lastInputReport = report;
                        _inputReportCount++;
                        // Wakes every waiting GetInputData; the callback below runs outside the
                        // lock, on this thread.
                        Monitor.PulseAll(_inputLock);
                    }
                    _dataReceived(this, report);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }
    }
}
