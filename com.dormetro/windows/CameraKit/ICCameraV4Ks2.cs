/*
 * Names the V4Ks2 camera model; the device object passes unchanged to ICIPEVOCamera.
 */
namespace com.dormetro.windows.CameraKit
{
    public class ICCameraV4Ks2 : ICIPEVOCamera
    {
        public ICCameraV4Ks2(object device) : base(device)
        {
        }

        public override string Model => "DORMETRO V4Ks2";
        public override string ShortModel => "V4Ks2";
    }
}
