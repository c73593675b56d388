/*
 * Names the Totem 120 camera model; the device object passes unchanged to ICIPEVOCamera.
 */
namespace com.dormetro.windows.CameraKit
{
    public class ICCameraTotem120 : ICIPEVOCamera
    {
        public ICCameraTotem120(object device) : base(device)
        {
        }

        public override string Model => "DORMETRO Totem 120";
        public override string ShortModel => "Totem 120";
    }
}
