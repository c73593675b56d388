/*
 * Identifies the USB-C VZ-X model; snapshot polling and audio detection come unchanged from the
 * VZ-X class.
 */
namespace com.dormetro.windows.CameraKit
{
    public class ICCameraVZXc : ICCameraVZX
    {
        public ICCameraVZXc(object device) : base(device)
        {
        }

        public override string Model => "DORMETRO VZ-X (USB-C)";
        public override string ShortModel => "VZ-X (USB-C)";
    }
}
