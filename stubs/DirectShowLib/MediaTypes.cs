// Stand-in for DirectShowLib's media type structures, laid out as DirectShow's so that Marshal reads them back.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    [StructLayout(LayoutKind.Sequential)]
    public partial class AMMediaType
    {
        /// <summary>
        /// Lacks DirectShowLib's fixedSizeSamples, temporalCompression, sampleSize and unkPtr
        /// fields, so the layout is not AM_MEDIA_TYPE's.
        /// </summary>
        public Guid majorType;
        public Guid subType;
        public Guid formatType;
        public int formatSize;
        public IntPtr formatPtr;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DsRect
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct BitmapInfoHeader
    {
        public int Size;
        public int Width;
        public int Height;
        public short Planes;
        public short BitCount;
        public int Compression;
        public int ImageSize;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public int ClrUsed;
        public int ClrImportant;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        public DsRect SrcRect;
        public DsRect TargetRect;
        public int BitRate;
        public int BitErrorRate;
        public long AvgTimePerFrame;
        public BitmapInfoHeader BmiHeader;
    }
}
