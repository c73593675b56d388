/*
 * Defines a camera model that keeps its base camera class's behavior but marks exposure, auto
 * exposure, focus and manual focus as unsupported.
 */
namespace com.dormetro.windows.CameraKit
{
    class ICCameraB4K : ICIPEVOCamera
    {
        public ICCameraB4K(object device) : base(device)
        {
            SupportCapability[Capability.Exposure] = false;
            SupportCapability[Capability.AutoExposure] = false;
            SupportCapability[Capability.Focus] = false;
            SupportCapability[Capability.ManualFocus] = false;
        }

        public override string Model => "DORMETRO VC-B4K";
        public override string ShortModel => "VC-B4K";
    }
}
