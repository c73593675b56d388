using System.Collections.Generic;
using System.Windows.Forms;

namespace com.dormetro.windows.CameraKit
{
    public class DesktopCapture
    {
        /// <summary>
        /// One camera source for each screen.
        /// </summary>
        public static List<DesktopAsCamera> getDesktopAsCameraList()
        {
            List<DesktopAsCamera> desktopAsCameras = new List<DesktopAsCamera>();
            Screen[] screens = Screen.AllScreens;
            for (int i = 0; i < screens.Length; i++)
            {
                desktopAsCameras.Add(new DesktopAsCamera(screens[i], i + 1));
            }
            return desktopAsCameras;
        }
    }

    public class DesktopAsCamera : ICCamera
    {
        public DesktopAsCamera(Screen screen, int index)
        {
            Screen = screen;
            UUID = screen.DeviceName;
            CameraInstanceName = string.Format("{0} #{1}", ShortModel, index);
        }

        public Screen Screen { get; }

        public override string Model => "Desktop";
        public override string ShortModel => "Desktop";
        public override string DevicePath => Screen.DeviceName;

        public override List<Dictionary<FormatKey, object>> supportedFormats(bool isSupportFullFormats = false)
        {
            return new List<Dictionary<FormatKey, object>>
            {
                new Dictionary<FormatKey, object>
                {
                    { FormatKey.Width, Screen.Bounds.Width },
                    { FormatKey.Height, Screen.Bounds.Height },
                    { FormatKey.Resolution, string.Format("{0}x{1}", Screen.Bounds.Width, Screen.Bounds.Height) }
                }
            };
        }
    }
}
