/*
 * Keeps a reading strip over the image in step with the view model, the control's size and the
 * mouse. Three things run refreshMask: a view model property change, a resize or a mouse move.
 * refreshMask recomputes the strip height and the top mask height, then repaints the fills for the
 * current mask type. A mouse move also records the pointer's Y as the new strip centre.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace com.dormetro.windows.VisualizerLTSE.ReadingAidsKit
{
    /// <summary>
    /// Lays the reading aid over the image: a strip of 1/ViewHeightRatio of the height that
    /// follows the mouse, highlighted, or left clear in a dark mask. The wheel steps the height
    /// presets.
    /// </summary>
    public partial class VLReadingAidsMask : UserControl
    {
        /// <summary>
        /// Yellow at alpha 0x60 of 0xFF, so the strip tints the image without hiding it; the dark
        /// mask at 0xCC leaves the image faintly visible.
        /// </summary>
        private static readonly Brush HighLightBrush = new SolidColorBrush(Color.FromArgb(0x60, 0xFF, 0xFF, 0x00));
        private static readonly Brush DarkMaskBrush = new SolidColorBrush(Color.FromArgb(0xCC, 0x00, 0x00, 0x00));

        /// <summary>
        /// NaN until the first mouse move, so the strip stays centred until then.
        /// </summary>
        private double StripCenterY { get; set; } = double.NaN;

        public VLReadingAidsMask()
        {
            InitializeComponent();
            ReadingAidsViewModel.PropertyChanged += ReadingAidsViewModel_PropertyChanged;
        }

        private void ReadingAidsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            refreshMask();
        }

        private void refreshMask()
        {
            double height = ActualHeight;
            // A ratio of 0 or less gives a zero-height strip instead of a division by zero; with
            // height 600 and ratio 4 the strip is 150.
            double stripHeight = ReadingAidsViewModel.ViewHeightRatio > 0 ? height / ReadingAidsViewModel.ViewHeightRatio : 0;
            double center = double.IsNaN(StripCenterY) ? height / 2 : StripCenterY;
            // Clamped so the strip stays inside the control: with height 600 and strip 150, a
            // centre of 300 gives 225, a centre of 20 gives 0 and a centre of 590 gives 450.
            TopMask.Height = Math.Max(0, Math.Min(height - stripHeight, center - stripHeight / 2));
            ReadingStrip.Height = stripHeight;

            // Only the fills change with the mask type: the dark mask shades above and below a
            // clear strip, while the other type leaves the masks clear and tints the strip.
            bool isDarkMask = ReadingAidsViewModel.MaskType == VLReadingAidsViewModel.ReadingAidsType.DarkMask;
            TopMask.Fill = isDarkMask ? DarkMaskBrush : Brushes.Transparent;
            BottomMask.Fill = TopMask.Fill;
            ReadingStrip.Fill = isDarkMask ? Brushes.Transparent : HighLightBrush;
        }

        private void VLReadingAidsMask_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            refreshMask();
        }

        private void VLReadingAidsMask_MouseMove(object sender, MouseEventArgs e)
        {
            StripCenterY = e.GetPosition(this).Y;
            refreshMask();
        }

        private void VLReadingAidsMask_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A forward wheel turn (Delta > 0) is passed as true; there is no redraw here, so the
            // view depends on the view model reporting a property change.
            ReadingAidsViewModel.SetViewHeight(this, ReadingAidsViewModel.IsAction, e.Delta > 0);
        }
    }
}
