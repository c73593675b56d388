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

    /// <summary>
    /// Declares only Exposure and Focus, with their DirectShow values. DirectShowLib's enum also
    /// has Pan, Tilt, Roll, Zoom and Iris.
    /// </summary>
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
    internal class PropertyStore<TProperty, TFlags>
    {
        const int Minimum = 0;
        const int Maximum = 255;
        const int Step = 1;
        const int DefaultValue = 128;

        private readonly TFlags _auto;
        private readonly TFlags _autoAndManual;
        private readonly Dictionary<TProperty, KeyValuePair<int, TFlags>> _values = new Dictionary<TProperty, KeyValuePair<int, TFlags>>();

        public PropertyStore(TFlags auto, TFlags autoAndManual)
        {
            _auto = auto;
            _autoAndManual = autoAndManual;
        }

        public int GetRange(TProperty property, out int min, out int max, out int steppingDelta, out int defaultValue, out TFlags capsFlags)
        {
            min = Minimum;
            max = Maximum;
            steppingDelta = Step;
            defaultValue = DefaultValue;
            capsFlags = _autoAndManual;
            return 0;
        }

        /// <summary>
        /// Stores any value and flags and returns 0 without a range check, whereas a real camera
        /// driver can reject a value outside its range.
        /// </summary>
        public int Set(TProperty property, int value, TFlags flags)
        {
            lock (_values)
            {
                _values[property] = new KeyValuePair<int, TFlags>(value, flags);
            }
            return 0;
        }

        public int Get(TProperty property, out int value, out TFlags flags)
        {
            KeyValuePair<int, TFlags> stored;
            lock (_values)
            {
                if (!_values.TryGetValue(property, out stored))
                {
                    stored = new KeyValuePair<int, TFlags>(DefaultValue, _auto);
                }
            }
            value = stored.Key;
            flags = stored.Value;
            return 0;
        }
    }
}
