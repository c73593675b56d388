// Stand-in for DirectShowLib's device enumeration: a plain device stand-in. The video input devices it lists come
// from the static setting VideoInputDevices (empty by default), each with its formats and its property values.
using System;
using System.Collections.Generic;

namespace DirectShowLib
{
    public partial class DsDevice
    {
        /// <summary>The video capture devices this machine reports: none until a test or host adds some.</summary>
        public static readonly List<DsDevice> VideoInputDevices = new List<DsDevice>();

        public DsDevice(string name, string devicePath, params StreamFormat[] formats)
        {
            Name = name;
            DevicePath = devicePath;
            Formats = new List<StreamFormat>(formats);
        }

        public string Name { get; }

        public string DevicePath { get; }

        /// <summary>The device's moniker: here the device itself.</summary>
        public DsDevice Mon
        {
            get { return this; }
        }

        public List<StreamFormat> Formats { get; }

        internal readonly PropertyStore<VideoProcAmpProperty, VideoProcAmpFlags> ProcAmp =
            new PropertyStore<VideoProcAmpProperty, VideoProcAmpFlags>(VideoProcAmpFlags.Auto, VideoProcAmpFlags.Auto | VideoProcAmpFlags.Manual);

        internal readonly PropertyStore<CameraControlProperty, CameraControlFlags> CameraControl =
            new PropertyStore<CameraControlProperty, CameraControlFlags>(CameraControlFlags.Auto, CameraControlFlags.Auto | CameraControlFlags.Manual);

        public static DsDevice[] GetDevicesOfCat(Guid filterCategory)
        {
            if (filterCategory == FilterCategory.VideoInputDevice)
            {
                lock (VideoInputDevices)
                {
                    return VideoInputDevices.ToArray();
                }
            }
            return new DsDevice[0];
        }

        /// <summary>One format the device streams in.</summary>
        public class StreamFormat
        {
            public StreamFormat(Guid subType, int width, int height, int fps)
            {
                SubType = subType;
                Width = width;
                Height = height;
                Fps = fps;
            }

            public Guid SubType { get; }
            public int Width { get; }
            public int Height { get; }
            public int Fps { get; }
        }
    }
}
