/*
 * Describes a camera through two types: a value type that holds one video format, and an abstract
 * base class whose virtual methods act as safe defaults for a device. In the base class the
 * property getters and setters report CommandReturnValue.Unsupported, the lifecycle hooks do
 * nothing, and the identity properties return null. Subclasses override only what their device
 * supports. A capability table is filled in the constructor and read through hasCapability.
 * printCameraInfo pulls the format list from supportedFormats, so it prints nothing until a
 * subclass overrides that method.
 */
namespace com.dormetro.Presenter.CameraKit
{
    using System;
    using System.Collections.Generic;
    using DirectShowLib;

    /// <summary>
    /// The default value of this struct has width, height and fps of zero and an empty Guid, so
    /// resolutionString shows it as "Auto" and ToString gives it no media label.
    /// </summary>
    public struct VideoResolutionFormat
    {
        public int width;
        public int height;
        /// <summary>
        /// ToString only labels the MJPG and YUY2 subtypes; any other subtype, including an empty
        /// Guid, gets an empty label.
        /// </summary>
        public Guid mediaType;
        public int fps;

        /// <summary>
        /// When width = 0 and height = 0 are, it's the Auto option provided
        /// </summary>
        public string resolutionString
        {
            get
            {
                // Both dimensions must be zero to count as Auto; for example, width 0 with height
                // 480 falls through and gives "0 x 480", while 1920 and 1080 give "1920 x 1080".
                if (this.width == 0 && this.height == 0)
                {
                    return "Auto";
                }
                return this.width.ToString() + " x " + this.height.ToString();
            }
        }

        public override string ToString()
        {
            string media = "";
            if (this.mediaType == MediaSubType.MJPG)
            {
                media = "MJPG";
            }
            else if (this.mediaType == MediaSubType.YUY2)
            {
                media = "YUY2";
            }
            // For example, 1280, 720, MJPG and 30 give "1280x720 MJPG fps 30"; an unlabelled
            // subtype leaves two spaces before "fps".
            return (this.width + "x" + this.height + " " + media + " fps " + this.fps);
        }
    }

    /// <summary>
    /// Declares no abstract members, so a subclass compiles without overriding anything and
    /// inherits Unsupported, null or no-op behaviour for each member it leaves out.
    /// </summary>
    public abstract class Camera
    {
        #region Private-FIELDS

        /// <summary>
        /// Assigned once in the constructor and exposed read-only through uniqueID, so every Camera
        /// object gets its own value, even two objects for the same device.
        /// </summary>
        private Guid m_GUID;

        /// <summary>
        /// Stored and returned unchanged by uuid with no checks; it stays null until something sets
        /// it.
        /// </summary>
        private string m_UUID;
        private string m_CameraInstanceName;

        #endregion Private-FIELDS

        public virtual string uuid
        {
            get { return this.m_UUID; }
            set { this.m_UUID = value; }
        }

        public virtual Guid uniqueID
        {
            get { return this.m_GUID; }
        }

        /// <summary>
        /// USB product name
        /// </summary>
        public virtual string model
        {
            // The base returns null for model, shortModel, devicePath and PID, so callers must
            // handle null whenever a subclass does not override these.
            get { return null; }
        }

        public virtual string shortModel
        {
            get { return null; }
        }

        /// <summary>
        /// Specifies the UVC device path
        /// </summary>
        public virtual string devicePath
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

        public enum Capability
        {
            Zoom,
            Mirror,
            Rotate,
            Resolution,

            Exposure,
            AutoExposure,
            WhiteBalance,
            ManualFocus,

            WhiteBalanceMode,
            EffectMode,
            EnhancedMode
        }

        public enum AutoFocusMode
        {
            Unknown = 0,
            Once = 1,
            Continuous = 2
        }

