/*
 * Names the V4Kn camera model; the device object passes unchanged to ICIPEVOCamera.
 */
namespace com.dormetro.windows.CameraKit
{
    public class ICCameraV4Kn : ICIPEVOCamera
    {
        public ICCameraV4Kn(object device) : base(device)
        {
        }

        public override string Model => "DORMETRO V4Kn";
        public override string ShortModel => "V4Kn";
    }
}
