/*
 * Names the V4K PRO 120 camera model; the device object passes unchanged to ICIPEVOCamera.
 */
namespace com.dormetro.windows.CameraKit
{
    public class ICCameraV4KPro120 : ICIPEVOCamera
    {
        public ICCameraV4KPro120(object device) : base(device)
        {
        }

        public override string Model => "DORMETRO V4K PRO 120";
        public override string ShortModel => "V4K PRO 120";
    }
}
