/*
 * Network camera with no additions: every argument goes unchanged to the ICNetCamera constructor.
 */
using System.Net;

namespace com.dormetro.windows.CameraKit
{
    public class ICNetCameraVZX : ICNetCamera
    {
        public ICNetCameraVZX(string name, IPAddress ipAddress, ICCamera.WirelessDeviceMode mode, APIFormatType apiFormat, double apiVersion)
            : base(name, ipAddress, mode, apiFormat, apiVersion) { }
    }
}
