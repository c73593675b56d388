/*
 * Supplies one shared instance that turns camera capabilities into zoom limits and filter types
 * into display labels. ZoomRatio reports zero limits unless the camera supports zoom, then picks a
 * maximum by camera type. FiltersStringFormat maps a list of filter types to labels in a fixed
 * order. Neither method reads the sender argument or any instance state.
 */
using com.dormetro.windows.CameraKit;
using System;
using System.Collections.Generic;
using System.Windows;

namespace com.dormetro.windows.VisualizerLTSE.VLCameraKit
{
    public class VLCameraProxy
    {
        private static VLCameraProxy _cameraProxy;

        public static VLCameraProxy SharedProxy
        {
            get
            {
                // The instance is created on first access and the same one is returned afterwards.
                if (_cameraProxy == null)
                {
                    _cameraProxy = new VLCameraProxy();
                }

                return _cameraProxy;
            }
        }

        public void ZoomRatio(Object sender, ICCamera camera, out double miniRatio, out double maxRatio, out double delta)
        {
            // All three outputs stay zero when the camera is null or lacks zoom, which tells
            // callers there is no zoom range.
            miniRatio = 0;
            maxRatio = 0;
            delta = 0;

            if (camera != null && camera.hasCapability(ICCamera.Capability.Zoom))
            {
                miniRatio = 1;
                maxRatio = 6;
                delta = 1;

                // For example, a camera that is both ICIPEVOCamera and ICCameraVZ1 ends at 6.
                // Other ICIPEVOCamera types get 12, and other cameras with zoom keep 6.
                if (camera is ICIPEVOCamera)
                {
                    maxRatio = 12;
                    if (camera is ICCameraP2V || camera is ICCameraP2VR || camera is ICCameraVZ1 || camera is ICCameraZiggi || camera is ICCameraZiggiHD)
                    {
                        maxRatio = 6;
                    }
                }
            }
        }

        public void FiltersStringFormat(Object sender, List<ICCamera.FilterType> source, out List<String> filters)
        {
            filters = new List<String>();

            // Labels follow the order of these checks, not the order of source. A type repeated in
            // source still gives one label, and types not checked here are left out.
            if (source.Contains(ICCamera.FilterType.None))
            {
                filters.Add("Normal");
            }
            if (source.Contains(ICCamera.FilterType.BlackAndWhite))
            {
                filters.Add("Black & White");
            }
            if (source.Contains(ICCamera.FilterType.InvertedBW))
            {
                filters.Add("Inverted B&W");
            }
            if (source.Contains(ICCamera.FilterType.RedOnBlack))
            {
                filters.Add("Red On Black");
            }
            if (source.Contains(ICCamera.FilterType.YellowOnBlack))
            {
                filters.Add("Yellow On Black");
            }
            if (source.Contains(ICCamera.FilterType.YellowOnBlue))
            {
                filters.Add("Yellow On Blue");
            }
            if (source.Contains(ICCamera.FilterType.WhiteOnBlue))
            {
                filters.Add("White On Blue");
            }
            if (source.Contains(ICCamera.FilterType.InvertedColor))
            {
                filters.Add("Inverted Color");
            }
            if (source.Contains(ICCamera.FilterType.Grayscale))
            {
                filters.Add("Grayscale");
            }
            if (source.Contains(ICCamera.FilterType.Sepia))
            {
                filters.Add("Sepia");
            }
        }
    }
}
