/*
 * Names the Totem 180 camera model; the device object passes unchanged to ICIPEVOCamera.
 */
namespace com.dormetro.windows.CameraKit
{
    public class ICCameraTotem180 : ICIPEVOCamera
    {
        public ICCameraTotem180(object device) : base(device)
        {
        }

        public override string Model => "DORMETRO Totem 180";
        public override string ShortModel => "Totem 180";
    }
}
