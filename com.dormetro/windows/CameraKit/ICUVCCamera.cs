/*
 * Wraps a DirectShow UVC video device as an ICCamera. The constructor records the DsDevice and its
 * path. PrepareToWork builds a filter graph and finds the source filter and capture pin, and every
 * later read or write of an image setting goes through IAMVideoProcAmp or IAMCameraControl on that
 * source filter. supportedFormats enumerates the capture pin's stream capabilities, sorts and
 * trims them, and setFormat stores one and asks the stream proxy to restart. Setters and the
 * polling method UpdateSelfInfoSlow post NSNotificationCenter notifications describing changes,
 * and PrepareToDetach drops the references taken in PrepareToWork.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DirectShowLib;
using com.dormetro.windows.ToolKit;
using System.Windows.Forms;
using com.dormetro.windows.USBLibrary;
using System.Linq;
using System.Threading;

namespace com.dormetro.windows.CameraKit
{
    /// <summary>
    /// Holds per-instance state: the DirectShow objects created in PrepareToWork, the last polled
    /// value of each property, and one reusable Hashtable per polled notification kind. Calls that
    /// touch the device assume PrepareToWork has run. Before that, _baseFilter is null and the
    /// casts to IAMVideoProcAmp or IAMCameraControl yield null. Getters then return zero or their
    /// fallback values, and setters leave the hardware untouched.
    /// </summary>
    public class ICUVCCamera : ICCamera
    {
        /// <summary>
        /// These payload tables are reused for every post of their notification kind. Each is
        /// cleared and refilled before posting, so a receiver that keeps the Hashtable sees it
        /// overwritten by the next change of that kind. Only UpdateSelfInfoSlow uses them; the
        /// setters build a fresh Hashtable each time.
        /// </summary>
        readonly Hashtable _postFPSData = new Hashtable();
        readonly Hashtable _postPowerlineFrequencyChangedData = new Hashtable();
        readonly Hashtable _postBrightnessChangedData = new Hashtable();
        readonly Hashtable _postContrastChangedData = new Hashtable();
        readonly Hashtable _postGammaChangedData = new Hashtable();
        readonly Hashtable _postHueChangedData = new Hashtable();
        readonly Hashtable _postSaturationChangedData = new Hashtable();
        readonly Hashtable _postSharpnessChangedData = new Hashtable();
        readonly Hashtable _postWhitebalanceChangedData = new Hashtable();
        readonly Hashtable _postAutoWhitebalanceChangedData = new Hashtable();
        readonly Hashtable _postFocusChangedData = new Hashtable();
        readonly Hashtable _postAutoFocusChangedData = new Hashtable();

        /// <summary>
        /// Created in the constructor with its VideoDevPath set to the device path; PrepareToDetach
        /// only drops the reference.
        /// </summary>
        protected USBHidPort USB;
        public DsDevice Device { get; }
        /// <summary>
        /// This is the source filter added to _filterGraph for the device moniker. Every settings
        /// method casts it to IAMVideoProcAmp or IAMCameraControl, so it is the one handle for all
        /// property reads and writes.
        /// </summary>
        private IBaseFilter _baseFilter;
        private IFilterGraph2 _filterGraph;
        /// <summary>
        /// Capture pin 0 of the source filter; supportedFormats queries it as IAMStreamConfig.
        /// </summary>
        private IPin _pRaw;
        /// <summary>
        /// Counts failed attempts by PrepareToWork to add the source filter and is reset to 0 at
        /// the start of each PrepareToWork. It stays below 5 when an attempt succeeds and reaches 5
        /// only when all five attempts failed.
        /// </summary>
        public int retryTime_ToGetSource;
        /// <summary>
        /// Time of the last FPS post. It starts at DateTime.MinValue, so the first poll takes the
        /// FPS branch over a huge interval and posts a rate near 0.
        /// </summary>
        private DateTime _lastDateTime;
        /// <summary>
        /// Last values seen by UpdateSelfInfoSlow, one per polled property. They start at their
        /// type defaults, so the first poll after creation posts a change for every property whose
        /// live value differs from that default.
        /// </summary>
        private ICCamera.PowerlineFrequency _powerlineFrequency;
        private short _previousBrightness;
        private short _previousContrast;
        private short _previousGamma;
        private short _previousHue;
        private short _previousSaturation;
        private short _previousSharpness;
        private short _previousWhitebalanceValue;
        private bool _previousAutoWhitebalanceStatus;
        private short _previousFocusDistance;
        private bool _previousAutoFocusStatus;
        public bool IsAutoExposure { get; set; } = true;
        /// <summary>
        /// setAutoWhiteBalance sets this to the requested mode and echoes it in its notification;
        /// polling does not refresh it.
        /// </summary>
        public bool IsAutoWhiteBalance { get; set; } = true;
        /// <summary>
        /// Re-entrancy guard for UpdateSelfInfoSlow: while a poll is running, another call returns
        /// immediately instead of starting a second poll.
        /// </summary>
        private bool isDoingUpdateSelfInfoSlow;
        /// <summary>
        /// Format dictionary last accepted by setFormat, in the shape built by supportedFormats. It
        /// is null until the first setFormat, and getFormat returns it as is.
        /// </summary>
        private Dictionary<ICCamera.FormatKey, object> _videoFormat;
        /// <summary>
        /// Accepts an untyped device and treats it as a DsDevice; with null nothing is set and
        /// Device stays null. UUID and USB.VideoDevPath both take the device path, and resolution,
        /// powerline frequency and filter are marked supported. Any exception inside is caught and
        /// ignored. A device that is not a DsDevice therefore leaves the instance partly set up
        /// instead of failing construction.
        /// </summary>
        public ICUVCCamera(object device)
        {
            try
            {
                if (device != null)
                {
                    Device = device as DsDevice;
                    USB = new USBHidPort();
                    UUID = this.USB.VideoDevPath = this.Device.DevicePath;
                    SupportCapability[ICCamera.Capability.Resolution] = true;
                    SupportCapability[ICCamera.Capability.PowerlineFrequency] = true;
                    SupportCapability[ICCamera.Capability.Filter] = true;
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Builds a new filter graph and adds the device's source filter by moniker. It retries up
        /// to five times with a 500 ms pause after each failure, so a device that never becomes
        /// available costs about 2.5 s here. It then takes capture pin 0 for format queries.
        /// Exceptions are swallowed, and base.PrepareToWork runs in every case, including when
        /// Device is null.
        /// </summary>
        public override void PrepareToWork()
        {
            try
            {
                if (Device != null)
                {
                    _filterGraph = (IFilterGraph2)new FilterGraph();
                    retryTime_ToGetSource = 0;
                    while (retryTime_ToGetSource < 5)
                    {
                        // Only an HRESULT of exactly zero ends the loop; any other result,
                        // including a nonzero success code, counts as a failure and is retried.
                        if (_filterGraph.AddSourceFilterForMoniker(Device.Mon, null, Device.Name, out _baseFilter) == 0)
                        {
                            break;
                        }
                        Thread.Sleep(500);
                        retryTime_ToGetSource++;
                    }

                    _pRaw = DsFindPin.ByCategory(_baseFilter, PinCategory.Capture, 0);
                }
            }
            catch (Exception e)
            {

            }
            base.PrepareToWork();
        }

        /// <summary>
        /// Uses the device's friendly name, or "UVC Camera" when the name is null or empty, and
        /// falls back to the base class without a device. ShortModel below returns the same value.
        /// </summary>
        public override string Model
        {
            get
            {
                if (Device != null)
                {
                    return string.IsNullOrEmpty(Device.Name) ? "UVC Camera" : Device.Name;
                }
                return base.Model;
            }
        }

        public override string ShortModel
        {
            get
            {
                if (Device != null)
                {
                    return string.IsNullOrEmpty(Device.Name) ? "UVC Camera" : Device.Name;
                }
                return base.ShortModel;
            }
        }

        public override string DevicePath
        {
            get
            {
                if (Device != null)
                {
                    return Device.DevicePath;
                }
                return base.DevicePath;
            }
        }
        /// <summary>
        /// A polling step meant to be called repeatedly. About once per second it turns the frame
        /// counter into an FPS notification. When ICCamerasManager.IsSupportPolling is set, it also
        /// reads each image property from the device and posts the matching ...Changed notification
        /// only when the value differs from the one cached at the last poll. Polled
        /// brightness-to-sharpness and powerline posts carry "AutoImageAdjust" = true, which the
        /// setters' posts do not. White balance and focus are read only when the camera reports
        /// those capabilities.
        /// </summary>
        public override void UpdateSelfInfoSlow()
        {
            if (isDoingUpdateSelfInfoSlow)
                return;
            isDoingUpdateSelfInfoSlow = true;
            DateTime time = DateTime.Now;
            // This is the interval since the last FPS post in seconds; the frames counted in
            // CameraFrames over that interval give the rate.
            double seconds = (time - _lastDateTime).TotalSeconds;
            if (seconds >= 1)
            {
                _lastDateTime = time;
                // The rate is rounded down to one decimal. For example, 59 frames over 2.03 s
                // gives 29.06; times 10 that is 290.6, floored to 290, so 29.0 is posted.
                double FPS = Math.Floor(CameraFrames / seconds * 10) / 10;

                if (_postFPSData.Count > 0)
                {
                    _postFPSData.Clear();
                }
                _postFPSData.Add("Camera", this);
                _postFPSData.Add("FPS", FPS);
                NSNotificationCenter.defaultCenter.postNotification("UpdateFPS", this, _postFPSData);
                // Resetting the counter starts the count for the next interval, paired with the
                // _lastDateTime update above.
                CameraFrames = 0;
            }
            if (ICCamerasManager.IsSupportPolling)
            {
                ICCamera.PowerlineFrequency frequency;
                // The status is ignored. A failed read leaves the raw value at 0, which
                // getFrequency maps to None, so a failure is compared and possibly posted as a
                // change to None.
                getFrequency(out frequency, PropertyValueType.Current);
                if (_powerlineFrequency != frequency)
                {
                    if (_postPowerlineFrequencyChangedData.Count > 0)
                    {
                        _postPowerlineFrequencyChangedData.Clear();
                    }
                    _postPowerlineFrequencyChangedData.Add("Camera", this);
                    // Mode 0 stands for 50 Hz and 1 for 60 Hz, the same numbering setFrequency
                    // posts. For None or any other value no mode key is added, so receivers must
                    // handle a missing "PowerlineFrequencyMode".
                    if (frequency == ICCamera.PowerlineFrequency._50Hz)
                    {
                        _postPowerlineFrequencyChangedData.Add("PowerlineFrequencyMode", 0);
                    }
                    else if (frequency == ICCamera.PowerlineFrequency._60Hz)
                    {
                        _postPowerlineFrequencyChangedData.Add("PowerlineFrequencyMode", 1);
                    }
                    _postPowerlineFrequencyChangedData.Add("AutoImageAdjust", true);
                    NSNotificationCenter.defaultCenter.postNotification("PowerlineFrequencyChanged", this, _postPowerlineFrequencyChangedData);
                    _powerlineFrequency = frequency;
                }

                short value;///brightness
                // The returned status is ignored. A failed read yields 0, which is compared like a
                // real value and can post a change to 0; the same holds for the contrast, gamma,
                // hue, saturation and sharpness reads below.
                getBrightness(out value, PropertyValueType.Current);
                if (_previousBrightness != value)
                {
                    if (_postBrightnessChangedData.Count > 0)
                    {
                        _postBrightnessChangedData.Clear();
                    }
                    _postBrightnessChangedData.Add("Camera", this);
                    _postBrightnessChangedData.Add("BrightnessValue", value);
                    _postBrightnessChangedData.Add("AutoImageAdjust", true);
                    NSNotificationCenter.defaultCenter.postNotification("BrightnessChanged", this, _postBrightnessChangedData);
                    _previousBrightness = value;
                }

                short contrast;
                getContrast(out contrast, PropertyValueType.Current);
                if (_previousContrast != contrast)
                {
                    if (_postContrastChangedData.Count > 0)
                    {
                        _postContrastChangedData.Clear();
                    }
                    _postContrastChangedData.Add("Camera", this);
                    _postContrastChangedData.Add("ContrastValue", contrast);
                    _postContrastChangedData.Add("AutoImageAdjust", true);
                    NSNotificationCenter.defaultCenter.postNotification("ContrastChanged", this, _postContrastChangedData);
                    _previousContrast = contrast;
                }

                short gamma;
                getGamma(out gamma, PropertyValueType.Current);
                if (_previousGamma != gamma)
                {
                    if (_postGammaChangedData.Count > 0)
                    {
                        _postGammaChangedData.Clear();
                    }
                    _postGammaChangedData.Add("Camera", this);
                    _postGammaChangedData.Add("GammaValue", gamma);
                    _postGammaChangedData.Add("AutoImageAdjust", true);
                    NSNotificationCenter.defaultCenter.postNotification("GammaChanged", this, _postGammaChangedData);
                    _previousGamma = gamma;
                }

                short hue;
                getHue(out hue, PropertyValueType.Current);
                if (_previousHue != hue)
                {
                    if (_postHueChangedData.Count > 0)
                    {
                        _postHueChangedData.Clear();
                    }
                    _postHueChangedData.Add("Camera", this);
                    _postHueChangedData.Add("HueValue", hue);
                    _postHueChangedData.Add("AutoImageAdjust", true);
                    NSNotificationCenter.defaultCenter.postNotification("HueChanged", this, _postHueChangedData);
                    _previousHue = hue;
                }

                short saturation;
                getSaturation(out saturation, PropertyValueType.Current);
                if (_previousSaturation != saturation)
                {
                    if (_postSaturationChangedData.Count > 0)
                    {
                        _postSaturationChangedData.Clear();
                    }
                    _postSaturationChangedData.Add("Camera", this);
                    _postSaturationChangedData.Add("SaturationValue", saturation);
                    _postSaturationChangedData.Add("AutoImageAdjust", true);
                    NSNotificationCenter.defaultCenter.postNotification("SaturationChanged", this, _postSaturationChangedData);
                    _previousSaturation = saturation;
                }

                short sharpness;
                getSharpness(out sharpness, PropertyValueType.Current);
                if (_previousSharpness != sharpness)
                {
                    if (_postSharpnessChangedData.Count > 0)
                    {
                        _postSharpnessChangedData.Clear();
                    }
                    _postSharpnessChangedData.Add("Camera", this);
                    _postSharpnessChangedData.Add("SharpnessValue", sharpness);
                    _postSharpnessChangedData.Add("AutoImageAdjust", true);
                    NSNotificationCenter.defaultCenter.postNotification("SharpnessChanged", this, _postSharpnessChangedData);
                    _previousSharpness = sharpness;
                }

                // White balance is polled only when hasCapability reports it. Its notifications
                // carry no AutoImageAdjust key, unlike the image-adjust posts above.
                if (hasCapability(ICCamera.Capability.WhiteBalance))
                {
                    short whiteBalanceValue;
                    getWhiteBalance(out whiteBalanceValue, PropertyValueType.Current);
                    if (_previousWhitebalanceValue != whiteBalanceValue)
                    {
                        if (_postWhitebalanceChangedData.Count > 0)
                        {
                            _postWhitebalanceChangedData.Clear();
                        }
                        _postWhitebalanceChangedData.Add("Camera", this);
                        _postWhitebalanceChangedData.Add("WhitebalanceValue", whiteBalanceValue);
                        NSNotificationCenter.defaultCenter.postNotification("WhitebalanceChanged", this, _postWhitebalanceChangedData);
                        _previousWhitebalanceValue = whiteBalanceValue;
                    }

                    bool whiteBalanceMode;
                    // getAutoWhiteBalance reports true when the flag read fails or is neither Auto
                    // nor Manual, so a camera whose mode cannot be read appears automatic here.
                    getAutoWhiteBalance(out whiteBalanceMode);
                    if (_previousAutoWhitebalanceStatus != whiteBalanceMode)
                    {
                        if (_postAutoWhitebalanceChangedData.Count > 0)
                        {
                            _postAutoWhitebalanceChangedData.Clear();
                        }
                        _postAutoWhitebalanceChangedData.Add("Camera", this);
                        _postAutoWhitebalanceChangedData.Add("AutoWhitebalanceStatus", whiteBalanceMode);
                        NSNotificationCenter.defaultCenter.postNotification("AutoWhitebalanceChanged", this, _postAutoWhitebalanceChangedData);
                        _previousAutoWhitebalanceStatus = whiteBalanceMode;
                    }
                }

                // Focus is polled only with the ManualFocus capability. getFocus and getAutoFocus
                // run their reads through Dispatcher.Invoke rather than directly on this thread.
                if (hasCapability(ICCamera.Capability.ManualFocus))
                {

                    short focusValue;
                    getFocus(out focusValue, PropertyValueType.Current);
                    if (_previousFocusDistance != focusValue)
                    {
                        if (_postFocusChangedData.Count > 0)
                        {
                            _postFocusChangedData.Clear();
                        }
                        _postFocusChangedData.Add("Camera", this);
                        _postFocusChangedData.Add("FocusValue", focusValue);
                        NSNotificationCenter.defaultCenter.postNotification("FocusChanged", this, _postFocusChangedData);
                        _previousFocusDistance = focusValue;
                    }

                    bool focusMode;
                    // getAutoFocus reports false when the control is missing or the flag is
                    // anything but Auto, the opposite fallback from white balance.
                    getAutoFocus(out focusMode);
                    if (_previousAutoFocusStatus != focusMode)
                    {
                        if (_postAutoFocusChangedData.Count > 0)
                        {
                            _postAutoFocusChangedData.Clear();
                        }
                        _postAutoFocusChangedData.Add("Camera", this);
                        _postAutoFocusChangedData.Add("AutoFocusStatus", focusMode);
                        NSNotificationCenter.defaultCenter.postNotification("AutoFocusChanged", this, _postAutoFocusChangedData);
                        _previousAutoFocusStatus = focusMode;
                    }
                }
            }
            // Clearing the guard lets the next poll run.
            isDoingUpdateSelfInfoSlow = false;
        }

        /// <summary>
        /// Lists the capture pin's stream capabilities as format dictionaries with Width, Height,
        /// MediaType, MediaTypeGuid, AvgTimePerFrame, FPS, Resolution ("WxH") and FormatInfo. Only
        /// VideoInfo entries with MJPG, YUY2, NV12 or RGB24 subtypes are kept. The list is sorted
        /// by pixel area, largest first. Unless isSupportFullFormats is true, it is reduced to one
        /// entry per resolution. Then, for devices whose path lacks "vid_1778", it is cut after the
        /// first entry below 640x480. Without a pin supporting IAMStreamConfig, or after an
        /// exception, it returns whatever was collected, possibly nothing.
        /// </summary>
        public override List<Dictionary<ICCamera.FormatKey, object>> supportedFormats(bool isSupportFullFormats = false)
        {
            List<Dictionary<ICCamera.FormatKey, object>> avaliableFormats = new List<Dictionary<ICCamera.FormatKey, object>>();

            try
            {
                IAMStreamConfig ams_sc = _pRaw as IAMStreamConfig;
                if (ams_sc == null)
                {
                    return avaliableFormats;
                }
                // iCount is the number of capability entries, and iSize is the byte size of the
                // caps structure GetStreamCaps fills for each. One buffer of that size is
                // allocated, reused for every entry, and freed after the loop.
                ams_sc.GetNumberOfCapabilities(out int iCount, out int iSize);
                var scc = Marshal.AllocCoTaskMem(iSize);
                AMMediaType mediaConfig = null;

                if (ICCamerasManager.IsSupportLog)
                {
                    var ht = new Hashtable {
                        { "0",Thread.CurrentThread.ManagedThreadId},
                        { "1",this.CameraInstanceName+"   video Stream format Count "+iCount.ToString()},
                    };
                    NSNotificationCenter.defaultCenter.postNotification("Logger", this, ht);
                }

                /*
                 * Following three formats are supported camera format.
                 * https://msdn.microsoft.com/en-us/library/windows/desktop/dd375535(v=vs.85).aspx
                 * YUY2    16    Uncompressed format    4:2:2    Y, U, V    4:   2:2 Y sample at every pixel, U and V sampled at every second pixel horizontally on each line. A macropixel contains 2 pixels in 1 u_int32.
                 * NV12     8    Uncompressed format    4:2:0    Y, U:V    4:2:0    Y plane followed immediately by an interleaved U/V plane.
                 * MJPG    12    Compressed video format
                 */
                for (int j = 0; j < iCount; j++)
                {
                    // Each call hands back a new AMMediaType. Both the kept path and the skipped
                    // path free it with DsUtils.FreeAMMediaType before the next iteration.
                    ams_sc.GetStreamCaps(j, out mediaConfig, scc);
                    if (mediaConfig.formatType == FormatType.VideoInfo)
                    {
                        if (mediaConfig.subType == MediaSubType.MJPG ||
                            mediaConfig.subType == MediaSubType.YUY2 ||
                            mediaConfig.subType == MediaSubType.NV12 ||
                            mediaConfig.subType == MediaSubType.RGB24)
                        {
                            // For VideoInfo formats, formatPtr points at a VIDEOINFOHEADER. It is
                            // copied into a managed struct to read the bitmap size and the frame
                            // duration.
                            VideoInfoHeader videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(mediaConfig.formatPtr, typeof(VideoInfoHeader));

                            if (ICCamerasManager.IsSupportLog)
                            {
                                var ht = new Hashtable()
                                {
                                    {"0",Thread.CurrentThread.ManagedThreadId},
                                    {"1", (
                                        "video Stream format " + j.ToString()
                                        + "\r\n" + "mediaConfig.formatType " + mediaConfig.formatType.ToString()
                                        + "\r\n" + "mediaConfig.subType " + mediaConfig.subType.ToString()
                                        + "\r\n" + "videoInfoHeader w " + videoInfoHeader.BmiHeader.Width.ToString()
                                        + "\r\n" + "videoInfoHeader h " + videoInfoHeader.BmiHeader.Height.ToString()
                                        + "\r\n" + "videoInfoHeader avgT " + videoInfoHeader.AvgTimePerFrame.ToString()
                                        + "\r\n")
                                    }
                                };
                                NSNotificationCenter.defaultCenter.postNotification("Logger", this, ht);
                            }
                            var dicSize = new Dictionary<ICCamera.FormatKey, object>
                            {
                                { ICCamera.FormatKey.Width, videoInfoHeader.BmiHeader.Width },
                                { ICCamera.FormatKey.Height, videoInfoHeader.BmiHeader.Height },
                            };
                            // Starts as MJPEG, but the chain below assigns the matching value for
                            // each of the four accepted subtypes, so every entry gets its own
                            // media type.
                            var mt = ICCamera.MediaType.MJPEG;
                            if (mediaConfig.subType == MediaSubType.MJPG)
                            {
                                mt = ICCamera.MediaType.MJPEG;
                            }
                            else if (mediaConfig.subType == MediaSubType.YUY2)
                            {
                                mt = ICCamera.MediaType.YUY2;
                            }
                            else if (mediaConfig.subType == MediaSubType.NV12)
                            {
                                mt = ICCamera.MediaType.NV12;
                            }
                            else if (mediaConfig.subType == MediaSubType.RGB24)
                            {
                                mt = ICCamera.MediaType.RGB24;
                            }
                            dicSize.Add(ICCamera.FormatKey.MediaType, mt);
                            // MediaTypeGuid keeps the raw DirectShow subtype GUID next to the
                            // MediaType enum value.
                            dicSize.Add(ICCamera.FormatKey.MediaTypeGuid, mediaConfig.subType);

                            // AvgTimePerFrame is in 100 ns units, so 10,000,000 divided by it
                            // gives whole frames per second with the fraction dropped: 333,333
                            // gives 30 and 666,666 gives 15. A zero duration is reported as 0 FPS
                            // instead of dividing by zero.
                            int fps = videoInfoHeader.AvgTimePerFrame == 0 ? 0 : (int)(10000000 / videoInfoHeader.AvgTimePerFrame);
                            dicSize.Add(ICCamera.FormatKey.AvgTimePerFrame, videoInfoHeader.AvgTimePerFrame);
                            dicSize.Add(ICCamera.FormatKey.FPS, fps);

                            // Resolution is the "WxH" string that getWanttedVideoFormats and
                            // setFormat compare. Entries with equal strings count as the same
                            // resolution regardless of media type or FPS.
                            dicSize.Add(ICCamera.FormatKey.Resolution, string.Format("{0}x{1}", videoInfoHeader.BmiHeader.Width, videoInfoHeader.BmiHeader.Height));

                            dicSize.Add(ICCamera.FormatKey.FormatInfo,
                                string.Format("{0}x{1} {2}, FPS {3}",
                                videoInfoHeader.BmiHeader.Width, videoInfoHeader.BmiHeader.Height,
                                mt.ToString(),
                                fps
                                ));
                            avaliableFormats.Add(dicSize);
                            DsUtils.FreeAMMediaType(mediaConfig);
                            // continue skips the unsupported-format logging below; this entry's
                            // media type has already been freed.
                            continue;
                        }
                    }

                    if (ICCamerasManager.IsSupportLog)
                    {

                        VideoInfoHeader videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(mediaConfig.formatPtr, typeof(VideoInfoHeader));

                        var ht = new Hashtable()
                        {
                            {"0",Thread.CurrentThread.ManagedThreadId},
                            {"1", (
                        "NOT SUPPORT "
                        + "\r\n" + "video Stream format " + j.ToString()
                        + "\r\n" + "mediaConfig.formatType " + mediaConfig.formatType.ToString()
                        + "\r\n" + "mediaConfig.subType " + mediaConfig.subType.ToString()
                        + "\r\n" + "videoInfoHeader w " + videoInfoHeader.BmiHeader.Width.ToString()
                        + "\r\n" + "videoInfoHeader h " + videoInfoHeader.BmiHeader.Height.ToString()
                        + "\r\n" + "videoInfoHeader avgT " + videoInfoHeader.AvgTimePerFrame.ToString()
                        + "\r\n") }
                        };
                        NSNotificationCenter.defaultCenter.postNotification("Logger", this, ht);
                    }
                    DsUtils.FreeAMMediaType(mediaConfig);
                }
                Marshal.FreeCoTaskMem(scc);

                // Sorts descending by width times height, since y is compared to x, so 1920x1080
                // (2,073,600) comes before 1280x720 (921,600). List.Sort is unstable, so entries
                // with equal area can come out in any order, which affects which one
                // getWanttedVideoFormats treats as first.
                avaliableFormats.Sort(delegate (Dictionary<ICCamera.FormatKey, object> x, Dictionary<ICCamera.FormatKey, object> y)
                {
                    return ((Convert.ToInt32(y[ICCamera.FormatKey.Width]) * Convert.ToInt32(y[ICCamera.FormatKey.Height])).CompareTo
                    (Convert.ToInt32(x[ICCamera.FormatKey.Width]) * Convert.ToInt32(x[ICCamera.FormatKey.Height])));
                });

                // Without isSupportFullFormats, the list keeps one entry per resolution, chosen by
                // getWanttedVideoFormats.
                if (!isSupportFullFormats)
                {
                    avaliableFormats = getWanttedVideoFormats(avaliableFormats);
                }

                // Trimming is skipped when Device is null or the device path contains "vid_1778",
                // matched case-sensitively.
                if (Device != null && Device.DevicePath.IndexOf("vid_1778") < 0)
                {
                    var resolutions = new List<Dictionary<ICCamera.FormatKey, object>>();
                    foreach (var resolution in avaliableFormats)
                    {
                        // Because the list is sorted largest first, every entry at or above
                        // 640x480 (307,200 pixels) is kept, and the loop stops after adding the
                        // first smaller one. Example: 1280x720, 640x480, 320x240, 160x120 becomes
                        // 1280x720, 640x480, 320x240.
                        if (Convert.ToInt32(resolution[ICCamera.FormatKey.Width]) * Convert.ToInt32(resolution[ICCamera.FormatKey.Height])
                            >= 640 * 480)
                        {
                            resolutions.Add(resolution);
                        }
                        else
                        {
                            resolutions.Add(resolution);
                            break;
                        }
                    }
                    avaliableFormats = resolutions;
                }
            }
            catch (Exception e)
            {
                // A failure is reported only through the Logger notification, and only when
                // logging is on. The caller still receives the list as it stood when the exception
                // occurred.
                if (ICCamerasManager.IsSupportLog == true)
                {
                    var ht = new Hashtable {
                    {"0", Thread.CurrentThread.ManagedThreadId},
                    {"1", e.ToString ()}
                };

                    NSNotificationCenter.defaultCenter.postNotification("Logger", this, ht);
                }
            }

            return avaliableFormats;
        }

        /// <summary>
        /// Reduces the list to one format per Resolution string, in the order each resolution first
        /// appears. For a repeated resolution it starts from the first entry and replaces it with
        /// the first MJPEG entry whose FPS is at least that first entry's FPS; if none qualifies,
        /// the first entry stays. Example: 1280x720 YUY2 at 10 FPS followed by MJPEG at 30 FPS
        /// yields the MJPEG entry. 1280x720 YUY2 at 10 FPS followed by MJPEG at 5 FPS keeps the
        /// YUY2 entry.
        /// </summary>
        private List<Dictionary<ICCamera.FormatKey, object>> getWanttedVideoFormats(List<Dictionary<ICCamera.FormatKey, object>> source)
        {
            List<Dictionary<ICCamera.FormatKey, object>> result = new List<Dictionary<ICCamera.FormatKey, object>>();
            for (int i = 0; i < source.Count; i++)
            {
                // Skips a resolution already placed in result. Entries without a Resolution key
                // never match, and source[i] itself must have the key or the dictionary indexer
                // throws.
                if (result.Where(dict => dict.ContainsKey(ICCamera.FormatKey.Resolution) && dict[ICCamera.FormatKey.Resolution].ToString() == source[i][ICCamera.FormatKey.Resolution].ToString()).ToList().Count <= 0)
                {
                    var filterDicts = source.Where(dict => dict.ContainsKey(ICCamera.FormatKey.Resolution) && dict[ICCamera.FormatKey.Resolution].ToString() == source[i][ICCamera.FormatKey.Resolution].ToString()).ToList();
                    if (filterDicts.Count > 0)
                    {
                        var dstFilter = filterDicts[0];
                        if (filterDicts.Count > 1)
                        {
                            foreach (var filterDict in filterDicts)
                            {
                                // MediaType is stored as the enum, so ToString followed by
                                // Enum.Parse gives back the same value. dstFilter is still the
                                // first entry whenever this comparison runs, because the loop
                                // breaks on the first match.
                                if (Convert.ToInt32(filterDict[ICCamera.FormatKey.FPS]) >= Convert.ToInt32(dstFilter[ICCamera.FormatKey.FPS]) &&
                                    (ICCamera.MediaType)Enum.Parse(typeof(ICCamera.MediaType), filterDict[ICCamera.FormatKey.MediaType].ToString(), true) == ICCamera.MediaType.MJPEG)
                                {
                                    dstFilter = filterDict;
                                    break;
                                }
                            }
                        }

                        result.Add(dstFilter);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Holds the instance lock while comparing the requested Resolution string with the stored
        /// one. Only a different resolution, or no stored format, replaces _videoFormat and
        /// restarts the stream through ICCameraStreamProxy.sharedProxy. Choosing another media type
        /// or FPS at the same resolution neither stores nor restarts. ResolutionChanged is posted
        /// with the requested format in every case, and the format must contain a Resolution key.
        /// </summary>
        public override ICCamera.CommandReturnValue setFormat(Dictionary<ICCamera.FormatKey, object> format)
        {
            lock (this)
            {
                if (_videoFormat == null || _videoFormat[ICCamera.FormatKey.Resolution].ToString() != format[ICCamera.FormatKey.Resolution].ToString())
                {
                    _videoFormat = format;
                    ICCameraStreamProxy.sharedProxy.restartStream(this);
                }
                Hashtable info = new Hashtable {
                { "Camera",this},
                { "Format", format }
            };
                NSNotificationCenter.defaultCenter.postNotification("ResolutionChanged", this, info);
            }
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Returns the stored dictionary itself, or null before any setFormat. It reads without the
        /// lock that setFormat holds.
        /// </summary>
        public override ICCamera.CommandReturnValue getFormat(out Dictionary<ICCamera.FormatKey, object> format)
        {
            format = _videoFormat;
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Writes through SetVideoPropertyValue, which always uses the Manual flag and swallows
        /// failures, then posts BrightnessChanged with the requested value. The result is Successed
        /// whether or not the device accepted the value. The contrast, gamma, hue, saturation and
        /// sharpness setters below follow the same pattern with their own keys.
        /// </summary>
        public override ICCamera.CommandReturnValue setBrightness(short value)
        {
            SetVideoPropertyValue(VideoProcAmpProperty.Brightness, value);
            Hashtable info = new Hashtable {
                { "Camera",this},
                { "BrightnessValue", value }
            };
            NSNotificationCenter.defaultCenter.postNotification("BrightnessChanged", this, info);
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// The type is passed through: Current reads the live value, and the other types read from
        /// the property's GetRange.
        /// </summary>
        public override ICCamera.CommandReturnValue getBrightness(out short value, PropertyValueType type)
        {
            return GetVideoPropertyValue(VideoProcAmpProperty.Brightness, out value, type);
        }

        public override ICCamera.CommandReturnValue setContrast(short value)
        {
            SetVideoPropertyValue(VideoProcAmpProperty.Contrast, value);
            Hashtable info = new Hashtable {
                { "Camera",this},
                { "ContrastValue", value }
            };
            NSNotificationCenter.defaultCenter.postNotification("ContrastChanged", this, info);
            return ICCamera.CommandReturnValue.Successed;
        }

        public override ICCamera.CommandReturnValue getContrast(out short value, PropertyValueType type)
        {
            return GetVideoPropertyValue(VideoProcAmpProperty.Contrast, out value, type);
        }

        public override ICCamera.CommandReturnValue setGamma(short value)
        {
            SetVideoPropertyValue(VideoProcAmpProperty.Gamma, value);
            Hashtable info = new Hashtable {
                { "Camera",this},
                { "GammaValue", value }
            };
            NSNotificationCenter.defaultCenter.postNotification("GammaChanged", this, info);
            return ICCamera.CommandReturnValue.Successed;
        }

        public override ICCamera.CommandReturnValue getGamma(out short value, PropertyValueType type)
        {
            return GetVideoPropertyValue(VideoProcAmpProperty.Gamma, out value, type);
        }

        public override ICCamera.CommandReturnValue setHue(short value)
        {
            SetVideoPropertyValue(VideoProcAmpProperty.Hue, value);
            Hashtable info = new Hashtable {
                { "Camera",this},
                { "HueValue", value }
            };
            NSNotificationCenter.defaultCenter.postNotification("HueChanged", this, info);
            return ICCamera.CommandReturnValue.Successed;
        }

        public override ICCamera.CommandReturnValue getHue(out short value, PropertyValueType type)
        {
            return GetVideoPropertyValue(VideoProcAmpProperty.Hue, out value, type);
        }

        public override ICCamera.CommandReturnValue setSaturation(short value)
        {
            SetVideoPropertyValue(VideoProcAmpProperty.Saturation, value);
            Hashtable info = new Hashtable {
                { "Camera",this},
                { "SaturationValue", value }
            };
            NSNotificationCenter.defaultCenter.postNotification("SaturationChanged", this, info);
            return ICCamera.CommandReturnValue.Successed;
        }

        public override ICCamera.CommandReturnValue getSaturation(out short value, PropertyValueType type)
        {
            return GetVideoPropertyValue(VideoProcAmpProperty.Saturation, out value, type);
        }

        public override ICCamera.CommandReturnValue setSharpness(short value)
        {
            SetVideoPropertyValue(VideoProcAmpProperty.Sharpness, value);
            Hashtable info = new Hashtable {
                { "Camera",this},
                { "SharpnessValue", value }
            };
            NSNotificationCenter.defaultCenter.postNotification("SharpnessChanged", this, info);
            return ICCamera.CommandReturnValue.Successed;
        }

        public override ICCamera.CommandReturnValue getSharpness(out short value, PropertyValueType type)
        {
            return GetVideoPropertyValue(VideoProcAmpProperty.Sharpness, out value, type);
        }

        /// <summary>
        /// Writes without posting a notification, as do setColorEnable and setGain;
        /// UpdateSelfInfoSlow does not poll these three either.
        /// </summary>
        public override ICCamera.CommandReturnValue setBacklightCompensation(short value)
        {
            SetVideoPropertyValue(VideoProcAmpProperty.BacklightCompensation, value);
            return ICCamera.CommandReturnValue.Successed;
        }

        public override ICCamera.CommandReturnValue getBacklightCompensation(out short value, PropertyValueType type)
        {
            return GetVideoPropertyValue(VideoProcAmpProperty.BacklightCompensation, out value, type);
        }

        public override ICCamera.CommandReturnValue setColorEnable(short value)
        {
            SetVideoPropertyValue(VideoProcAmpProperty.ColorEnable, value);
            return ICCamera.CommandReturnValue.Successed;
        }

        public override ICCamera.CommandReturnValue getColorEnable(out short value, PropertyValueType type)
        {
            return GetVideoPropertyValue(VideoProcAmpProperty.ColorEnable, out value, type);
        }

        public override ICCamera.CommandReturnValue setGain(short value)
        {
            SetVideoPropertyValue(VideoProcAmpProperty.Gain, value);
            return ICCamera.CommandReturnValue.Successed;
        }

        public override ICCamera.CommandReturnValue getGain(out short value, PropertyValueType type)
        {
            return GetVideoPropertyValue(VideoProcAmpProperty.Gain, out value, type);
        }
        /// <summary>
        /// setFocus sets this just before calling setAutoFocus(false). The flag tells that call to
        /// skip re-reading and rewriting focus, since the manual value was just written;
        /// setAutoFocus clears it on every call.
        /// </summary>
        bool _isFocusChanged;
        /// <summary>
        /// Writes the focus value with the Manual flag, then switches auto focus off through
        /// setAutoFocus, which only posts AutoFocusChanged false because of the flag. Finally it
        /// posts FocusChanged, so a listener receives AutoFocusChanged before FocusChanged.
        /// </summary>
        public override ICCamera.CommandReturnValue setFocus(short value)
        {
            _isFocusChanged = true;
            SetCameraControlFlag(CameraControlProperty.Focus, value, CameraControlFlags.Manual);
            setAutoFocus(false);
            Hashtable info = new Hashtable {
                { "Camera",this},
                { "FocusValue", value }
            };
            NSNotificationCenter.defaultCenter.postNotification("FocusChanged", this, info);
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Runs the control read through Dispatcher.Invoke and copies the captured value out
        /// afterwards, since an out parameter cannot be assigned inside a lambda. It always returns
        /// Successed, and a failed read gives 0.
        /// </summary>
        public override ICCamera.CommandReturnValue getFocus(out short value, PropertyValueType type)
        {
            short tempValue = 0;
            Dispatcher.Invoke(() =>
            {
                GetCameraControlValue(CameraControlProperty.Focus, out tempValue, type);
            });
            value = tempValue;
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// When called directly, it reads the current focus and writes it back with the Auto or
        /// Manual flag; that write is what switches the mode on the camera. After setFocus, the
        /// flag makes it skip the write. Either way it clears the flag and posts AutoFocusChanged
        /// with the requested value, not a value read back.
        /// </summary>
        public override ICCamera.CommandReturnValue setAutoFocus(bool value)
        {
            if (!_isFocusChanged)
            {
                short focus;
                this.getFocus(out focus, PropertyValueType.Current);

                if (value)
                {
                    SetCameraControlFlag(CameraControlProperty.Focus, focus, CameraControlFlags.Auto);
                }
                else
                {
                    SetCameraControlFlag(CameraControlProperty.Focus, focus, CameraControlFlags.Manual);
                }
            }
            _isFocusChanged = false;
            Hashtable info = new Hashtable {
                { "Camera",this},
                { "AutoFocusStatus", value }
            };
            NSNotificationCenter.defaultCenter.postNotification("AutoFocusChanged", this, info);
            return ICCamera.CommandReturnValue.Successed;
        }

        public override ICCamera.CommandReturnValue getAutoFocus(out bool value)
        {
            bool tempValue = true;
            // Reads only the Focus flags and discards the value. Without IAMCameraControl,
            // tempFlags stays None and the result is false, and any flag other than exactly Auto
            // also maps to false.
            Dispatcher.Invoke(() =>
            {
                CameraControlFlags tempFlags = CameraControlFlags.None;

                IAMCameraControl cameraControl = _baseFilter as IAMCameraControl;

                if (cameraControl != null)
                {
                    int hr = cameraControl.Get(CameraControlProperty.Focus, out var lp, out tempFlags);
                }

                switch (tempFlags)
                {
                    case CameraControlFlags.Auto:
                        tempValue = true;
                        break;
                    default:
                    case CameraControlFlags.Manual:
                        tempValue = false;
                        break;
                }
            });
            value = tempValue;
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// The same handshake as _isFocusChanged, here between setExposure and setAutoExposure.
        /// </summary>
        bool _isExposureChanged;
        /// <summary>
        /// Writes exposure with the Manual flag and turns auto exposure off. Only
        /// AutoExposureChanged is posted; no notification carries the exposure value itself.
        /// </summary>
        public override ICCamera.CommandReturnValue setExposure(short value)
        {
            _isExposureChanged = true;
            SetCameraControlFlag(CameraControlProperty.Exposure, value, CameraControlFlags.Manual);
            setAutoExposure(false);
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Unlike getFocus, this reads directly on the calling thread. The status from
        /// GetCameraControlValue is dropped, so a failed read gives 0 with Successed.
        /// </summary>
        public override ICCamera.CommandReturnValue getExposure(out short value, PropertyValueType type)
        {
            GetCameraControlValue(CameraControlProperty.Exposure, out value, type);
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Follows the same pattern as setAutoFocus: it rewrites the current exposure with the
        /// chosen flag unless setExposure just wrote it, then posts AutoExposureChanged.
        /// IsAutoExposure is not changed here.
        /// </summary>
        public override ICCamera.CommandReturnValue setAutoExposure(bool value)
        {
            if (!_isExposureChanged)
            {
                short exposureValue;
                this.getExposure(out exposureValue, PropertyValueType.Current);

                if (value)
                {
                    SetCameraControlFlag(CameraControlProperty.Exposure, exposureValue, CameraControlFlags.Auto);
                }
                else
                {
                    SetCameraControlFlag(CameraControlProperty.Exposure, exposureValue, CameraControlFlags.Manual);
                }
            }
            _isExposureChanged = false;
            Hashtable info = new Hashtable {
                { "Camera",this},
                { "AutoExposureStatus", value }
            };
            NSNotificationCenter.defaultCenter.postNotification("AutoExposureChanged", this, info);
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Uses the same flag mapping as getAutoFocus but without Dispatcher.Invoke: only Auto
        /// gives true, and a missing IAMCameraControl gives false.
        /// </summary>
        public override ICCamera.CommandReturnValue getAutoExposure(out bool value)
        {
            bool tempValue = true;
            CameraControlFlags tempFlags = CameraControlFlags.None;
            IAMCameraControl cameraControl = _baseFilter as IAMCameraControl;
            if (cameraControl != null)
            {
                int hr = cameraControl.Get(CameraControlProperty.Exposure, out var lp, out tempFlags);
            }

            switch (tempFlags)
            {
                case CameraControlFlags.Auto:
                    tempValue = true;
                    break;
                default:
                case CameraControlFlags.Manual:
                    tempValue = false;
                    break;
            }

            value = tempValue;
            return ICCamera.CommandReturnValue.Successed;
        }
        /// <summary>
        /// A handshake flag between setWhiteBalance and setAutoWhiteBalance, like the focus and
        /// exposure flags.
        /// </summary>
        bool _isWhitebalanceChanged;
        /// <summary>
        /// Writes the value with the Manual flag and calls setAutoWhiteBalance(false). That call
        /// records IsAutoWhiteBalance = false, skips a second write and posts
        /// AutoWhitebalanceChanged. No WhitebalanceChanged is posted here, so that notification
        /// comes only from polling.
        /// </summary>
        public override ICCamera.CommandReturnValue setWhiteBalance(short value)
        {
            _isWhitebalanceChanged = true;

            SetVideoPropertyFlag(VideoProcAmpProperty.WhiteBalance, value, VideoProcAmpFlags.Manual);
            setAutoWhiteBalance(false);
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Ignores the status from GetVideoPropertyValue, so a failed Current read returns 0 as
        /// Successed.
        /// </summary>
        public override ICCamera.CommandReturnValue getWhiteBalance(out short value, PropertyValueType type)
        {
            GetVideoPropertyValue(VideoProcAmpProperty.WhiteBalance, out value, type);
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Stores the requested mode in IsAutoWhiteBalance first, so the notification reflects it
        /// even when the write is skipped. Unless setWhiteBalance has just written a value, it
        /// reads the current value and the step (Delta), snaps the value down to a multiple of the
        /// step, and writes it back with the Auto or Manual flag.
        /// </summary>
        public override ICCamera.CommandReturnValue setAutoWhiteBalance(bool value)
        {
            IsAutoWhiteBalance = value;
            if (!_isWhitebalanceChanged)
            {
                short whiteBalanceValue;
                this.getWhiteBalance(out whiteBalanceValue, PropertyValueType.Current);
                short delta;
                this.getWhiteBalance(out delta, PropertyValueType.Delta);
                // Integer division snaps to the step: a current value of 4650 with a step of 100
                // gives 4650 / 100 = 46, times 100 = 4600. A step of 0, including one from an
                // unreadable range, leaves the value unchanged.
                double fixedWhitebalance = delta != 0 ? Convert.ToInt32(whiteBalanceValue) / delta * delta : whiteBalanceValue;

                if (value)
                {
                    SetVideoPropertyFlag(VideoProcAmpProperty.WhiteBalance, (int)fixedWhitebalance, VideoProcAmpFlags.Auto);
                }
                else
                {
                    SetVideoPropertyFlag(VideoProcAmpProperty.WhiteBalance, (int)fixedWhitebalance, VideoProcAmpFlags.Manual);
                }
            }
            _isWhitebalanceChanged = false;
            Hashtable info = new Hashtable {
                { "Camera",this},
                { "AutoWhitebalanceStatus", IsAutoWhiteBalance }
            };
            NSNotificationCenter.defaultCenter.postNotification("AutoWhitebalanceChanged", this, info);
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// GetVideoPropertyFlag leaves None when the filter lacks IAMVideoProcAmp or the read
        /// fails. None falls to the default branch, so an unreadable mode is reported as automatic.
        /// </summary>
        public override ICCamera.CommandReturnValue getAutoWhiteBalance(out bool value)
        {
            VideoProcAmpFlags procAmp;
            GetVideoPropertyFlag(VideoProcAmpProperty.WhiteBalance, out procAmp);

            switch (procAmp)
            {
                case VideoProcAmpFlags.Auto:
                    value = true;
                    break;
                case VideoProcAmpFlags.Manual:
                    value = false;
                    break;
                default:
                    value = true;
                    break;
            }
            return ICCamera.CommandReturnValue.Successed;
        }
        /// <summary>
        /// Writes to VideoProcAmp property 13, named PowerlineFrequencyProperty, using the raw
        /// device values 1 for 50 Hz and 2 for 60 Hz. It posts the mode numbered 0 for 50 Hz and 1
        /// for 60 Hz. Any other value, such as None, writes 0 and posts mode 0, the same mode
        /// posted for 50 Hz.
        /// </summary>
        public override ICCamera.CommandReturnValue setFrequency(ICCamera.PowerlineFrequency value)
        {
            const int PowerlineFrequencyProperty = 13;
            int valueToSet = 0;
            int valueSave = 0;
            if (value == ICCamera.PowerlineFrequency._50Hz)
            {
                valueToSet = 1;
                valueSave = 0;
            }
            else if (value == ICCamera.PowerlineFrequency._60Hz)
            {
                valueToSet = 2;
                valueSave = 1;
            }

            SetVideoPropertyValue(((VideoProcAmpProperty)PowerlineFrequencyProperty), valueToSet);
            Hashtable info = new Hashtable {
                { "Camera",this},
                { "PowerlineFrequencyMode", valueSave }
            };
            NSNotificationCenter.defaultCenter.postNotification("PowerlineFrequencyChanged", this, info);
            return ICCamera.CommandReturnValue.Successed;
        }
        /// <summary>
        /// For Default it answers 60 Hz without asking the device. Otherwise the raw value maps 1
        /// to 50 Hz, 2 to 60 Hz, and 0 and 3 to None; anything else stays at the 60 Hz fallback. A
        /// failed read leaves the raw value at 0, so failures read as None. Minimum, Maximum and
        /// Delta numbers are mapped through the same switch.
        /// </summary>
        public override ICCamera.CommandReturnValue getFrequency(out ICCamera.PowerlineFrequency value, PropertyValueType type)
        {
            if (type == PropertyValueType.Default)
            {
                value = ICCamera.PowerlineFrequency._60Hz;
                return ICCamera.CommandReturnValue.Successed;
            }
            const int PowerlineFrequencyProperty = 13;
            value = ICCamera.PowerlineFrequency._60Hz;
            short valueReceived;
            GetVideoPropertyValue(((VideoProcAmpProperty)PowerlineFrequencyProperty), out valueReceived, type);
            switch (valueReceived)
            {
                case 0:
                    value = ICCamera.PowerlineFrequency.None;
                    break;
                case 1:
                    value = ICCamera.PowerlineFrequency._50Hz;
                    break;
                case 2:
                    value = ICCamera.PowerlineFrequency._60Hz;
                    break;
                case 3:
                    value = ICCamera.PowerlineFrequency.None;
                    break;
                default:
                    break;
            }
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Always passes the Manual flag, so writing brightness or any other property through here
        /// also puts it under manual control. The HRESULT is not checked and exceptions are
        /// swallowed, so callers get no failure signal.
        /// </summary>
        protected void SetVideoPropertyValue(VideoProcAmpProperty property, int value)
        {
            try
            {
                VideoProcAmpFlags flags = VideoProcAmpFlags.Manual;

                IAMVideoProcAmp videoProcAmp = this._baseFilter as IAMVideoProcAmp;

                if (videoProcAmp != null)
                {
                    int hr = videoProcAmp.Set(property, value, flags);
                }
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// Works like SetVideoPropertyValue but with a caller-chosen flag; this is how white
        /// balance is switched between Auto and Manual.
        /// </summary>
        protected void SetVideoPropertyFlag(VideoProcAmpProperty property, int value, VideoProcAmpFlags flag)
        {
            IAMVideoProcAmp videoProcAmp = this._baseFilter as IAMVideoProcAmp;
            try
            {
                if (videoProcAmp != null)
                {
                    int hr = videoProcAmp.Set(property, value, flag);
                }
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// Reads only the flags and discards the value. flag is None when the filter lacks
        /// IAMVideoProcAmp or Get returns a nonzero HRESULT, which lets callers tell a failed read
        /// apart from Auto and Manual.
        /// </summary>
        protected void GetVideoPropertyFlag(VideoProcAmpProperty property, out VideoProcAmpFlags flag)
        {
            flag = VideoProcAmpFlags.None;

            IAMVideoProcAmp videoProcAmp = this._baseFilter as IAMVideoProcAmp;
            if (videoProcAmp != null)
            {
                if (videoProcAmp.Get(property, out int lp, out flag) != 0)
                {
                    flag = VideoProcAmpFlags.None;
                }
            }
        }
        /// <summary>
        /// For Current it reads the live value with Get and returns Failed with value 0 on a
        /// nonzero HRESULT. Any other type reads GetRange and picks the minimum, maximum, step or
        /// default. The GetRange result is not checked, so on failure those come back as 0 with
        /// Successed. Without IAMVideoProcAmp the value is 0 and the result Successed. Values are
        /// cast to short, so a device value above 32,767, such as 40,000, wraps to -25,536.
        /// </summary>
        protected ICCamera.CommandReturnValue GetVideoPropertyValue(VideoProcAmpProperty property, out short value, PropertyValueType type)
        {
            value = 0;
            IAMVideoProcAmp videoProcAmp = this._baseFilter as IAMVideoProcAmp;
            if (videoProcAmp != null)
            {
                VideoProcAmpFlags procAmp = VideoProcAmpFlags.None;
                if (type == PropertyValueType.Current)
                {
                    if (videoProcAmp != null)
                    {
                        int hr, cameraValue;
                        hr = videoProcAmp.Get(property, out cameraValue, out procAmp);
                        if (hr != 0)
                        {
                            return ICCamera.CommandReturnValue.Failed;
                        }
                        else
                        {
                            value = (short)cameraValue;
                        }
                    }
                }
                else
                {
                    int minimum = 0;
                    int maximum = 0;
                    int delta = 0;
                    int defaultValue = 0;
                    if (videoProcAmp != null)
                    {
                        int hr = videoProcAmp.GetRange(property, out minimum, out maximum, out delta, out defaultValue, out procAmp);
                    }
                    switch (type)
                    {
                        case PropertyValueType.Minimum:
                            value = (short)minimum;
                            break;
                        case PropertyValueType.Maximum:
                            value = (short)maximum;
                            break;
                        case PropertyValueType.Delta:
                            value = (short)delta;
                            break;
                        case PropertyValueType.Default:
                            value = (short)defaultValue;
                            break;
                        case PropertyValueType.Current:
                            break;
                        default:
                            break;
                    }
                }
            }
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Writes an IAMCameraControl property with an explicit flag and does nothing when the
        /// interface is missing. The HRESULT is ignored, and unlike the VideoProcAmp writers there
        /// is no try/catch, so an exception from Set reaches the caller.
        /// </summary>
        public void SetCameraControlFlag(CameraControlProperty property, int value, CameraControlFlags flag)
        {
            IAMCameraControl cameraControl = this._baseFilter as IAMCameraControl;
            if (cameraControl != null)
            {
                int hr = cameraControl.Set(property, value, flag);
            }
        }
        /// <summary>
        /// Mirrors GetVideoPropertyValue for IAMCameraControl. Current fails with 0 on a nonzero
        /// HRESULT, the range types read GetRange without checking it, and values are narrowed to
        /// short.
        /// </summary>
        protected ICCamera.CommandReturnValue GetCameraControlValue(CameraControlProperty property, out short value, PropertyValueType type)
        {
            short result = 0;
            IAMCameraControl cameraControl = this._baseFilter as IAMCameraControl;
            if (cameraControl != null)
            {
                CameraControlFlags tempFlags = CameraControlFlags.None;
                if (type == PropertyValueType.Current)
                {
                    int hr, cameraValue;
                    hr = cameraControl.Get(property, out cameraValue, out tempFlags);
                    if (hr != 0)
                    {
                        value = 0;
                        return ICCamera.CommandReturnValue.Failed;
                    }
                    else
                    {
                        result = (short)cameraValue;
                    }
                }
                else
                {
                    int minimum = 0;
                    int maximum = 0;
                    int delta = 0;
                    int defaultValue = 0;
                    if (cameraControl != null)
                    {
                        int hr = cameraControl.GetRange(property, out minimum, out maximum, out delta, out defaultValue, out tempFlags);
                    }
                    switch (type)
                    {
                        case PropertyValueType.Minimum:
                            result = (short)minimum;
                            break;
                        case PropertyValueType.Maximum:
                            result = (short)maximum;
                            break;
                        case PropertyValueType.Delta:
                            result = (short)delta;
                            break;
                        case PropertyValueType.Default:
                            result = (short)defaultValue;
                            break;
                        case PropertyValueType.Current:
                            break;
                        default:
                            break;
                    }
                }
            }
            value = result;
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Only records the filter type and posts FilterChanged; nothing is sent to the device
        /// here.
        /// </summary>
        public override ICCamera.CommandReturnValue setFilter(ICCamera.FilterType value)
        {
            _filterType = value;
            Hashtable info = new Hashtable {
                { "Camera",this},
                { "FilterType", value }
            };
            NSNotificationCenter.defaultCenter.postNotification("FilterChanged", this, info);
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Holds the enum's default value until setFilter is called. getFilter is sealed, so
        /// subclasses read this same field.
        /// </summary>
        private ICCamera.FilterType _filterType;
        public sealed override ICCamera.CommandReturnValue getFilter(out ICCamera.FilterType value)
        {
            value = _filterType;
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Drops the DirectShow objects taken in PrepareToWork. The capture pin and the graph are
        /// released when they are COM objects, while _baseFilter and USB are only set to null.
        /// After this, property calls find no interfaces and fall back to their defaults.
        /// </summary>
        public override void PrepareToDetach()
        {
            // Only a COM object has a reference to release (the DirectShowLib stand-in hands out plain objects).
            if (_pRaw != null && Marshal.IsComObject(_pRaw))
            {
                Marshal.ReleaseComObject(_pRaw);
                _pRaw = null;
            }

            if (_baseFilter != null)
            {
                _baseFilter = null;
            }

            if (_filterGraph != null && Marshal.IsComObject(_filterGraph))
            {
                Marshal.ReleaseComObject(_filterGraph);
                _filterGraph = null;
            }

            if (USB != null)
            {
                USB = null;
            }

        }
    }
}
