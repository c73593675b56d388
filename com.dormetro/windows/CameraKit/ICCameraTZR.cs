/*
 * Names the TZ-R camera model; the device object passes unchanged to ICIPEVOCamera.
 */
namespace com.dormetro.windows.CameraKit
{
    public class ICCameraTZR : ICIPEVOCamera
    {
        public ICCameraTZR(object device) : base(device)
        {
        }

        public override string Model => "DORMETRO TZ-R";
        public override string ShortModel => "TZ-R";
    }
}
