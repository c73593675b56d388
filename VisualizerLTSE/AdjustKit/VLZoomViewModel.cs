/*
 * Digital zoom of the live image. The ratio stays within the range VLCameraProxy.ZoomRatio gives
 * for the camera the panel was initialized with (1 to 1 for a camera without zoom), starts at its
 * minimum, and every change is handed to PostZoomRatio, whose receiver zooms the view.
 */
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.VisualizerLTSE.SettingsKit;
using com.dormetro.windows.VisualizerLTSE.VLCameraKit;
using System;

namespace com.dormetro.windows.VisualizerLTSE.AdjustKit
{
    public class VLZoomViewModel : VLAdjustViewModel
    {
        public double ZoomMinimum { get; private set; } = 1;
        public double ZoomMaximum { get; private set; } = 1;
        public double ZoomDelta { get; private set; } = 1;

        private double zoomRatio = 1;
        /// <summary>
        /// Bound to the panel's slider; the setter goes through setZoomRatio and keeps the ratio in the
        /// app settings, which "initZoom" restores.
        /// </summary>
        public double ZoomRatio
        {
            get { return zoomRatio; }
            set
            {
                setZoomRatio(value);
                VLSettingsController.SharedSettings.AppSettingsHashtable[VLSettingsController.SettingsItem.Zoom] = zoomRatio;
                VLSettingsController.SharedSettings.RequestSaveAppSettings(this);
            }
        }
        public string ZoomText { get { return string.Format("{0} X", zoomRatio); } }
        public bool IsAction { get { return zoomRatio > ZoomMinimum; } }

        public void InitializeZoomViewModel(object sender, ICCamera camera)
        {
            if (sender == null)
            {
                throw new ArgumentNullException("sender");
            }

            double min, max, delta;
            VLCameraProxy.SharedProxy.ZoomRatio(this, camera, out min, out max, out delta);
            if (max > 0)
            {
                ZoomMinimum = min;
                ZoomMaximum = max;
                ZoomDelta = delta;
            }
            else
            {
                ZoomMinimum = ZoomMaximum = ZoomDelta = 1;
            }
            setZoomRatio(ZoomMinimum);
        }

        /// <summary>
        /// A ratio outside the range is clamped to it; for example 8 becomes 6 for a 1..6 range.
        /// </summary>
        public void setZoomRatio(double ratio)
        {
            zoomRatio = Math.Max(ZoomMinimum, Math.Min(ZoomMaximum, ratio));
            OnPropertyChanged(null);
            PostZoomRatio?.Invoke(this, zoomRatio);
        }

        public delegate void PostZoomRatioDelegate(object sender, double zoomRatio);
        public PostZoomRatioDelegate PostZoomRatio;
    }
}
