// Stand-in for DirectShowLib's camera property interfaces: values set on a device are kept on it and read back.
using System;
using System.Collections.Generic;

namespace DirectShowLib
{
    public enum VideoProcAmpProperty
    {
        Brightness = 0,
        Contrast,
        Hue,
        Saturation,
        Sharpness,
        Gamma,
        ColorEnable,
        WhiteBalance,
        BacklightCompensation,
        Gain
    }

    [Flags]
    public enum VideoProcAmpFlags
    {
        None = 0,
        Auto = 1,
        Manual = 2
    }

    public enum CameraControlProperty
    {
        Exposure = 4,
        Focus = 6
    }

    [Flags]
    public enum CameraControlFlags
    {
        None = 0,
        Auto = 1,
        Manual = 2
    }

    public partial interface IAMVideoProcAmp
    {
        int GetRange(VideoProcAmpProperty property, out int min, out int max, out int steppingDelta, out int defaultValue, out VideoProcAmpFlags flags);
        int Set(VideoProcAmpProperty property, int value, VideoProcAmpFlags flags);
        int Get(VideoProcAmpProperty property, out int value, out VideoProcAmpFlags flags);
    }

    public partial interface IAMCameraControl
    {
        int GetRange(CameraControlProperty property, out int min, out int max, out int steppingDelta, out int defaultValue, out CameraControlFlags flags);
        int Set(CameraControlProperty property, int value, CameraControlFlags flags);
        int Get(CameraControlProperty property, out int value, out CameraControlFlags flags);
    }

    public partial interface IAMStreamConfig
    {
        int GetNumberOfCapabilities(out int count, out int size);
        int GetStreamCaps(int index, out AMMediaType mediaType, IntPtr streamConfigCaps);
    }

    /// <summary>
    /// The properties of one device. Every property has the range 0..255, step 1, default 128; until it is set it reads
    /// its default value with the Auto flag.
    /// </summary>
    internal class PropertyStore<TProperty>
    {
        const int Minimum = 0;
        const int Maximum = 255;
        const int Step = 1;
        const int DefaultValue = 128;
        const int AutoAndManual = 3;
        const int Auto = 1;

        private readonly Dictionary<TProperty, int[]> _values = new Dictionary<TProperty, int[]>();

        public int GetRange(TProperty property, out int min, out int max, out int steppingDelta, out int defaultValue, out int capsFlags)
        {
            min = Minimum;
            max = Maximum;
            steppingDelta = Step;
            defaultValue = DefaultValue;
            capsFlags = AutoAndManual;
            return 0;
        }

        public int Set(TProperty property, int value, int flags)
        {
            lock (_values)
            {
                _values[property] = new[] { value, flags };
            }
            return 0;
        }

        public int Get(TProperty property, out int value, out int flags)
        {
            int[] stored;
            lock (_values)
            {
                if (!_values.TryGetValue(property, out stored))
                {
                    stored = new[] { DefaultValue, Auto };
                }
            }
            value = stored[0];
            flags = stored[1];
            return 0;
        }
    }
}
