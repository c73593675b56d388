/*
 * Exposes each attached screen as a camera source, so screens can be listed beside real cameras.
 */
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
                // Order follows Screen.AllScreens and numbering starts at 1, so the second screen
                // is named "Desktop #2".
                desktopAsCameras.Add(new DesktopAsCamera(screens[i], i + 1));
            }
            return desktopAsCameras;
        }
    }

    public class DesktopAsCamera : ICCamera
    {
        public DesktopAsCamera(Screen screen, int index)
        {
            // The screen's device name serves as the UUID, which keeps each screen source
            // distinct.
            UUID = screen.DeviceName;
            CameraInstanceName = string.Format("{0} #{1}", ShortModel, index);
        }

        public override string Model => "Desktop";
        public override string ShortModel => "Desktop";
    }
}
