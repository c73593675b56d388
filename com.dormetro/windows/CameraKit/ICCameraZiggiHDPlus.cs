/*
 * Names the Ziggi-HD Plus model; all other behavior comes unchanged from ICIPEVOCameraWithHID.
 */
namespace com.dormetro.windows.CameraKit
{
    public class ICCameraZiggiHDPlus : ICIPEVOCameraWithHID
    {
        public ICCameraZiggiHDPlus(object device) : base(device)
        {
        }

        public override string Model => "DORMETRO Ziggi-HD Plus";
        public override string ShortModel => "Ziggi-HD Plus";
    }
}
