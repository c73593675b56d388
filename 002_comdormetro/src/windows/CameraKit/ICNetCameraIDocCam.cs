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

        /// <summary>
        /// The camera of the iDocCam device that streams.
        /// </summary>
        public int CamNumber { get; private set; }

        public void useCamNum(int camNumber)
        {
            CamNumber = camNumber;
            ICCameraStreamProxy.sharedProxy.restartStream(this);
        }
    }
}