        /// <summary>
        /// Members count up from 0 without gaps, so KBO_VK_POWER_ON is 19 and KBO_VK_MAX is 20,
        /// which equals the number of entries before it.
        /// </summary>
        public enum KEY_BIT_ORDER
        {
            KBO_VK_SNAP_AF = 0,
            KBO_VK_AF_MODE,
            KBO_VK_ZOOM_IN,
            KBO_VK_ZOOM_OUT,
            KBO_VK_EXP_INC,
            KBO_VK_EXP_DEC,
            KBO_VK_PLB,
            KBO_VK_CAPTURE,
            KBO_VK_VIDEO,
            KBO_VK_LEFT,
            KBO_VK_UP,
            KBO_VK_RIGHT,
            KBO_VK_DOWN,
            KBO_VK_MENU,
            KBO_VK_BACK,
            KBO_VK_FREEZE,
            KBO_VK_LAMP,
            KBO_VK_HDMI_SW,
            KBO_VK_HOME,
            KBO_VK_POWER_ON,
            KBO_VK_MAX
        }

        /// <summary>
        /// Unsupported is 0 and so is the enum's default value; the base methods return it, and the
        /// out values that come with it are placeholders that callers should not use.
        /// </summary>
        public enum CommandReturnValue
        {
            Unsupported = 0,
            Succeeded = 1,
            Failed = 2,
        }

        /// <summary>
        /// Lets one getter report a property's maximum, minimum, step, default or current value,
        /// depending on the value passed in.
        /// </summary>
        public enum PropertyValueType
        {
            Maximum = 0,
            Minimum = 1,
            Delta = 2,
            Default = 3,
            Current = 4
        }

        public enum PowerlineFrequency
        {
            _50Hz = 0,
            _60Hz = 1
        }

        public enum WhiteBalanceModeType
        {
            Auto = 0,
            Tungsten = 1,
            Fluorescent = 2,
            Calibration = 3,
            Manual = 4,
        }

        public enum EffectModeType
        {
            Normal = 0,
            Sepia = 1,
            High_Contrast = 2,
            Inverted_Color = 3,
            Grayscale = 4,
            Custom = 5,
        }

        public enum EnhancedModeType
        {
            Off = 0,
            On = 1,
            Auto = 2,
        }

        /// <summary>
        /// Protected so subclasses can add entries or turn them off; a capability with no entry
        /// counts as absent.
        /// </summary>
        protected Dictionary<Capability, bool> m_Capability = new Dictionary<Capability, bool>();

        public bool hasCapability(Capability capability)
        {
            // ContainsKey comes first so that a missing key returns false instead of throwing; for
            // example, Exposure gives false unless a subclass adds it.
            return m_Capability.ContainsKey(capability) && m_Capability[capability];
        }

        // Constructor
        public Camera()
        {
            this.m_GUID = Guid.NewGuid();
            // Runs before any subclass constructor body, so a subclass can still set these three
            // entries to false or add others after it.
            this.m_Capability[Capability.Zoom] = true;
            this.m_Capability[Capability.Mirror] = true;
            this.m_Capability[Capability.Rotate] = true;
        }

        /// <summary>
        /// Prepare device when camera is newly attached to and want to interact with the camera.
        /// Some check or device initialization procedures may require.
        /// </summary>
        public virtual void prepareToWork()
        {
        }

        public virtual void prepareToDetach()
        {
        }

        /// <summary>
        /// Reassign or Update camera information if the certain attribute has changed after connection is done. (e.g. Device Path)
        /// </summary>
        public virtual void updateSelfInfo()
        {
        }

        /// <returns>List of supported video formats</returns>
        public virtual List<VideoResolutionFormat> supportedFormats()
        {
            // Returns null rather than an empty list, which is why printCameraInfo checks for null
            // before looping.
            return null;
        }

