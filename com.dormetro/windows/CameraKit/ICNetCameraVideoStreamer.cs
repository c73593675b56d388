/*
 * Network camera that keeps the advertised port and mDNS text and, while constructing, probes that
 * port once to set connectIsSuccess.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace com.dormetro.windows.CameraKit
{
    public class ICNetCameraVideoStreamer : ICNetCamera
    {
        public ICNetCameraVideoStreamer(string name, IPAddress ipAddress, ICCamera.WirelessDeviceMode mode, APIFormatType apiFormat, double apiVersion, object mdnsTxt, ushort port)
            : base(name, ipAddress, mode, apiFormat, apiVersion)
        {
            DeviceIPEndPoint = new IPEndPoint(ipAddress, port);
            mdns_TxtAttr = mdnsTxt;
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    // True only if the TCP connect finishes within 1500 ms. A timeout, a refused
                    // connect or any exception leaves it false, and the client is closed either
                    // way.
                    connectIsSuccess = client.ConnectAsync(ipAddress, port).Wait(1500) && client.Connected;
                }
            }
            catch (Exception)
            {
            }
        }

        public bool connectIsSuccess { get; }

        public object mdns_TxtAttr { get; set; }
    }
}
