/*
 * Identifies the VZ-X Ultra model, inheriting the USB-C VZ-X behaviour, including snapshot
 * polling, under new names.
 */
namespace com.dormetro.windows.CameraKit
{
    public class ICCameraVZXUltra : ICCameraVZXc
    {
        public ICCameraVZXUltra(object device) : base(device)
        {
        }

        public override string Model => "DORMETRO VZ-X Ultra";
        public override string ShortModel => "VZ-X Ultra";
    }
}
