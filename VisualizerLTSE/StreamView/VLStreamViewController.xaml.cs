using com.dormetro.windows.CameraKit;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace com.dormetro.windows.VisualizerLTSE.StreamView
{
    /// <summary>
    /// Shows the live image of one camera. Frames come bottom-up, so FlipTransform starts with
    /// ScaleY -1; its size is the digital zoom ratio and its signs are the mirror. Each new bitmap
    /// goes out through PostStreamSource; another camera ends a freeze through PostFreezeEnded.
    /// </summary>
    public partial class VLStreamViewController : UserControl
    {
        public WriteableBitmap _captureWriteableBitmap;
        public delegate void PostStreamSourceDelegate(object sender, WriteableBitmap source);
        public PostStreamSourceDelegate PostStreamSource;
        public delegate void PostFreezeEndedDelegate(object sender, ICCamera camera);
        public PostFreezeEndedDelegate PostFreezeEnded;

        private ICCamera ActionCamera { get; set; }
        private bool IsFreezed { get; set; }

        /// <summary>
        /// The last frame copied off the capture thread, waiting to be written into the bitmap.
        /// </summary>
        private byte[] frameBuffer;
        private volatile bool isFramePending;

        public VLStreamViewController()
        {
            InitializeComponent();
        }

        public Image getRawImage()
        {
            return VideoStreamImage;
        }

        public TransformGroup getRawImageRenderTransform()
        {
            return VideoStreamImage.RenderTransform as TransformGroup;
        }

        /// <summary>
        /// Shows the camera's stream instead of the one shown before; a null camera leaves the view empty.
        /// </summary>
        public void addStreamObserver(object sender, ICCamera camera)
        {
            bool isOtherCamera = camera != ActionCamera;
            RemoveStreamObserver(sender, ActionCamera);
            ActionCamera = camera;
            if (camera != null)
            {
                ICCameraStreamProxy.sharedProxy.addStreamObserverEX(camera, ReceiveFrame);
                if (isOtherCamera && IsFreezed)
                {
                    IsFreezed = false;
                    if (PostFreezeEnded != null)
                        PostFreezeEnded(this, camera);
                }
            }
            else
            {
                _captureWriteableBitmap = null;
                VideoStreamImage.Source = null;
                if (PostStreamSource != null)
                    PostStreamSource(this, null);
            }
        }

        /// <summary>
        /// Stops observing the camera shown; the view observes one camera at a time.
        /// </summary>
        public void RemoveStreamObserver(object sender, ICCamera camera)
        {
            if (ActionCamera != null)
            {
                ICCameraStreamProxy.sharedProxy.removeStreamObserverEX(ActionCamera, ReceiveFrame);
                ActionCamera = null;
            }
        }

        public void ReceiveZoomRatio(object sender, double zoomRatio)
        {
            FlipTransform.ScaleX = FlipTransform.ScaleX < 0 ? -zoomRatio : zoomRatio;
            FlipTransform.ScaleY = FlipTransform.ScaleY < 0 ? -zoomRatio : zoomRatio;
        }

        /// <summary>
        /// While frozen the bitmap keeps the last frame.
        /// </summary>
        public void FreezeAction(object sender, ICCamera camera, bool isFreezed)
        {
            IsFreezed = isFreezed;
        }

        /// <summary>
        /// Runs on the capture thread: the frame is copied and written on the UI thread; frames that
        /// come while one is waiting are dropped.
        /// </summary>
        private void ReceiveFrame(ICCamera camera, IntPtr pBitmap, Int32 size, int width, int height)
        {
            if (camera != ActionCamera || IsFreezed || isFramePending)
            {
                return;
            }
            int length = width * height * 4;
            if (frameBuffer == null || frameBuffer.Length != length)
            {
                frameBuffer = new byte[length];
            }
            Marshal.Copy(pBitmap, frameBuffer, 0, Math.Min(length, size));
            isFramePending = true;
            Dispatcher.BeginInvoke(new Action(() => ShowFrame(width, height)));
        }

        private void ShowFrame(int width, int height)
        {
            if (!IsFreezed && ActionCamera != null && frameBuffer.Length == width * height * 4)
            {
                if (_captureWriteableBitmap == null || _captureWriteableBitmap.PixelWidth != width || _captureWriteableBitmap.PixelHeight != height)
                {
                    _captureWriteableBitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgr32, null);
                    VideoStreamImage.Source = _captureWriteableBitmap;
                    if (PostStreamSource != null)
                        PostStreamSource(this, _captureWriteableBitmap);
                }
                _captureWriteableBitmap.WritePixels(new Int32Rect(0, 0, width, height), frameBuffer, width * 4, 0);
            }
            isFramePending = false;
        }
    }
}
