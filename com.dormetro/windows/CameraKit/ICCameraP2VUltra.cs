/*
 * Names a camera model whose capabilities and formats come unchanged from its base camera class.
 */
namespace com.dormetro.windows.CameraKit
{
    public class ICCameraP2VUltra : ICIPEVOCamera
    {
        public ICCameraP2VUltra(object device) : base(device)
        {
        }

        public override string Model => "DORMETRO P2V Ultra";
        public override string ShortModel => "P2V Ultra";
    }
}
