/*
 * Names the V4K camera model; the device object passes unchanged to ICIPEVOCamera.
 */
namespace com.dormetro.windows.CameraKit
{
    public class ICCameraV4K : ICIPEVOCamera
    {
        public ICCameraV4K(object device) : base(device)
        {
        }

        public override string Model => "DORMETRO V4K";
        public override string ShortModel => "V4K";
    }
}
