/*
 * Defines a camera model that differs from its base camera class only in the names it reports.
 */
namespace com.dormetro.windows.CameraKit
{
    public class ICCameraDoCam : ICIPEVOCamera
    {
        public ICCameraDoCam(object device) : base(device)
        {
        }

        public override string Model => "DORMETRO DoCam";
        public override string ShortModel => "DoCam";
    }
}
