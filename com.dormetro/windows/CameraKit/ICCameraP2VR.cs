/*
 * A camera model that changes nothing in its HID-capable base class except the full and short
 * model names it reports.
 */
using System;

namespace com.dormetro.windows.CameraKit
{
    public class ICCameraP2VR : ICIPEVOCameraWithHID 
    {
        public ICCameraP2VR(Object device) : base(device) { }

        public override string Model
        {
            get { return "DORMETRO Point 2 View"; }
        }

        public override string ShortModel
        {
            get { return "P2V"; }
        }
    }
}
