/*
 * Names the Totem 360 camera model; the device object passes unchanged to ICIPEVOCamera.
 */
namespace com.dormetro.windows.CameraKit
{
    public class ICCameraTotem360 : ICIPEVOCamera
    {
        public ICCameraTotem360(object device) : base(device)
        {
        }

        public override string Model => "DORMETRO Totem 360";
        public override string ShortModel => "Totem 360";
    }
}
