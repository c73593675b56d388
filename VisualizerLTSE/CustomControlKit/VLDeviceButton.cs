/*
 * A button for a camera device that lays its content out vertically and carries a DeviceType tag
 * as a dependency property, so the tag can be set or bound in XAML.
 */
using System.Windows;
using com.dormetro.windows.CustomElementKit;

namespace com.dormetro.windows.VisualizerLTSE.CustomControlKit
{
    public class VLDeviceButton : ICButton
    {
        public enum DeviceType
        {
            None,
            P2V,
            Ziggi,
            VZ1,
            VZR,
            TZR,
            UVC
        }

        public VLDeviceButton()
        {
            // Every instance starts with its content arranged vertically.
            ContentStyle = ICContentMode.ICContentStyle.ICContentStyle_Vertical;
        }

        public DeviceType Device
        {
            get { return (DeviceType)GetValue(DeviceProperty); }
            set { SetValue(DeviceProperty, value); }
        }

        public static readonly DependencyProperty DeviceProperty =
                DependencyProperty.Register("Device", typeof(DeviceType),
                typeof(VLDeviceButton), new UIPropertyMetadata(null));
    }
}
