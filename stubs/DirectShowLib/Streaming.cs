// Stand-in for DirectShowLib's streaming members (sample grabber, tee, null renderer, media control): a plain
// stand-in. A running graph that holds a device's capture filter and a sample grabber with a callback hands the
// callback blank RGB32 frames of the capture pin's format size, at the format's frame rate, from a timer.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace DirectShowLib
{
    public enum PinDirection
    {
        Input,
        Output
    }

    public enum OABool
    {
        False = 0,
        True = -1
    }

    public static partial class FilterCategory
    {
        public static readonly Guid LegacyAmFilterCategory = new Guid("083863F1-70DE-11d0-BD40-00A0C911CE86");
    }

    public static partial class MediaSubType
    {
        public static readonly Guid RGB32 = new Guid("e436eb7e-524f-11ce-9f53-0020af0ba770");
    }

    public partial interface IFilterGraph2
    {
        int AddFilter(IBaseFilter filter, string name);
        int Connect(IPin pinOut, IPin pinIn);
    }

    public partial interface IAMStreamConfig
    {
        int GetFormat(out AMMediaType mediaType);
        int SetFormat(AMMediaType mediaType);
    }

    public interface IMediaControl
    {
        int Run();
        int StopWhenReady();
    }

    public interface IAMGraphStreams
    {
        int SyncUsingStreamOffset(bool useStreamOffset);
    }

    public interface IVideoWindow
    {
        int put_Visible(OABool visible);
        int put_AutoShow(OABool autoShow);
        int put_Owner(IntPtr owner);
    }

    public interface IMediaSample
    {
        int GetPointer(out IntPtr buffer);
        int GetSize();
    }

    public interface ISampleGrabberCB
    {
        int SampleCB(double sampleTime, IMediaSample sample);
        int BufferCB(double sampleTime, IntPtr buffer, int bufferLength);
    }

    public interface ISampleGrabber
    {
        int SetOneShot(bool oneShot);
        int SetMediaType(AMMediaType mediaType);
        int SetBufferSamples(bool bufferThem);
        int SetCallback(ISampleGrabberCB callback, int whichMethodToCallback);
    }

    public static class DsError
    {
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }
    }

    public static class DsUtils
    {
        public static void FreeAMMediaType(AMMediaType mediaType)
        {
            if (mediaType != null && mediaType.formatPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(mediaType.formatPtr);
                mediaType.formatPtr = IntPtr.Zero;
                mediaType.formatSize = 0;
            }
        }
    }

    public partial class FilterGraph : IMediaControl, IAMGraphStreams
    {
        Timer _frameTimer;

        public int AddFilter(IBaseFilter filter, string name)
        {
            Filters.Add(filter);
            return 0;
        }

        /// <summary>
        /// Any two non-null pins connect with 0 and no media type is negotiated, whereas DirectShow
        /// can refuse a connection.
        /// </summary>
        public int Connect(IPin pinOut, IPin pinIn)
        {
            return pinOut != null && pinIn != null ? 0 : E_FAIL;
        }

        public int SyncUsingStreamOffset(bool useStreamOffset)
        {
            return 0;
        }

        public int Run()
        {
            CaptureFilter capture = Filters.Find(x => x is CaptureFilter) as CaptureFilter;
            SampleGrabber grabber = Filters.Find(x => x is SampleGrabber) as SampleGrabber;
            if (capture == null || grabber == null)
            {
                return E_FAIL;
            }
            DsDevice.StreamFormat format = capture.CapturePin.CurrentFormat;
            byte[] frame = new byte[format.Width * format.Height * 4];
            DateTime start = DateTime.Now;
            // Frames start at once and repeat every 1000 / fps whole milliseconds, for example 33
            // ms at 30 fps. Each delivery passes the same zeroed buffer.
            _frameTimer = new Timer(state => grabber.Deliver((DateTime.Now - start).TotalSeconds, frame), null, 0, 1000 / Math.Max(1, format.Fps));
            return 0;
        }

        public int StopWhenReady()
        {
            if (_frameTimer != null)
            {
                _frameTimer.Dispose();
                _frameTimer = null;
            }
            return 0;
        }
    }

    public partial class CapturePin
    {
        DsDevice.StreamFormat _currentFormat;

        /// <summary>The format set with SetFormat, else the device's first one.</summary>
        public DsDevice.StreamFormat CurrentFormat
        {
            get { return _currentFormat ?? Device.Formats[0]; }
        }

        public int GetFormat(out AMMediaType mediaType)
        {
            mediaType = ToMediaType(CurrentFormat);
            return 0;
        }

        /// <summary>
        /// Accepts any type and keeps its subtype, size and rate; for example, AvgTimePerFrame
        /// 333333 gives 30 fps. A real pin can refuse a format.
        /// </summary>
        public int SetFormat(AMMediaType mediaType)
        {
            VideoInfoHeader header = (VideoInfoHeader)Marshal.PtrToStructure(mediaType.formatPtr, typeof(VideoInfoHeader));
            int fps = (int)(10000000L / header.AvgTimePerFrame);
            _currentFormat = new DsDevice.StreamFormat(mediaType.subType, header.BmiHeader.Width, header.BmiHeader.Height, fps);
            return 0;
        }
    }

    /// <summary>An input or output pin of a stand-in filter.</summary>
    public class FilterPin : IPin
    {
    }

    public static partial class DsFindPin
    {
        public static IPin ByDirection(IBaseFilter filter, PinDirection direction, int index)
        {
            if (filter is CaptureFilter)
            {
                return direction == PinDirection.Output ? ByCategory(filter, PinCategory.Capture, index) : null;
            }
            // Each call makes a new FilterPin for any other non-null filter at index 0, and ByName
            // does the same for any name.
            return filter != null && index == 0 ? new FilterPin() : null;
        }

        public static IPin ByName(IBaseFilter filter, string name)
        {
            return filter != null ? new FilterPin() : null;
        }
    }

    public class SampleGrabber : IBaseFilter, ISampleGrabber
    {
        ISampleGrabberCB _callback;

        public int SetOneShot(bool oneShot)
        {
            return 0;
        }

        public int SetMediaType(AMMediaType mediaType)
        {
            return 0;
        }

        public int SetBufferSamples(bool bufferThem)
        {
            return 0;
        }

        /// <summary>
        /// whichMethodToCallback is ignored: Deliver only calls SampleCB, whereas DirectShow calls
        /// BufferCB when it is 1.
        /// </summary>
        public int SetCallback(ISampleGrabberCB callback, int whichMethodToCallback)
        {
            _callback = callback;
            return 0;
        }

        internal void Deliver(double sampleTime, byte[] frame)
        {
            ISampleGrabberCB callback = _callback;
            if (callback == null)
            {
                return;
            }
            GCHandle handle = GCHandle.Alloc(frame, GCHandleType.Pinned);
            try
            {
                callback.SampleCB(sampleTime, new MediaSample(handle.AddrOfPinnedObject(), frame.Length));
            }
            finally
            {
                handle.Free();
            }
        }

        class MediaSample : IMediaSample
        {
            readonly IntPtr _buffer;
            readonly int _size;

            public MediaSample(IntPtr buffer, int size)
            {
                _buffer = buffer;
                _size = size;
            }

            public int GetPointer(out IntPtr buffer)
            {
                buffer = _buffer;
                return 0;
            }

            public int GetSize()
            {
                return _size;
            }
        }
    }

    public class SmartTee : IBaseFilter
    {
    }

    public class NullRenderer : IBaseFilter
    {
    }
}
