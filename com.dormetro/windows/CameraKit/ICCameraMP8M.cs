/*
 * Names another camera model; all behavior comes unchanged from its base camera class.
 */
namespace com.dormetro.windows.CameraKit
{
    public class ICCameraMP8M : ICIPEVOCamera
    {
        public ICCameraMP8M(object device) : base(device)
        {
        }

        public override string Model => "DORMETRO MP8M";
        public override string ShortModel => "MP8M";
    }
}
