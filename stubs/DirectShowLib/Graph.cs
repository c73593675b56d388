// Stand-in for DirectShowLib's filter graph: a graph that opens a listed device (DsDevice.VideoInputDevices) as a
// capture filter whose capture pin reports the device's formats. Classes and interfaces are partial so that other
// files can add the members they call.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public partial interface IBaseFilter
    {
    }

    public partial interface IPin
    {
    }

    public partial interface IFilterGraph2
    {
        int AddSourceFilterForMoniker(DsDevice moniker, IBindCtx bindContext, string filterName, out IBaseFilter filter);
    }

    public partial class FilterGraph : IFilterGraph2
    {
        const int E_FAIL = unchecked((int)0x80004005);

        protected readonly List<IBaseFilter> Filters = new List<IBaseFilter>();

        /// <summary>
        /// Takes a DsDevice rather than an IMoniker as in DirectShowLib, and ignores the bind
        /// context and the filter name. A device not in VideoInputDevices fails with E_FAIL.
        /// </summary>
        public int AddSourceFilterForMoniker(DsDevice moniker, IBindCtx bindContext, string filterName, out IBaseFilter filter)
        {
            filter = null;
            lock (DsDevice.VideoInputDevices)
            {
                if (moniker == null || !DsDevice.VideoInputDevices.Contains(moniker))
                {
                    return E_FAIL;
                }
            }
            filter = new CaptureFilter(moniker);
            Filters.Add(filter);
            return 0;
        }
    }

    /// <summary>The source filter of a device: its VideoProcAmp and CameraControl properties.</summary>
    public partial class CaptureFilter : IBaseFilter, IAMVideoProcAmp, IAMCameraControl
    {
        public CaptureFilter(DsDevice device)
        {
            Device = device;
            CapturePin = new CapturePin(device);
        }

        public DsDevice Device { get; }

        public CapturePin CapturePin { get; }

        public int GetRange(VideoProcAmpProperty property, out int min, out int max, out int steppingDelta, out int defaultValue, out VideoProcAmpFlags flags)
        {
            return Device.ProcAmp.GetRange(property, out min, out max, out steppingDelta, out defaultValue, out flags);
        }

        public int Set(VideoProcAmpProperty property, int value, VideoProcAmpFlags flags)
        {
            return Device.ProcAmp.Set(property, value, flags);
        }

        public int Get(VideoProcAmpProperty property, out int value, out VideoProcAmpFlags flags)
        {
            return Device.ProcAmp.Get(property, out value, out flags);
        }

        public int GetRange(CameraControlProperty property, out int min, out int max, out int steppingDelta, out int defaultValue, out CameraControlFlags flags)
        {
            return Device.CameraControl.GetRange(property, out min, out max, out steppingDelta, out defaultValue, out flags);
        }

        public int Set(CameraControlProperty property, int value, CameraControlFlags flags)
        {
            return Device.CameraControl.Set(property, value, flags);
        }

        public int Get(CameraControlProperty property, out int value, out CameraControlFlags flags)
        {
            return Device.CameraControl.Get(property, out value, out flags);
        }
    }

    /// <summary>The capture pin of a device: one stream capability per device format.</summary>
    public partial class CapturePin : IPin, IAMStreamConfig
    {
        const int E_INVALIDARG = unchecked((int)0x80070057);
        const int VideoStreamConfigCapsSize = 128;

        public CapturePin(DsDevice device)
        {
            Device = device;
        }

        public DsDevice Device { get; }

        public int GetNumberOfCapabilities(out int count, out int size)
        {
            count = Device.Formats.Count;
            size = VideoStreamConfigCapsSize;
            return 0;
        }

        /// <summary>
        /// Leaves streamConfigCaps unwritten, while DirectShow fills it with the capability
        /// structure of the size GetNumberOfCapabilities reports.
        /// </summary>
        public int GetStreamCaps(int index, out AMMediaType mediaType, IntPtr streamConfigCaps)
        {
            mediaType = null;
            if (index < 0 || index >= Device.Formats.Count)
            {
                return E_INVALIDARG;
            }
            mediaType = ToMediaType(Device.Formats[index]);
            return 0;
        }

        protected static AMMediaType ToMediaType(DsDevice.StreamFormat format)
        {
            VideoInfoHeader header = new VideoInfoHeader();
            header.BmiHeader.Width = format.Width;
            header.BmiHeader.Height = format.Height;
            header.AvgTimePerFrame = 10000000L / format.Fps;

            AMMediaType mediaType = new AMMediaType();
            mediaType.majorType = MediaType.Video;
            mediaType.subType = format.SubType;
            mediaType.formatType = FormatType.VideoInfo;
            mediaType.formatSize = Marshal.SizeOf(typeof(VideoInfoHeader));
            mediaType.formatPtr = Marshal.AllocCoTaskMem(mediaType.formatSize);
            Marshal.StructureToPtr(header, mediaType.formatPtr, false);
            return mediaType;
        }
    }

    public static partial class DsFindPin
    {
        /// <summary>
        /// Finds only the capture pin at index 0 of a CaptureFilter. Any other filter, category or
        /// index gives null.
        /// </summary>
        public static IPin ByCategory(IBaseFilter filter, Guid pinCategory, int index)
        {
            CaptureFilter captureFilter = filter as CaptureFilter;
            if (captureFilter != null && pinCategory == PinCategory.Capture && index == 0)
            {
                return captureFilter.CapturePin;
            }
            return null;
        }
    }
}
