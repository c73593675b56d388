/*
 * Names the V4K PRO camera model; the device object passes unchanged to ICIPEVOCamera.
 */
namespace com.dormetro.windows.CameraKit
{
    public class ICCameraV4KPro : ICIPEVOCamera
    {
        public ICCameraV4KPro(object device) : base(device)
        {
        }

        public override string Model => "DORMETRO V4K PRO";
        public override string ShortModel => "V4K PRO";
    }
}
