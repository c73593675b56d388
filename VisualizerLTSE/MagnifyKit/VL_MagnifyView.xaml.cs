/*
 * Shows an enlarged, movable copy of a camera stream as an overlay box that follows a point on the
 * source view. InitializeMagnify sizes the box to a third of the source, works out the position
 * limits when the source size changes, feeds the inner stream view either a frozen frame from the
 * host or a live camera subscription, and applies rotation, mirroring and scale. MouseMoveInfo
 * then places the box at the point and shifts the enlarged image the opposite way, so the area
 * under the point sits in the box. refreshPosition reapplies that shift after zoomOffsetX or
 * zoomOffsetY change. The mouse handlers report press and leave through the two delegates.
 */
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.VisualizerLTSE.StreamView;
using com.dormetro.windows.VisualizerLTSE.VLCameraKit;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace com.dormetro.windows.VisualizerLTSE.MagnifyKit
{
    /// <summary>
    /// Interaction logic for VL_MagnifyView.xaml
    /// </summary>
    public partial class VL_MagnifyView : UserControl
    {

        private const double scaleRectOfMainWindow = 3;

        /// <summary>
        /// Asked for the current frame while frozen; a null result leaves the inner image with no
        /// source.
        /// </summary>
        public delegate void GetStreamViewSourceDelegate(object sender, out WriteableBitmap source);
        public GetStreamViewSourceDelegate GetStreamViewSource;

        /// <summary>
        /// Extra pan added to the image shift after being multiplied by MagnifyRatio; it takes
        /// effect on the next MouseMoveInfo or refreshPosition.
        /// </summary>
        public double zoomOffsetX;
        public double zoomOffsetY;
        /// <summary>
        /// Total scale on the inner stream; stays 1 while no camera is set, and FreezeAction
        /// forwards only when it is above 1.
        /// </summary>
        private double AppendMagnifyRatio { get; set; } = 1;
        public VL_MagnifyView()
        {
            InitializeComponent();
        }

        private ICCamera ActionCamera { get; set; }
        private VLCameraSettingsController.MirrorType MirrorType { get; set; }
        private double RotateAngle { get; set; }
        private double SourceWidth { get; set; }
        private double SourceHeight { get; set; }
        private const int MagnifyRatio = 3;
        private const double ViewBoxRatio = 3;

        public void InitializeMagnify(object sender, ICCamera camera, double zoomRatio, VLCameraSettingsController.MirrorType mirrorType, double angle, double sourceWidth, double sourceHeight)
        {
            // Example: a 1920x1080 source gives a 640x360 box.
            this.Width = sourceWidth / MagnifyRatio;
            this.Height = sourceHeight / MagnifyRatio;
            if (camera != null)
            {
                // Limits are rebuilt only on a size change; for 1920 wide, MaxViewOffsetX = (5760
                // - 640) / 2 = 2560 and ViewBoxMaxOffsetX = 1280 minus both borders.
                if (SourceWidth != sourceWidth || SourceHeight != sourceHeight)
                {
                    SourceWidth = sourceWidth;
                    ViewBoxMaxOffsetX = sourceWidth - Width - this.ViewBorder.BorderThickness.Left * 2;
                    MaxViewOffsetX = (sourceWidth * MagnifyRatio - Width) / 2;
                    SourceHeight = sourceHeight;
                    ViewBoxMaxOffsetY = sourceHeight - Height - this.ViewBorder.BorderThickness.Top * 2;
                    MaxViewOffsetY = (sourceHeight * MagnifyRatio - Height) / 2;
                }

                // IsFreezed is set by FreezeAction, so freezing must come before this call to show
                // a still frame.
                if (IsFreezed)
                {
                    WriteableBitmap source = null;
                    GetStreamViewSource?.Invoke(this, out source);
                    this.StreamView.VideoStreamImage.Source = source;
                    this.StreamView.VideoStreamImage.UpdateLayout();
                }
                else
                {
                    this.StreamView.addStreamObserver(this, camera);
                }

                // Starts the box and the enlarged image at the source centre.
                MouseMoveInfo(this, (sourceWidth / 2), (sourceHeight / 2));

                if (RotateAngle != angle)
                {
                    this.StreamView.RotateTransform.Angle = angle;
                    RotateAngle = angle;
                }

                // Base flip is ScaleX 1 and ScaleY -1; each mirror type negates one or both, so
                // Both gives ScaleX -1 and ScaleY 1.
                this.StreamView.FlipTransform.ScaleX = 1;
                this.StreamView.FlipTransform.ScaleY = -1;
                switch (mirrorType)
                {
                    case VLCameraSettingsController.MirrorType.Horizontal:
                        this.StreamView.FlipTransform.ScaleX *= -1;
                        break;
                    case VLCameraSettingsController.MirrorType.Vertical:
                        this.StreamView.FlipTransform.ScaleY *= -1;
                        break;
                    case VLCameraSettingsController.MirrorType.Both:
                        this.StreamView.FlipTransform.ScaleX *= -1;
                        this.StreamView.FlipTransform.ScaleY *= -1;
                        break;
                    default:
                        this.StreamView.FlipTransform.ScaleX = 1;
                        this.StreamView.FlipTransform.ScaleY = -1;
                        break;
                }
                MirrorType = mirrorType;

                // Example: zoomRatio 2 gives 6, so the scales become plus or minus 6 while keeping
                // the mirror signs.
                AppendMagnifyRatio = MagnifyRatio * zoomRatio;
                this.StreamView.FlipTransform.ScaleX *= AppendMagnifyRatio;
                this.StreamView.FlipTransform.ScaleY *= AppendMagnifyRatio;

                if (this.StreamView.VideoStreamImage.Source != null)
                {
                    // Refreshes layout so ActualWidth and ActualHeight are current before the clip
                    // is centred on them.
                    this.StreamView.UpdateLayout();
                    MaskWrapPanel.Clip = new RectangleGeometry(new Rect((this.StreamView.ActualWidth - Width) / 2,
                        (this.StreamView.ActualHeight - Height) / 2,
                        Width, Height));
                }
            }
            else
            {
                // Zeroed sizes make the next call with a camera rebuild the limits, since any real
                // size differs from 0.
                AppendMagnifyRatio = 1;
                SourceWidth = 0;
                SourceHeight = 0;
            }

            ActionCamera = camera;
        }

        private double viewX;
        private double viewY;

        private double ViewBoxMaxOffsetX { get; set; }
        private double ViewBoxMaxOffsetY { get; set; }

        private double MaxViewOffsetX { get; set; }
        private double MaxViewOffsetY { get; set; }

        public void MouseMoveInfo(object sender, double mousePointX, double mousePointY)
        {
            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender));
            }
            // The lower clamp goes to the border width and the upper clamp runs after it, so
            // ViewBoxMaxOffsetX wins if the two overlap.
            double left = mousePointX - (this.Width / 2);
            if (left <= 0)
            {
                left = this.ViewBorder.BorderThickness.Left;
            }
            if (left > ViewBoxMaxOffsetX)
            {
                left = ViewBoxMaxOffsetX;
            }
            double top = mousePointY - (Height / 2);
            if (top <= 0)
            {
                top = ViewBorder.BorderThickness.Top;
            }
            if (top >= ViewBoxMaxOffsetY)
            {
                top = ViewBoxMaxOffsetY;
            }
            this.Margin = new Thickness(left, top, 0, 0);

            // Example for width 1920 and point 1440: (960 - 1440) * 3 = -1440, then -1440 * 2560 /
            // 2880 = -1280; at point 0 the shift reaches +2560, the full MaxViewOffsetX.
            double viewCenterOffsetX = (((SourceWidth / 2) - mousePointX) * MagnifyRatio);
            this.viewX = (viewCenterOffsetX * MaxViewOffsetX) / ((SourceWidth *MagnifyRatio) / 2);
            double viewCenterOffsetY = (((SourceHeight / 2) - mousePointY) * MagnifyRatio);
            this.viewY = (viewCenterOffsetY * MaxViewOffsetY) / ((SourceHeight * MagnifyRatio) / 2);
            this.StreamView.translationTransform.X = (this.viewX + (this.zoomOffsetX * MagnifyRatio));
            this.StreamView.translationTransform.Y = (this.viewY + (this.zoomOffsetY * MagnifyRatio));
        }

        /// <summary>
        /// Reuses the last viewX and viewY, so it only reflects a changed zoom offset.
        /// </summary>
        public void refreshPosition()
        {
            this.StreamView.translationTransform.X = (this.viewX + (this.zoomOffsetX * MagnifyRatio));
            this.StreamView.translationTransform.Y = (this.viewY + (this.zoomOffsetY * MagnifyRatio));
        }

        private bool IsFreezed { get; set; }

        /// <summary>
        /// IsFreezed is stored even when nothing is forwarded, so a later InitializeMagnify picks
        /// the frozen frame.
        /// </summary>
        public void FreezeAction(object sender, ICCamera camera, bool isFreezed)
        {
            if (AppendMagnifyRatio > 1)
            {
                this.StreamView.FreezeAction(sender, camera, isFreezed);
            }
            IsFreezed = isFreezed;
        }

        public delegate void PostMagnifyActionstDelegate(object sender, bool isHandleMagnifyBox);
        public PostMagnifyActionstDelegate RequestLockHiddenTitle;
        public PostMagnifyActionstDelegate SendMouseControlMagnifyStatus;
        /// <summary>
        /// Press reports true through both delegates; release clears only the control status, and
        /// the title lock stays until the mouse leaves.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RequestLockHiddenTitle?.Invoke(this, true);
            SendMouseControlMagnifyStatus?.Invoke(this, true);
            this.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Leaving clears both states, which also ends a press that is still held.
        /// </summary>
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            RequestLockHiddenTitle?.Invoke(this, false);
            SendMouseControlMagnifyStatus?.Invoke(this, false);
            this.Cursor = Cursors.Arrow;
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SendMouseControlMagnifyStatus?.Invoke(this, false);
            this.Cursor = Cursors.Arrow;
        }

        ~VL_MagnifyView()
        {
        }
    }
}
