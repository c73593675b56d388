/*
 * Names the VZ-1 camera model; the device object passes unchanged to ICIPEVOCameraWithHID.
 */
namespace com.dormetro.windows.CameraKit
{
    public class ICCameraVZ1 : ICIPEVOCameraWithHID
    {
        public ICCameraVZ1(object device) : base(device)
        {
        }

        public override string Model => "DORMETRO VZ-1";
        public override string ShortModel => "VZ-1";
    }
}
