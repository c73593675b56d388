using System;
using System.Runtime.InteropServices;

namespace com.dormetro.windows.CameraKit
{
    public class ICCameraVZR : ICIPEVOCamera
    {
        /// <summary>
        /// The camera's UVC extension unit. The vendor's unit id is not in these sources.
        /// </summary>
        protected static readonly Guid UVCExtensionGuid = Guid.Empty;

        public ICCameraVZR(object device) : base(device)
        {
        }

        public override string Model => "DORMETRO VZ-R USB Camera";
        public override string ShortModel => "VZ-R";

        /// <summary>
        /// UVC extension-unit request through the vendor's native helper: 0 on success; data holds the reply.
        /// </summary>
        [DllImport("UVCExtensionUnit.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int UVC_XU(int vid, int pid, byte[] devicePath, Guid xuGuid, int unitId, int controlSelector, int direction, byte[] data, int length, ref IntPtr deviceHandle);
    }
}
