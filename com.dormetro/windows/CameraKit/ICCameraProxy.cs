/*
 * Starts the device monitor with logging, polling and UPnP switches, and picks capture sizes from
 * a camera's formats. CustomFormats filters a camera's supportedFormats by size limits, and
 * GetDefaultFormat, GetMaximumFormat and GetMinimumFormat reduce such a list to one {width,
 * height} pair, the last two through PickFormat. Results come back through out parameters, and
 * SharedProxy hands out one instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("com.dormetro.windows")]

namespace com.dormetro.windows.CameraKit
{
    /// <summary>
    /// Camera kit services that VICameraProxy (005) reaches by reflection.
    /// </summary>
    internal class ICCameraProxy
    {
        private static ICCameraProxy _cameraProxy;

        /// <summary>
        /// Creates the instance on first read and returns that same instance on later reads.
        /// </summary>
        internal static ICCameraProxy SharedProxy
        {
            get
            {
                if (_cameraProxy == null)
                {
                    _cameraProxy = new ICCameraProxy();
                }
                return _cameraProxy;
            }
        }

        /// <summary>
        /// The three switches are static on ICCamerasManager and are set before startMonitor, so
        /// they are in place when the monitor starts.
        /// </summary>
        private void StartMonitor(bool isSupportLog, bool isSupportPolling, bool isSupportedUPNP)
        {
            ICCamerasManager.IsSupportLog = isSupportLog;
            ICCamerasManager.IsSupportPolling = isSupportPolling;
            ICCamerasManager.IsSupportedUPNP = isSupportedUPNP;
            ICCamerasManager.sharedManager.startMonitor();
        }

        /// <summary>
        /// The camera's formats within the limits; a maximum of 0 sets no upper limit.
        /// </summary>
        private void CustomFormats(ICCamera camera, int minimumWidth, int minimumHeight, int maximumWidth, int maximumHeight, out List<Dictionary<ICCamera.FormatKey, object>> formats)
        {
            // The list is created first, so a null camera yields an empty list rather than null.
            formats = new List<Dictionary<ICCamera.FormatKey, object>>();
            if (camera == null)
            {
                return;
            }
            // Uses the camera's own supportedFormats, so a subclass's filtering applies before
            // these limits. For example, minimum 640x480 with both maximums 0 keeps 1920x1080 and
            // drops 320x240, and a maximum width of 1280 then also drops 1920x1080.
            foreach (Dictionary<ICCamera.FormatKey, object> format in camera.supportedFormats(false))
            {
                int width = Convert.ToInt32(format[ICCamera.FormatKey.Width]);
                int height = Convert.ToInt32(format[ICCamera.FormatKey.Height]);
                if (width >= minimumWidth && height >= minimumHeight
                    && (maximumWidth == 0 || width <= maximumWidth) && (maximumHeight == 0 || height <= maximumHeight))
                {
                    formats.Add(format);
                }
            }
        }

        /// <summary>
        /// Usually 640x480, 320x240 or 640x360; otherwise the smallest format.
        /// </summary>
        private void GetDefaultFormat(ICCamera camera, List<Dictionary<ICCamera.FormatKey, object>> formats, out int[] size)
        {
            // This order sets the preference, not the order of the list: a list holding both
            // 640x360 and 320x240 gives 320x240.
            foreach (int[] usual in new[] { new[] { 640, 480 }, new[] { 320, 240 }, new[] { 640, 360 } })
            {
                if (formats != null && formats.Any(x => Convert.ToInt32(x[ICCamera.FormatKey.Width]) == usual[0] && Convert.ToInt32(x[ICCamera.FormatKey.Height]) == usual[1]))
                {
                    size = usual;
                    return;
                }
            }
            // With none of the usual sizes present, falls back to the smallest by area, which is
            // an empty array when formats is null or empty.
            GetMinimumFormat(camera, formats, out size);
        }

        /// <summary>
        /// Largest by area; equal areas keep the earlier format.
        /// </summary>
        private void GetMaximumFormat(ICCamera camera, List<Dictionary<ICCamera.FormatKey, object>> formats, out int[] size)
        {
            size = PickFormat(formats, 1);
        }

        private void GetMinimumFormat(ICCamera camera, List<Dictionary<ICCamera.FormatKey, object>> formats, out int[] size)
        {
            size = PickFormat(formats, -1);
        }

        /// <summary>
        /// {width, height} of the largest (sign 1) or smallest (sign -1) format by area; empty if none.
        /// </summary>
        private static int[] PickFormat(List<Dictionary<ICCamera.FormatKey, object>> formats, int sign)
        {
            // Stays empty until a format is read, so callers check Length to detect that nothing
            // was found.
            int[] size = new int[0];
            if (formats != null)
            {
                foreach (Dictionary<ICCamera.FormatKey, object> format in formats)
                {
                    int width = Convert.ToInt32(format[ICCamera.FormatKey.Width]);
                    int height = Convert.ToInt32(format[ICCamera.FormatKey.Height]);
                    // Multiplying by sign turns largest into smallest: with 640x480 (307200) then
                    // 1280x720 (921600), sign 1 ends with 1280x720 and sign -1 keeps 640x480. Only
                    // a strict win replaces, so 640x480 followed by 480x640 keeps 640x480.
                    if (size.Length == 0 || sign * (width * height).CompareTo(size[0] * size[1]) > 0)
                    {
                        size = new[] { width, height };
                    }
                }
            }
            return size;
        }

        /// <summary>
        /// The filters the app offers (in FilterType order) for a camera with the Filter capability.
        /// </summary>
        private void GetSupportedFilters(ICCamera camera, out List<ICCamera.FilterType> filters)
        {
            filters = new List<ICCamera.FilterType>();
            // A null camera, or one without the Filter capability, yields an empty list.
            if (camera != null && camera.hasCapability(ICCamera.Capability.Filter))
            {
                filters.AddRange(Enum.GetValues(typeof(ICCamera.FilterType)).Cast<ICCamera.FilterType>());
            }
        }

        /// <summary>
        /// The code shows no button-lock command for any camera (nor its extension-unit bytes), so nothing is sent.
        /// </summary>
        private void SetCustomLockDeviceButton(ICCamera camera, bool isPictrueLockS6, bool isTimerLockS7, bool isVideoLockS8, bool isUserPrefffers)
        {
        }
    }
}
