/*
 * Base class for every camera source: it defines the enums shared with callers, a capability table
 * and a full set of virtual property commands. Each command returns Unsupported and sets its out
 * value to a neutral default. A subclass therefore overrides only what its device supports, and
 * callers must check the return value before using an out value. Zoom, mirror and rotate start as
 * supported; any other capability is off unless a subclass adds it. Cameras compare by reference,
 * and ToString gives the instance name for display.
 */
using System.Collections.Generic;
using System.Windows;

namespace com.dormetro.windows.CameraKit
{
    public class ICCamera : DependencyObject, System.IEquatable<ICCamera>
    {
        /// <summary>
        /// Keys of SupportCapability; any capability missing from the table counts as unsupported.
        /// </summary>
        public enum Capability
        {
            Zoom,
            Mirror,
            Rotate,
            Resolution,
            Exposure,
            AutoExposure,
            WhiteBalance,
            Focus,
            ManualFocus,
            PowerlineFrequency,
            Filter,
            Audio,
            Light,
            DeviceButtonLock,
            ROTATE_180,
            AUTO_FOCUS
        }

        /// <summary>
        /// Keys of the format dictionaries that pass through supportedFormats, setFormat and
        /// getFormat.
        /// </summary>
        public enum FormatKey
        {
            Width,
            Height,
            FPS,
            Resolution,
            FormatInfo,
            MediaType,
            MediaTypeGuid,
            AvgTimePerFrame
        }

        public enum MediaType
        {
            MJPEG,
            YUY2,
            NV12,
            RGB24
        }

        /// <summary>
        /// The explicit values keep Unsupported at 0, which is also the enum's default value.
        /// </summary>
        public enum CommandReturnValue
        {
            Unsupported = 0,
            Successed = 1,
            Failed = 2
        }

        /// <summary>
        /// Tells a getter which of a property's values to report: the range limits, the step, the
        /// default or the present setting.
        /// </summary>
        public enum PropertyValueType
        {
            Maximum = 0,
            Minimum = 1,
            Delta = 2,
            Default = 3,
            Current = 4
        }

        /// <summary>
        /// None is also the neutral value that getFrequency reports when the camera cannot give
        /// one.
        /// </summary>
        public enum PowerlineFrequency
        {
            _50Hz = 0,
            _60Hz = 1,
            None = 2
        }

        public enum FilterType
        {
            None = 0,
            BlackAndWhite,
            InvertedBW,
            RedOnBlack,
            YellowOnBlack,
            YellowOnBlue,
            WhiteOnBlue,
            InvertedColor,
            Grayscale,
            Sepia
        }

        public enum AutoFocusMode
        {
            Single = 0,
            Continuous = 1,
            Unknown = 2,
            CAM_AutoFoucs = 3
        }

        public enum CommandType
        {
            None,
            Snapshot,
            FocusButtonPress,
            FocusBegin,
            FocusEnd,
            FocusFailed,
            FocusAgain,
            SetToSingleFocus,
            SetToContinuousFocus,
            ReportExposureValue
        }

        public enum WirelessDeviceMode
        {
            None,
            WS01,
            IPCamera,
            VZX
        }

        /// <summary>
        /// Subclasses may add or clear entries; only an entry whose value is true counts as
        /// supported.
        /// </summary>
        protected Dictionary<Capability, bool> SupportCapability = new Dictionary<Capability, bool>();

        public ICCamera()
        {
            // These are set before any subclass constructor body runs, so a subclass can still
            // turn them off.
            SupportCapability[Capability.Zoom] = true;
            SupportCapability[Capability.Mirror] = true;
            SupportCapability[Capability.Rotate] = true;
        }

        /// <summary>
        /// Set by the subclass; screen sources use the screen's device name.
        /// </summary>
        public string UUID { get; set; }

        /// <summary>
        /// Also the display text, because ToString returns it; null until a subclass sets it.
        /// </summary>
        public string CameraInstanceName { get; set; }

        /// <summary>
        /// Frames delivered since the last FPS report.
        /// </summary>
        public int CameraFrames { get; set; }

        /// <summary>
        /// USB product name
        /// </summary>
        public virtual string Model
        {
            // Null by default; a subclass overrides it, as the screen source does with "Desktop".
            get { return null; }
        }

        public virtual string ShortModel
        {
            get { return null; }
        }

        /// <summary>
        /// Specifies the UVC device path
        /// </summary>
        public virtual string DevicePath
        {
            get { return null; }
        }

        /// <summary>
        /// USB Product ID (PID)
        /// </summary>
        public virtual string PID
        {
            get { return null; }
        }

        public bool hasCapability(Capability capability)
        {
            // ContainsKey is checked first, so a missing capability gives false instead of an
            // exception, and an entry stored as false also gives false.
            return SupportCapability.ContainsKey(capability) && SupportCapability[capability];
        }

        /// <summary>
        /// Prepare device when camera is newly attached to and want to interact with the camera.
        /// </summary>
        public virtual void PrepareToWork()
        {
        }

        /// <summary>
        /// Empty in the base class; a subclass overrides it when detaching needs work.
        /// </summary>
        public virtual void PrepareToDetach()
        {
        }

