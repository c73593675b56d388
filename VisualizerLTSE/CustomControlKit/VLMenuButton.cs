/*
 * A button that tags itself with a MenuType and two flags, all held as dependency properties so
 * that XAML styles and bindings can read and set them.
 */
using System.Windows;
using com.dormetro.windows.CustomElementKit;

namespace com.dormetro.windows.VisualizerLTSE.CustomControlKit
{
    public class VLMenuButton : ICButton
    {
        public enum MenuType
        {
            Device,
            Mirror,
            Rotate,
            Zoom,
            Menu,
            Exposure,
            WhiteBalance,
            Resolution,
            Focus,
            Filter,
            Freeze,
            Light,
            Magnify,
            ReadingAids,
            Reset
        }

        /// <summary>
        /// Backed by MenuTypeProperty, which is registered under the name "Menu" to match this
        /// wrapper, as XAML binding requires.
        /// </summary>
        public MenuType Menu
        {
            get { return (MenuType)GetValue(MenuTypeProperty); }
            set { SetValue(MenuTypeProperty, value); }
        }

        public bool IsMenuAction
        {
            get { return (bool)GetValue(IsMenuActionProperty); }
            set { SetValue(IsMenuActionProperty, value); }
        }

        public bool IsDisplaySubPanel
        {
            get { return (bool)GetValue(IsDisplaySubPanelProperty); }
            set { SetValue(IsDisplaySubPanelProperty, value); }
        }

        /// <summary>
        /// A button with no Menu set reports MenuType.Device.
        /// </summary>
        public static readonly DependencyProperty MenuTypeProperty =
                DependencyProperty.Register("Menu", typeof(MenuType),
                typeof(VLMenuButton), new UIPropertyMetadata(MenuType.Device));

        /// <summary>
        /// IsMenuAction and IsDisplaySubPanel both default to false.
        /// </summary>
        public static readonly DependencyProperty IsMenuActionProperty =
                DependencyProperty.Register("IsMenuAction", typeof(bool),
                typeof(VLMenuButton), new UIPropertyMetadata(false));

        public static readonly DependencyProperty IsDisplaySubPanelProperty =
                DependencyProperty.Register("IsDisplaySubPanel", typeof(bool),
                typeof(VLMenuButton), new UIPropertyMetadata(false));
    }
}
