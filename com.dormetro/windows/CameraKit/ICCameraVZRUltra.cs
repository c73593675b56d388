/*
 * Identifies the VZ-R Ultra model; all behaviour comes from the USB-C VZ-R class, only names
 * change.
 */
namespace com.dormetro.windows.CameraKit
{
    public class ICCameraVZRUltra : ICCameraVZRc
    {
        public ICCameraVZRUltra(object device) : base(device)
        {
        }

        public override string Model => "DORMETRO VZ-R Ultra";
        public override string ShortModel => "VZ-R Ultra";
    }
}
