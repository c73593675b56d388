/*
 * Identifies the USB-C VZ-R model, inheriting all VZ-R behaviour and overriding only the display
 * names.
 */
namespace com.dormetro.windows.CameraKit
{
    public class ICCameraVZRc : ICCameraVZR
    {
        public ICCameraVZRc(object device) : base(device)
        {
        }

        public override string Model => "DORMETRO VZ-R (USB-C)";
        public override string ShortModel => "VZ-R (USB-C)";
    }
}
