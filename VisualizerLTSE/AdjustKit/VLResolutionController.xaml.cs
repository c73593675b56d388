/*
 * Builds the resolution panel. On initialization it asks the camera proxy for the camera's formats
 * at or above the main controller's minimum width and height. It lets the view model pick and
 * apply one, then adds a radio button per format whose command is the view model's
 * ResolutionClick. It also listens for ResolutionChanged notices: when one names the panel's
 * camera, it checks the button whose text matches the new format's resolution. The listener is
 * added in the constructor and removed in the finalizer.
 */
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.CustomElementKit;
using com.dormetro.windows.ToolKit;
using com.dormetro.windows.VICameraProxyKit;
using com.dormetro.windows.VisualizerLTSE.CustomControlKit;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace com.dormetro.windows.VisualizerLTSE.AdjustKit
{
    /// <summary>
    /// VLResolutionController.xaml 的互動邏輯
    /// </summary>
    public partial class VLResolutionController : VLActionMenuUserControl
    {
        public VLResolutionController()
        {
            InitializeComponent();
            NSNotificationCenter.defaultCenter.addNotificationObserver("ResolutionChanged", ReceiveDeviceValueChanged);
        }

        private ICCamera ActionCamera { get; set; }

        /// <summary>
        /// Lists the camera's formats of at least the size the program needs, one radio button
        /// each, with the kept or current one checked.
        /// </summary>
        public void InitializeResolution(object sender, ICCamera camera)
        {
            ActionCamera = camera;
            // Buttons from an earlier call are cleared first, so initializing again for another
            // camera does not stack the lists.
            ResolutionsWrapPanel.Children.Clear();
            var formats = new List<Dictionary<ICCamera.FormatKey, object>>();
            // A null camera skips the query and leaves the list empty, so no buttons are made.
            if (camera != null)
            {
                VICameraProxy.SharedProxy.CustomFormats(camera, VLMainController.SharedController.MinimumFormatWidth, VLMainController.SharedController.MinimumFormatHeight, 0, 0, out formats);
            }
            var selected = ResolutionViewModel.InitializeResolutionViewModel(this, camera, formats);
            foreach (var format in formats)
            {
                // IsChecked compares references, so only the dictionary that the view model picked
                // from this same list is checked. CommandParameter hands that dictionary back to
                // the view model on a click.
                ResolutionsWrapPanel.Children.Add(new ICRadioButton()
                {
                    Style = this.FindResource("VLMenuRadioButtonStyle") as Style,
                    Content = format[ICCamera.FormatKey.Resolution].ToString(),
                    Command = ResolutionViewModel.ResolutionClick,
                    CommandParameter = format,
                    IsChecked = format == selected,
                });
            }
        }

        private void ReceiveDeviceValueChanged(string notificationName, object sender, object userInfo)
        {
            Hashtable data = userInfo as Hashtable;
            // A notice is handled only when its Camera entry is the panel's camera and its Format
            // entry is a format dictionary; others are ignored.
            if (ActionCamera != null && data != null && data["Camera"] as ICCamera == ActionCamera && data["Format"] is Dictionary<ICCamera.FormatKey, object>)
            {
                string resolution = (data["Format"] as Dictionary<ICCamera.FormatKey, object>)[ICCamera.FormatKey.Resolution].ToString();
                // The buttons are updated on the panel's dispatcher thread, whichever thread
                // posted the notice.
                ResolutionsWrapPanel.Dispatcher.InvokeAsync(() =>
                {
                    foreach (ICRadioButton btn in ResolutionsWrapPanel.Children)
                    {
                        // A button is checked only when its text equals the new resolution string
                        // exactly; all others are unchecked.
                        btn.IsChecked = btn.Content.ToString() == resolution;
                    }
                });
            }
        }

        ~VLResolutionController()
        {
            NSNotificationCenter.defaultCenter.removeNotificationObserver("ResolutionChanged", ReceiveDeviceValueChanged);
        }
    }
}