        public virtual CommandReturnValue setFormat(VideoResolutionFormat format)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getFormat(out VideoResolutionFormat format)
        {
            // The out parameter must be assigned, and this default reads as "Auto" in
            // resolutionString, so check the return value before trusting the format.
            format = new VideoResolutionFormat();
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getDefaultFormat(out VideoResolutionFormat format)
        {
            format = new VideoResolutionFormat();
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setEffectMode(EffectModeType effectMode)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getEffectMode(out EffectModeType effectMode)
        {
            effectMode = EffectModeType.Normal;
            return CommandReturnValue.Unsupported;
        }

        public override string ToString()
        {
            // Returns null until CameraInstanceName has been assigned.
            return this.CameraInstanceName;
        }

        public void printCameraInfo()
        {
            // Goes through the virtual supportedFormats, so the output depends entirely on the
            // subclass; each format is written on its own line using the struct's ToString.
            List<VideoResolutionFormat> formats = this.supportedFormats();
            if (formats != null)
            {
                foreach (VideoResolutionFormat info in formats)
                {
                    Console.WriteLine(info.ToString());
                }
            }
        }

        public virtual CommandReturnValue setBrightness(short value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getBrightness(out short value, PropertyValueType type)
        {
            // The getters here set their out value to zero or the enum's first member only to meet
            // C#'s out-parameter rule; the value means nothing while the method returns
            // Unsupported.
            value = 0;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setContrast(short value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getContrast(out short value, PropertyValueType type)
        {
            value = 0;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setGamma(short value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getGamma(out short value, PropertyValueType type)
        {
            value = 0;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setHue(short value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getHue(out short value, PropertyValueType type)
        {
            value = 0;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setSaturation(short value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getSaturation(out short value, PropertyValueType type)
        {
            value = 0;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setSharpness(short value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getSharpness(out short value, PropertyValueType type)
        {
            value = 0;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setWhiteBalance(short value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getWhiteBalance(out short value, PropertyValueType type)
        {
            value = 0;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setAutoWhiteBalance(bool value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getAutoWhiteBalance(out bool value, PropertyValueType type)
        {
            value = false;
            return CommandReturnValue.Unsupported;
        }

        /// <summary>
        /// Takes the lock flag and the distance in one call, so a subclass gets both together.
        /// </summary>
        public virtual CommandReturnValue setFocus(bool isFocusLock, short focusDistance)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getFocus(out short value, PropertyValueType type)
        {
            value = 0;
            return CommandReturnValue.Unsupported;
        }

        //Get current focus value
        public virtual CommandReturnValue getFocusValue(out short value, PropertyValueType type)
        {
            // In the base this behaves exactly like getFocus; a subclass decides how the two
            // differ.
            value = 0;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setAutoExposureLock(bool value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getAutoExposureLock(out bool value)
        {
            value = false;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setExposure(short value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getExposure(out short value, PropertyValueType type)
        {
            value = 0;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getDefaultExposure(out short value)
        {
            value = 0;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getMinExposure(out short value)
        {
            // Unlike most getters here, this gives 1 rather than 0 even though it returns
            // Unsupported; getMaxExposure likewise gives 15.
            value = 1;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getMaxExposure(out short value)
        {
            value = 15;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setFrequency(PowerlineFrequency value)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getFrequency(out PowerlineFrequency value, PropertyValueType type)
        {
            // _50Hz is 0, the enum's default, and is set here only to assign the out parameter.
            value = PowerlineFrequency._50Hz;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setWhiteBalanceMode(WhiteBalanceModeType wbMode)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getWhiteBalanceMode(out WhiteBalanceModeType wbMode)
        {
            wbMode = WhiteBalanceModeType.Auto;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue setEnhancedMode(EnhancedModeType enhancedMode)
        {
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getEnhancedMode(out EnhancedModeType enhancedMode)
        {
            enhancedMode = EnhancedModeType.Off;
            return CommandReturnValue.Unsupported;
        }

        public virtual CommandReturnValue getFirmwareVersion(out String ver)
        {
            // Gives an empty string rather than null, so callers can use it without a null check
            // when the method returns Unsupported.
            ver = "";
            return CommandReturnValue.Unsupported;
        }

        public virtual void startFocus()
        {
        }

        #region Properties

        /// <summary>
        /// Virtual, so a subclass can compute the name; the base only stores whatever is assigned,
        /// and ToString returns it.
        /// </summary>
        public virtual string CameraInstanceName
        {
            get
            {
                return this.m_CameraInstanceName;
            }
            set
            {
                this.m_CameraInstanceName = value;
            }
        }

        #endregion Properties
    }
}
