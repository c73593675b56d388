/*
 * Names the V4Ks camera model; the device object passes unchanged to ICIPEVOCamera.
 */
namespace com.dormetro.windows.CameraKit
{
    public class ICCameraV4Ks : ICIPEVOCamera
    {
        public ICCameraV4Ks(object device) : base(device)
        {
        }

        public override string Model => "DORMETRO V4Ks";
        public override string ShortModel => "V4Ks";
    }
}