        /// <summary>
        /// Both update methods do nothing in the base class and are left for subclasses to
        /// override.
        /// </summary>
        public virtual void UpdateSelfInfoFast()
        {
        }

        public virtual void UpdateSelfInfoSlow()
        {
        }

        public override string ToString()
        {
            // Lets a camera be shown directly in WPF lists and combo boxes; gives null until
            // CameraInstanceName is set.
            return CameraInstanceName;
        }

        /// <summary>
        /// Cameras are the same only by reference; lists of cameras compare through this (Mono's DependencyObject.Equals is not implemented).
        /// </summary>
        public bool Equals(ICCamera other)
        {
            // Two distinct objects with the same UUID are not equal, and a null argument gives
            // false.
            return ReferenceEquals(this, other);
        }

        /// <returns>List of supported video formats</returns>
        public virtual List<Dictionary<FormatKey, object>> supportedFormats(bool isSupportFullFormats = false)
        {
            // A new empty list on each call, so callers can iterate the result without a null
            // check; the flag has no effect in the base class.
            return new List<Dictionary<FormatKey, object>>();
        }

        public virtual CommandReturnValue setFormat(Dictionary<FormatKey, object> format)
        {
            // Returns Unsupported for any format without storing it, so the current format stays
            // as it was.
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getFormat(out Dictionary<FormatKey, object> format)
        {
            // Null together with Unsupported; check the result before reading the dictionary.
            format = null;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setBrightness(short value)
        {
            // The value setters share this form: the base class returns Unsupported for any value
            // and stores nothing.
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getBrightness(out short value, PropertyValueType type = PropertyValueType.Current)
        {
            // The getters share this pattern: 0 and Unsupported for every requested type, so a 0
            // means something only when the result is Successed.
            value = 0;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setContrast(short value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getContrast(out short value, PropertyValueType type = PropertyValueType.Current)
        {
            value = 0;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setGamma(short value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getGamma(out short value, PropertyValueType type = PropertyValueType.Current)
        {
            value = 0;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setHue(short value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getHue(out short value, PropertyValueType type = PropertyValueType.Current)
        {
            value = 0;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setSaturation(short value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getSaturation(out short value, PropertyValueType type = PropertyValueType.Current)
        {
            value = 0;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setSharpness(short value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getSharpness(out short value, PropertyValueType type = PropertyValueType.Current)
        {
            value = 0;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setBacklightCompensation(short value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getBacklightCompensation(out short value, PropertyValueType type = PropertyValueType.Current)
        {
            value = 0;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setColorEnable(short value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getColorEnable(out short value, PropertyValueType type = PropertyValueType.Current)
        {
            value = 0;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setGain(short value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getGain(out short value, PropertyValueType type = PropertyValueType.Current)
        {
            value = 0;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setWhiteBalance(short value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getWhiteBalance(out short value, PropertyValueType type = PropertyValueType.Current)
        {
            value = 0;
            return CommandReturnValue.Unsupported;
        }

        /// <summary>
        /// Switch properties take a bool, and their getters report false when the property is
        /// unsupported.
        /// </summary>
        public virtual CommandReturnValue setAutoWhiteBalance(bool value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getAutoWhiteBalance(out bool value)
        {
            value = false;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setExposure(short value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getExposure(out short value, PropertyValueType type = PropertyValueType.Current)
        {
            value = 0;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setAutoExposure(bool value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getAutoExposure(out bool value)
        {
            value = false;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setFocus(short value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getFocus(out short value, PropertyValueType type = PropertyValueType.Current)
        {
            value = 0;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setAutoFocus(bool value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getAutoFocus(out bool value)
        {
            value = false;
            return CommandReturnValue.Unsupported;
        }

        /// <summary>
        /// Takes no value, unlike the setters; it is unsupported unless a subclass overrides it.
        /// </summary>
        public virtual CommandReturnValue startFocus()
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setAutoFocusMode(AutoFocusMode value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getAutoFocusMode(out AutoFocusMode value)
        {
            // Reports Unknown rather than Single, so an unsupported camera is not mistaken for one
            // in single-focus mode.
            value = AutoFocusMode.Unknown;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setFrequency(PowerlineFrequency value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getFrequency(out PowerlineFrequency value, PropertyValueType type = PropertyValueType.Current)
        {
            value = PowerlineFrequency.None;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setFilter(FilterType value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getFilter(out FilterType value)
        {
            // None is the filter whose value is 0, meaning no filter is applied.
            value = FilterType.None;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setLight(bool value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getLight(out bool value)
        {
            value = false;
            return CommandReturnValue.Unsupported;
        }

        /// <summary>
        /// Takes a bool rather than an angle; what true means is left to the subclass.
        /// </summary>
        public virtual CommandReturnValue setRotate(bool value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getRotate(out bool value)
        {
            value = false;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getFirmwareVersion(out string version)
        {
            // An empty string rather than null, so the version can be shown as text without a null
            // check.
            version = "";
            return CommandReturnValue.Unsupported;
        }
    }
}
