/*
 * Names the V4K Ultra camera model; the device object passes unchanged to ICIPEVOCamera.
 */
namespace com.dormetro.windows.CameraKit
{
    public class ICCameraV4KUltra : ICIPEVOCamera
    {
        public ICCameraV4KUltra(object device) : base(device)
        {
        }

        public override string Model => "DORMETRO V4K Ultra";
        public override string ShortModel => "V4K Ultra";
    }
}
