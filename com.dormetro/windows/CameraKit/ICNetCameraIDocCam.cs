/*
 * Network camera whose endpoint uses the port passed in rather than 8080; useCamNum restarts its
 * stream through the shared stream proxy.
 */
using System.Collections.Generic;
using System.Net;

namespace com.dormetro.windows.CameraKit
{
    public class ICNetCameraIDocCam : ICNetCamera
    {
        public ICNetCameraIDocCam(string name, IPAddress ipAddress, ICCamera.WirelessDeviceMode mode, APIFormatType apiFormat, double apiVersion, IList<string> mdnsTxt, ushort port)
            : base(name, ipAddress, mode, apiFormat, apiVersion)
        {
            DeviceIPEndPoint = new IPEndPoint(ipAddress, port);
        }

        public void useCamNum(int camNumber)
        {
            ICCameraStreamProxy.sharedProxy.restartStream(this);
        }
    }
}
