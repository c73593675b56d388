/*
 * Identifies the VC-Z4K model, which reports exposure and focus controls as unsupported after base
 * setup.
 */
namespace com.dormetro.windows.CameraKit
{
    class ICCameraZ4K :ICIPEVOCamera
    {
        public ICCameraZ4K(object device):base(device)
        {
            // These run after the base constructor, so they override its capability settings.
            SupportCapability[Capability.Exposure] = false;
            SupportCapability[Capability.AutoExposure] = false;
            SupportCapability[Capability.Focus] = false;
            SupportCapability[Capability.ManualFocus] = false;
        }

        public override string Model => "DORMETRO VC-Z4K";
        public override string ShortModel => "VC-Z4K";
    }
}
