/*
 * Keeps one process-wide list of camera sources in step with the machine. DirectShow video-input
 * devices are enumerated at start and again on each WMI device arrival or removal event. Network
 * cameras come from mDNS announcements, and a camera at the connected Wi-Fi adapter's gateway is
 * identified by an ARP lookup of its MAC prefix and, for one prefix, an HTTP probe. Every addition
 * ends in attachDevice and every removal in DetachDevice, which post DeviceAttached and
 * DeviceDetached through NSNotificationCenter with the camera as payload, while readers take the
 * category-ordered cameras property. Nothing is discovered until startMonitor runs on the
 * singleton, and stopMonitor detaches every camera and stops the timer, WMI watcher and mDNS
 * browser; work arrives on the dispatcher, WMI, Wi-Fi, mDNS, timer and probe threads, and boolean
 * flags plus three lock objects keep scans from overlapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using com.dormetro.windows.ToolKit;
using com.dormetro.windows.WirelessKit;
using DirectShowLib;
using Tmds.MDns;
using Newtonsoft.Json.Linq;
using System.Web;

namespace com.dormetro.windows.CameraKit
{
    public class ICCamerasManager : DependencyObject
    {
        /// <summary>
        /// Win32 IP Helper call that resolves an IPv4 address to a hardware address: it returns 0
        /// on success, writes the address into pMacAddr and sets PhyAddrLen to the number of bytes
        /// written. ScanIPCamera passes 0 as SrcIP and uses the result to read the MAC of the Wi-Fi
        /// gateway.
        /// </summary>
        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        public static extern int SendARP(uint DestIP, uint SrcIP, byte[] pMacAddr, ref uint PhyAddrLen);

        /// <summary>
        /// Registry of attached cameras in the order they were attached. Only attachDevice adds and
        /// only DetachDevice removes; IsExistingCamera, the instance-name numbering and the IP
        /// checks walk it directly, while the cameras property hands out a reordered copy.
        /// </summary>
        private readonly List<ICCamera> _cameraList = new List<ICCamera>();

        /// <summary>
        /// Single instance, created on first access to sharedManager and dropped again by dispose.
        /// </summary>
        private static ICCamerasManager _manager;

        /// <summary>
        /// Repeating 300 ms polling timer, present only after startMonitor ran with
        /// IsSupportPolling true; stopMonitor stops, disposes and clears it.
        /// </summary>
        private System.Timers.Timer _updateSelfInfoFastTimer;

        /// <summary>
        /// Browser for network-camera announcements; created by startMonitor, stopped and cleared
        /// by stopMonitor.
        /// </summary>
        private ServiceBrowser _mDnsServiceBrowser;

        private ManagementEventWatcher _watcherAttach;
        private ManagementEventWatcher _watcherRemove;
        /// <summary>
        /// WMI watcher for device arrival and removal events, created by UsbManagementWatcher; it
        /// can be left null or unstarted if creating or starting the query failed.
        /// </summary>
        private ManagementEventWatcher _watcherDeviceChanged;
        /// <summary>
        /// Re-entrancy flag for ScanUVCCamera: set at the start of a scan and cleared on both the
        /// normal and the exception exit, so a scan requested while one is running is dropped, not
        /// queued.
        /// </summary>
        private bool _isScanUVCCameraWorked = false;
        /// <summary>
        /// Tells ScanUVCCamera what to do with the enumerated devices: Scan and InsertUSB both
        /// attach devices not yet known, RemoveUSB only detaches cameras whose device is gone.
        /// </summary>
        private enum USBDeviceAction
        {
            Scan = 0,
            InsertUSB = 1,
            RemoveUSB = 2
        };
        /// <summary>
        /// True while ScanIPCamera walks the Wi-Fi interfaces. The Wi-Fi notification handler only
        /// detaches or rescans while it is false; ScanIPCamera clears it on exit, and the
        /// notification handler, the model probe's exception path and attachDevice's logging branch
        /// can clear it too.
        /// </summary>
        private bool _isScanIPCamera = false;
        /// <summary>
        /// Set by the model probe thread when it starts its request; while true,
        /// CheckWirelessDeviceModel starts no further probe thread. Cleared on a non-OK response,
        /// on any probe exception, and by AttachWirelessDevice when it attaches a camera.
        /// </summary>
        private bool _isCheckWirelessModelAction = false;
        /// <summary>
        /// Guard flag for AttachWirelessDevice, set for the duration of one attach and reset at its
        /// end.
        /// </summary>
        private bool _isAttachWirelessDevice = false;
        /// <summary>
        /// Source of the wireless interfaces whose connection notifications drive gateway-camera
        /// discovery.
        /// </summary>
        private ICWlanClient _wlanClient = new ICWlanClient();
        /// <summary>
        /// Profile name of the last Wi-Fi connection the notification handler recorded; empty until
        /// the first connected notification. A notification whose profile differs from it counts as
        /// a switch of network.
        /// </summary>
        private string _lastConnectProfileName = string.Empty;
        /// <summary>
        /// Makes Wi-Fi connection notifications from several interfaces run one at a time.
        /// </summary>
        private readonly object _wlanConnectionNotificationLockObject = new Object();
        /// <summary>
        /// Keeps two ScanIPCamera bodies from running at once.
        /// </summary>
        private readonly object _lockScanIPCamera = new object();
        /// <summary>
        /// Keeps two WirelessModel calls from checking and attaching the same IP at the same time.
        /// </summary>
        private readonly object _lockWirelessModelObject = new Object();
        /// <summary>
        /// Profile name handed to the model probe thread; the camera that thread attaches is named
        /// with whatever this field holds when the dispatcher call runs.
        /// </summary>
        private string _wirelessProfileName = string.Empty;

        /// <summary>
        /// When true, most methods post a Hashtable to the "Logger" notification: key "0" is the
        /// managed thread id, and either key "1" holds the message, or keys "1" to "4" hold line,
        /// file, method and caller taken from a stack trace with the message in "5".
        /// </summary>
        public static bool IsSupportLog = false;
        /// <summary>
        /// Checked by startMonitor before creating the polling timer and again on every tick, so
        /// setting it false later stops the polling work while the timer keeps ticking.
        /// </summary>
        public static bool IsSupportPolling = true;
        /// <summary>
        /// When false, startMonitor still creates the mDNS browser and hooks its events but does
        /// not start browsing, so no network camera arrives through announcements.
        /// </summary>
        public static bool IsSupportedUPNP = true;

        /// <summary>
        /// Notification names used with NSNotificationCenter; each value equals its constant name
        /// except SelectNextCamera. Of these, this class itself posts only DeviceAttached and
        /// DeviceDetached, both with the camera as the payload.
        /// </summary>
        public abstract class ICNotification
        {
            public const string DeviceAttached = "DeviceAttached";
            public const string DeviceDetached = "DeviceDetached";
            public const string DeviceInfoUpdated = "DeviceInfoUpdated";
            public const string DeviceSnapshot = "DeviceSnapshot";
            public const string DeviceFocusButtonPress = "DeviceFocusButtonPress";
            public const string DeviceFocusBegin = "DeviceFocusBegin";
            public const string DeviceFocusEnd = "DeviceFocusEnd";
            public const string DeviceSingleFocus = "DeviceSingleFocus";
            public const string DeviceContinuousFocus = "DeviceContinuousFocus";
            public const string DeviceZoom = "DeviceZoom";
            public const string DeviceZoomIn = "DeviceZoomIn";
            public const string DeviceZoomOut = "DeviceZoomOut";
            public const string DeviceRotate = "DeviceRotate";
            public const string DeviceSwitchFilter = "DeviceSwitchFilter";
            public const string DeviceBtnAI_Mic = "DeviceBtnAI_Mic";
            public const string DeviceBtnAI_Framing = "DeviceBtnAI_Framing";

            public const string ResolutionChanged = "ResolutionChanged";
            public const string AutoExposureChanged = "AutoExposureChanged";
            public const string ExposureChanged = "ExposureChanged";
            public const string AutoWhitebalanceChanged = "AutoWhitebalanceChanged";
            public const string WhitebalanceChanged = "WhitebalanceChanged";
            public const string AutoFocusChanged = "AutoFocusChanged";
            public const string FocusChanged = "FocusChanged";
            public const string LightStatusChanged = "LightStatusChanged";
            public const string AudioStatusChanged = "AudioStatusChanged";
            public const string DeviceRotationStatusChanged = "DeviceRotationStatusChanged";
            public const string BrightnessChanged = "BrightnessChanged";
            public const string ContrastChanged = "ContrastChanged";
            public const string GammaChanged = "GammaChanged";
            public const string HueChanged = "HueChanged";
            public const string SaturationChanged = "SaturationChanged";
            public const string SharpnessChanged = "SharpnessChanged";
            public const string PowerlineFrequencyChanged = "PowerlineFrequencyChanged";

            public const string FilterListChanged = "FilterListChanged";
            public const string KeystoneChanged = "KeystoneChanged";

            public const string StartStreammingFailed = "StartStreammingFailed";

            public const string AI_FramingStatusChanged = "AI_FramingStatusChanged";

            #region for ICStreamer
            public const string StreamDetached = "StreamDetached";
            public const string StreamWorked = "StreamWorked";
            public const string StreamStatus = "StreamStatus";
            public const string FilterChanged = "FilterChanged";
            public const string UpdateFPS = "UpdateFPS";
            #endregion

            public const string WirelessAuthentication = "WirelessAuthentication";

            public const string TransformMediaType = "TransformMediaType";

            public const string WIFILOGIN_MANAGER = "WIFILOGIN_MANAGER";

            public const string SelectNextCamera = "SELECT_NEXT_CAMERA";

            // Add wb termination
            public const string Unpair_iDocCamWebRTC = "Unpair_iDocCamWebRTC";
            public const string CamFovTypeChange = "CamFovTypeChange";
            protected ICNotification()
            {
            }
        }

        /// <summary>
        /// Constant key strings held in an abstract class with a protected constructor, so it
        /// serves only as a container; this class reads none of them itself.
        /// </summary>
        public abstract class ICCommonString
        {
            public const string Camera = "Camera";
            public const string Format = "Format";

            public const string AutoExposureStatus = "AutoExposureStatus";
            public const string ExposureValue = "ExposureValue";

            public const string AutoWhitebalanceStatus = "AutoWhitebalanceStatus";
            public const string WhitebalanceValue = "WhitebalanceValue";

            public const string AutoFocusStatus = "AutoFocusStatus";
            public const string FocusValue = "FocusValue";

            public const string LightStatus = "LightStatus";
            public const string AudioStatus = "AudioStatus";
            public const string DeviceRotationStatus = "DeviceRotationStatus";

            public const string ZoomLevel = "ZoomLevel";

            public const string AutoImageAdjust = "AutoImageAdjust";
            public const string BrightnessValue = "BrightnessValue";
            public const string ContrastValue = "ContrastValue";
            public const string GammaValue = "GammaValue";
            public const string HueValue = "HueValue";
            public const string SaturationValue = "SaturationValue";
            public const string SharpnessValue = "SharpnessValue";
            public const string PowerlineFrequencyMode = "PowerlineFrequencyMode";

            public const string StreamAction = "StreamAction";

            public const string FilterType = "FilterType";

            public const string FPS = "FPS";

            public const string WirelessAuthenticationStatus = "WirelessAuthenticationStatus";
            public const string SupportedRetryAuthentication = "SupportedRetryAuthentication";

            public const string Resolution = "Resolution";

            public const string AutoExposure = "AutoExposure";
            public const string Exposure = "Exposure";
            public const string Focus = "Focus";
            public const string LockFilter = "LockFilter";
            public const string LockZoom = "LockZoom";
            public const string LockRotate = "LockRotate";
            public const string LockFocus = "LockFocus";
            public const string LockAI_Framing = "LockAI_Framing";

            public const string CAMERA_RESOLUTION_CHANGE = "CAMERA_RESOLUTION_CHANGE";
            public const string AI_MicStatus = "AI_MicStatus";

            public const string HorizontalKeystone = "HorizontalKeystone";
            public const string VerticalKeystone = "VerticalKeystone";
            public const string CamFovType = "CamFovType";
            public const string AI_Framing_Status = "AI_Framing_Status";

            protected ICCommonString()
            {
            }
        }

        /// <summary>
        /// Private so the only instance comes from sharedManager.
        /// </summary>
        private ICCamerasManager()
        {
        }

        /// <summary>
        /// Creates the instance on first access and only then hooks the process-wide
        /// unhandled-exception logger. Because the class is a DependencyObject, the instance is
        /// bound to the dispatcher of the thread that first reads this property; the
        /// Dispatcher.InvokeAsync, Dispatcher.Invoke and CheckAccess calls below all target that
        /// thread.
        /// </summary>
        public static ICCamerasManager sharedManager
        {
            get
            {
                if (_manager == null)
                {
                    _manager = new ICCamerasManager();
                    AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                }
                return _manager;
            }
        }

        /// <summary>
        /// Only clears the static reference, so the next sharedManager access builds a fresh
        /// instance; no watcher, timer, browser or event handler is stopped or unhooked here.
        /// </summary>
        public void dispose()
        {
            if (_manager != null)
            {
                _manager = null;
            }
        }

        #region Add Crash Log Notification
        /// <summary>
        /// Process-wide handler hooked by sharedManager; with logging enabled it posts the thread
        /// id and the full exception text with a null sender. It only logs and does not stop the
        /// runtime from ending the process.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (IsSupportLog)
            {
                Hashtable hash = new Hashtable
                {
                   { "0", Thread.CurrentThread.ManagedThreadId },
                   { "1", e.ExceptionObject.ToString() }
                };
                NSNotificationCenter.defaultCenter.postNotification("Logger", null, hash);
            }
        }
        #endregion

        /// <summary>
        /// First of four category tests; the cameras property repeats the same tests inline, so a
        /// change in one place needs the same change in the other.
        /// </summary>
        public static bool IsDormetroUVCCamera(ICCamera x)
        {
            return (x is ICIPEVOCamera);
        }

        /// <summary>
        /// Matches a UVC camera whose instance name contains either of two fixed device names; it
        /// is a substring test, so a longer name containing one of them also matches.
        /// </summary>
        public static bool IsDormetroVirtualCamera(ICCamera x)
        {
            return (x is ICUVCCamera && (x.CameraInstanceName.Contains("DORMETRO EyeStage Camera") || x.CameraInstanceName.Contains("DORMETRO Virtual Camera")));
        }

        public static bool IsDormetroSharingCamera(ICCamera x)
        {
            // Network camera whose instance name begins with one of two fixed prefixes;
            // string.StartsWith with one argument compares case-sensitively under the current
            // culture.
            return (x is ICNetCamera && (x.CameraInstanceName.StartsWith("Visualizer") || x.CameraInstanceName.StartsWith("Whiteboard")));
        }

        public static bool IsDormetroWirelessCamera(ICCamera x)
        {
            // Every network camera that the sharing test rejects, so the two network categories
            // split ICNetCamera between them.
            return (x is ICNetCamera && !IsDormetroSharingCamera(x));
        }

        public static bool IsNonDORMETROCams(ICCamera x)
        {
            // True only when none of the four tests above matches; these cameras form the last
            // group of the cameras property.
            return !IsDormetroUVCCamera(x) && !IsDormetroVirtualCamera(x) && !IsDormetroSharingCamera(x) && !IsDormetroWirelessCamera(x);
        }

        /// <summary>
        /// Builds a new list on every read: cameras are grouped by the same tests as the static
        /// predicates, each group is reversed so the most recently attached comes first, and the
        /// groups are joined as first-test, wireless, sharing, virtual, other. Example: attached
        /// order A (first-test), N (wireless), B (first-test), O (other) reads back as B, A, N, O.
        /// Indexes into the result do not match _cameraList, and loops that read cameras[i] rebuild
        /// the list on each access.
        /// </summary>
        public List<ICCamera> cameras
        {
            get
            {
                // Categorize cams
                List<ICCamera> dormetroUVCCams = _cameraList.FindAll(delegate (ICCamera x)
                {
                    return (x is ICIPEVOCamera);
                });

                List<ICCamera> dormetroVirtualCams = _cameraList.FindAll(delegate (ICCamera x)
                {
                    return (x is ICUVCCamera && (x.CameraInstanceName.Contains("DORMETRO EyeStage Camera") || x.CameraInstanceName.Contains("DORMETRO Virtual Camera")));
                });

                List<ICCamera> dormetroSharingCams = _cameraList.FindAll(delegate (ICCamera x)
                {
                    return (x is ICNetCamera && (x.CameraInstanceName.StartsWith("Visualizer") || x.CameraInstanceName.StartsWith("Whiteboard")));
                });

                List<ICCamera> dormetroWirelessCams = _cameraList.FindAll(delegate (ICCamera x)
                {
                    // Uses membership in the sharing group instead of repeating the name test,
                    // which leaves every network camera outside that group here.
                    return (x is ICNetCamera && !dormetroSharingCams.Contains(x));
                });

                List<ICCamera> otherCams = _cameraList.FindAll(delegate (ICCamera x)
                {
                    // Catch-all group: whatever none of the four groups above holds.
                    return !dormetroUVCCams.Contains(x) && !dormetroVirtualCams.Contains(x) && !dormetroSharingCams.Contains(x) && !dormetroWirelessCams.Contains(x);
                });

                // reverse & add in category order
                dormetroUVCCams.Reverse();
                dormetroVirtualCams.Reverse();
                dormetroSharingCams.Reverse();
                dormetroWirelessCams.Reverse();
                otherCams.Reverse();

                // Groups are appended in a different order from the one they were built in, so
                // this order, not the one above, decides the result.
                List<ICCamera> result = new List<ICCamera>();

                result.AddRange(dormetroUVCCams);
                result.AddRange(dormetroWirelessCams);
                result.AddRange(dormetroSharingCams);
                result.AddRange(dormetroVirtualCams);
                result.AddRange(otherCams);

                return result;
            }
        }

        /// <summary>
        /// Attaches each desktop that DesktopCapture reports as a capture source. The try wraps the
        /// whole loop, so an exception in one attach silently ends the loop and the desktops
        /// attached before it stay attached; attachDevice skips an object already in the list by
        /// List.Contains.
        /// </summary>
        public void addDesktopAsSource()
        {
            List<DesktopAsCamera> dekstopAsCamera = DesktopCapture.getDesktopAsCameraList();

            if (dekstopAsCamera.Count != 0)
                try
                {
                    for (int i = 0; i < dekstopAsCamera.Count; i++)
                    {
                        attachDevice(dekstopAsCamera[i]);
                    }
                }
                catch (Exception)
                {
                }
        }

        /// <summary>
        /// Starts every discovery path in a fixed order: the first DirectShow scan, the WMI
        /// device-change watcher, the mDNS browser, Wi-Fi notification hooks with one IP scan, and
        /// last the polling timer. Failures in the WMI and Wi-Fi steps are caught, so for example a
        /// machine without wireless interfaces still gets the polling timer.
        /// </summary>
        public void startMonitor()
        {
            #region Add Logger Notification
            if (IsSupportLog)
            {
                Hashtable hash = new Hashtable
                {
                   { "0", Thread.CurrentThread.ManagedThreadId },
                   { "1", new StackTrace(true).GetFrame(0).GetFileLineNumber() },
                   { "2", new StackTrace(true).GetFrame(0).GetFileName() },
                   { "3", new StackTrace(true).GetFrame(0).GetMethod().Name },
                   { "4", new StackTrace(true).GetFrame(1).GetMethod().Name },
                   { "5", string.Format("Start Monitor") }
                };
                NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
            }
            #endregion

            #region Add Logger Notification
            if (IsSupportLog)
            {
                Hashtable hash = new Hashtable
                {
                   { "0", Thread.CurrentThread.ManagedThreadId },
                   { "1", new StackTrace(true).GetFrame(0).GetFileLineNumber() },
                   { "2", new StackTrace(true).GetFrame(0).GetFileName() },
                   { "3", new StackTrace(true).GetFrame(0).GetMethod().Name },
                   { "4", new StackTrace(true).GetFrame(1).GetMethod().Name },
                   { "5", string.Format("Start Scan UVC Camera") }
                };
                NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
            }
            #endregion
            // Scan mode attaches every video-input device already present before the device-change
            // watcher below starts reporting changes.
            sharedManager.ScanUVCCamera(USBDeviceAction.Scan);

            // Later arrivals and removals come through this watcher and are queued onto the
            // dispatcher as rescans.
            UsbManagementWatcher();

            _mDnsServiceBrowser = new ServiceBrowser();
            // Handlers are hooked before StartBrowse so announcements that arrive as soon as
            // browsing starts reach them.
            _mDnsServiceBrowser.ServiceAdded += MDnsServiceBrowser_ServiceAdded;
            _mDnsServiceBrowser.ServiceRemoved += MDnsServiceBrowser_ServiceRemoved;
            _mDnsServiceBrowser.ServiceChanged += MDnsServiceBrowser_ServiceChanged;
            if (IsSupportedUPNP)
            {
                _mDnsServiceBrowser.QueryParameters.Robustness = 100;
                // Browses the one service type that ServiceRemoved also treats as a network
                // camera, so removals reported for it lead to detaching by address.
                _mDnsServiceBrowser.StartBrowse("_dormetroIpCam._tcp", true);
            }

            try
            {
                // Hooks the connection notification of each wireless interface and runs one IP
                // scan for a camera that is already connected; with no wireless interfaces nothing
                // here runs and network cameras can still arrive through mDNS.
                if ((_wlanClient != null) && (_wlanClient.Interfaces != null) && (_wlanClient.Interfaces.Length > 0))
                {
                    for (int i = 0; i < _wlanClient.Interfaces.Length; i++)
                    {
                        _wlanClient.Interfaces[i].WlanConnectionNotification += ICCameraManager_WlanConnectionNotification;
                    }
                    ScanIPCamera();
                }
            }
            catch (Exception error)
            {
                #region Add Logger Notification
                if (IsSupportLog)
                {
                    Hashtable hash = new Hashtable
                    {
                       { "0", Thread.CurrentThread.ManagedThreadId },
                       { "1", error.ToString() }
                    };
                    NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
                }
                #endregion
            }

            if (IsSupportPolling)
            {
                // System.Timers.Timer raises Elapsed on thread-pool threads every 300 ms; a tick
                // that takes longer than that can overlap the next one.
                _updateSelfInfoFastTimer = new System.Timers.Timer(300)
                {
                    AutoReset = true
                };
                _updateSelfInfoFastTimer.Elapsed += UpdateSelfInfoFastTimer_Elapsed;
                _updateSelfInfoFastTimer.Start();
            }
        }
        private void MDnsServiceBrowser_ServiceChanged(object sender, ServiceAnnouncementEventArgs e)
        {
            // Announcement changes are only printed; no camera is added, removed or updated here.
            printService('~', e.Announcement);
        }
        private void UpdateSelfInfoSlowTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (cameras.Count > 0 && IsSupportPolling)
                {
                    for (int i = 0; i < cameras.Count; i++)
                    {
                        if (ICCameraStreamProxy.sharedProxy.isCameraInStreamObserver(cameras[i]))
                        {
                            cameras[i].UpdateSelfInfoSlow();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Polls only cameras the stream proxy reports as observed, calling the fast update and
        /// then the slow one each tick. The catch covers the whole loop, so an exception from one
        /// camera skips the rest of that tick, and the next tick starts over from the first camera.
        /// </summary>
        private void UpdateSelfInfoFastTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (cameras.Count > 0 && IsSupportPolling)
                {
                    for (int i = 0; i < cameras.Count; i++)
                    {
                        // The observer check runs for each camera, so a camera that is not being
                        // streamed costs only that check per tick.
                        if (ICCameraStreamProxy.sharedProxy.isCameraInStreamObserver(cameras[i]))
                        {
                            cameras[i].UpdateSelfInfoFast();
                            cameras[i].UpdateSelfInfoSlow();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Detaches every camera, then stops polling, the WMI watcher and the mDNS browser. The
        /// loop walks from the end because each DetachDevice removes one camera and cameras is
        /// rebuilt on each read, so the index stays within the shrinking list. DetachDevice runs
        /// synchronously on the dispatcher, so this call returns only after every detach has
        /// finished.
        /// </summary>
        public void stopMonitor()
        {
            if (cameras.Count > 0)
            {
                for (int i = cameras.Count - 1; i >= 0; i--)
                {
                    sharedManager.DetachDevice(cameras[i]);
                }
            }

            if ((_updateSelfInfoFastTimer != null) && (_updateSelfInfoFastTimer.Enabled))
            {
                _updateSelfInfoFastTimer.Stop();
            }
            // Disposed and cleared so a later startMonitor creates a fresh timer.
            _updateSelfInfoFastTimer?.Dispose();
            _updateSelfInfoFastTimer = null;

            if (_watcherAttach != null)
            {
                // Stopped before disposal, and the field is nulled so a second stopMonitor skips
                // it.
                _watcherAttach.Stop();
                _watcherAttach.Dispose();
                _watcherAttach = null;
            }

            if (_watcherRemove != null)
            {
                _watcherRemove.Stop();
                _watcherRemove.Dispose();
                _watcherRemove = null;
            }

            if (_watcherDeviceChanged != null)
            {
                _watcherDeviceChanged.Stop();
                _watcherDeviceChanged.Dispose();
                _watcherDeviceChanged = null;
            }

            if (_mDnsServiceBrowser != null)
            {
                // Ends browsing; the reference is dropped so a later startMonitor builds a new
                // browser.
                _mDnsServiceBrowser.StopBrowse();
                _mDnsServiceBrowser = null;
            }
        }

        /// <summary>
        /// Chooses the camera subclass from substrings of the DirectShow device path, which carries
        /// the USB vendor id as vid_xxxx and the product id as pid_xxxx. For the first vendor the
        /// product branches are tried top to bottom and the first hit wins; an unlisted product of
        /// that vendor, and any path matching no branch, gets a plain ICUVCCamera, so the method
        /// does not return null.
        /// </summary>
        private ICCamera CreateIPEVOUSBCameraInstance(DsDevice dsdevice)
        {
            String usbDevicePath = dsdevice.DevicePath;
            #region Add Logger Notification
            if (IsSupportLog)
            {
                Hashtable hash = new Hashtable
                {
                   { "0", Thread.CurrentThread.ManagedThreadId },
                   { "1", "devicePath " + usbDevicePath }
                };
                NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
            }
            #endregion

            // Matches are case-sensitive and lowercase, except the three product ids further down
            // that upper-case the whole path first and so match either case.
            if (usbDevicePath.IndexOf("vid_1778") > 0)
            {
                if (usbDevicePath.IndexOf("pid_0204") > 0)
                {
                    return (new ICCameraP2V(dsdevice));
                }
                else if (usbDevicePath.IndexOf("pid_d00c") > 0)
                {
                    return (new ICCameraP2VUltra(dsdevice));
                }
                else if (usbDevicePath.IndexOf("pid_0205") > 0)
                {
                    return (new ICCameraZiggi(dsdevice));
                }
                else if ((usbDevicePath.IndexOf("pid_0206") > 0) || (usbDevicePath.IndexOf("pid_0210") > 0) || (usbDevicePath.IndexOf("pid_0216") > 0))
                {
                    return (new ICCameraZiggiHD(dsdevice));
                }
                else if ((usbDevicePath.IndexOf("pid_0207") > 0) || (usbDevicePath.IndexOf("pid_0211") > 0) || (usbDevicePath.IndexOf("pid_0215") > 0))
                {
                    return (new ICCameraVZ1(dsdevice));
                }
                else if ((usbDevicePath.IndexOf("pid_0208") > 0) || (usbDevicePath.IndexOf("pid_0209") > 0) || (usbDevicePath.IndexOf("pid_0214") > 0))
                {
                    return (new ICCameraP2VR(dsdevice));
                }
                else if ((usbDevicePath.IndexOf("pid_0212") > 0) || (usbDevicePath.IndexOf("pid_0219") > 0) || (usbDevicePath.IndexOf("pid_0221") > 0) || (usbDevicePath.IndexOf("pid_0225") > 0) || (usbDevicePath.IndexOf("pid_0226") > 0))
                {
                    return (new ICCameraZiggiHDPlus(dsdevice));
                }
                else if ((usbDevicePath.IndexOf("pid_0223") > 0) || (usbDevicePath.IndexOf("pid_0224") > 0))
                {
                    return (new ICCameraV4K(dsdevice));
                }
                else if (usbDevicePath.IndexOf("pid_d020") > 0)
                {
                    return (new ICCameraVZR(dsdevice));
                }
                else if (usbDevicePath.IndexOf("pid_d021") > 0)
                {
                    return (new ICCameraVZRc(dsdevice));
                }
                else if (usbDevicePath.IndexOf("pid_0227") > 0 || usbDevicePath.ToUpper().IndexOf("PID_D001") > 0 || usbDevicePath.ToUpper().IndexOf("PID_D008") > 0 || usbDevicePath.ToUpper().IndexOf("PID_D009") > 0)
                {
                    return (new ICCameraV4Ks(dsdevice));
                }
                else if (usbDevicePath.IndexOf("pid_d007") > 0)
                {
                    return (new ICCameraV4Kn(dsdevice));
                }
                else if (usbDevicePath.IndexOf("pid_d120") > 0)
                {
                    return (new ICCameraVZX(dsdevice));
                }
                else if (usbDevicePath.IndexOf("pid_d121") > 0)
                {
                    return (new ICCameraVZXc(dsdevice));
                }
                else if (usbDevicePath.IndexOf("pid_d000") > 0)
                {
                    // Two separate branches, pid_d000 and pid_d003, return the same subclass;
                    // pid_d002 and pid_d004 below do likewise.
                    return (new ICCameraDoCam(dsdevice));
                }
                else if (usbDevicePath.IndexOf("pid_d003") > 0)
                {
                    return (new ICCameraDoCam(dsdevice));
                }
                else if (usbDevicePath.IndexOf("pid_d002") > 0)
                {
                    return (new ICCameraV4KPro(dsdevice));
                }
                else if (usbDevicePath.IndexOf("pid_d004") > 0)
                {
                    return (new ICCameraV4KPro(dsdevice));
                }
                else if (usbDevicePath.IndexOf("pid_d00e") > 0)
                {
                    return (new ICCameraV4KPro120(dsdevice));
                }
                else if (usbDevicePath.IndexOf("pid_d00d") > 0)
                {
                    return (new ICCameraMP8M(dsdevice));
                }
                else if (usbDevicePath.IndexOf("pid_d005") > 0)
                {
                    return (new ICCameraV4Ks2(dsdevice));
                }
                else if (usbDevicePath.IndexOf("pid_d006") > 0)
                {
                    return (new ICCameraTotem120(dsdevice));
                }
                else if (usbDevicePath.IndexOf("pid_c002") > 0)
                {
                    return (new ICCameraTotem180(dsdevice));
                }
                else if (usbDevicePath.IndexOf("pid_c001") > 0)
                {
                    return (new ICCameraTotem360(dsdevice));
                }
                else if (usbDevicePath.IndexOf("pid_d00f") > 0)
                {
                    return (new ICCameraV4KUltra(dsdevice));
                }
                else if (usbDevicePath.IndexOf("pid_d023") > 0)
                {
                    return (new ICCameraVZRUltra(dsdevice));
                }
                else if (usbDevicePath.IndexOf("pid_d123") > 0)
                {
                    return (new ICCameraVZXUltra(dsdevice));
                }

                // Known vendor with an unlisted product falls back to the generic UVC class
                // instead of refusing the device.
                return (new ICUVCCamera(dsdevice));
            }
            else if (usbDevicePath.IndexOf("vid_33f1") > 0 && usbDevicePath.IndexOf("pid_1035") > 0)
            {
                // The second vendor needs both its vendor id and one of the two listed product ids
                // in the path; anything else from it falls through to the generic class at the
                // end.
                return (new ICCameraB4K(dsdevice));
            }
            else if (usbDevicePath.IndexOf("vid_33f1") > 0 && usbDevicePath.IndexOf("pid_1013") > 0)
            {
                return (new ICCameraZ4K(dsdevice));
            }

            // Unrecognised devices are also printed, path and name, to the console before getting
            // the generic class.
            Console.WriteLine(usbDevicePath + "\n");
            Console.WriteLine(dsdevice.Name + "\n");

            return (new ICUVCCamera(dsdevice));
        }

        /// <summary>
        /// Subscribes to Win32_DeviceChangeEvent for event types 2 and 3, which WMI reports for
        /// device arrival and device removal. Any failure is swallowed, leaving the start-up scan
        /// as the only DirectShow scan that runs.
        /// </summary>
        private void UsbManagementWatcher()
        {
            try
            {
                _watcherDeviceChanged = new ManagementEventWatcher("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2 or EventType = 3");
                _watcherDeviceChanged.EventArrived += WatcherDeviceChanged_EventArrived;
                _watcherDeviceChanged.Start();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Runs on a WMI thread for any device, not only cameras, so each plug or unplug triggers a
        /// full DirectShow enumeration. The scan is queued with InvokeAsync onto the singleton's
        /// dispatcher, so scans and the list edits they make happen on that thread; type 2 rescans
        /// to add, type 3 rescans to remove.
        /// </summary>
        private void WatcherDeviceChanged_EventArrived(object sender, EventArrivedEventArgs e)
        {
            // EventType is read as text and compared with "2" and "3"; the query admits no other
            // values.
            string eventType = e.NewEvent["EventType"].ToString();
            if (eventType == "2")
            {
                #region Add Logger Notification
                if (IsSupportLog)
                {
                    Hashtable hash = new Hashtable
                    {
                       { "0", Thread.CurrentThread.ManagedThreadId },
                       { "1", string.Format("USB inserted!!\n") }
                    };
                    NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
                }
                #endregion
                if (this != null)
                {
                    this.Dispatcher.InvokeAsync(() =>
                    {
                        ScanUVCCamera(USBDeviceAction.InsertUSB);
                    });
                }
            }
            else if (eventType == "3")
            {
                #region Add Logger Notification
                if (IsSupportLog)
                {
                    Hashtable hash = new Hashtable
                    {
                       { "0", Thread.CurrentThread.ManagedThreadId },
                       { "1", string.Format("USB removed!!\n") }
                    };
                    NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
                }
                #endregion
                if (this != null)
                {
                    this.Dispatcher.InvokeAsync(() =>
                    {
                        ScanUVCCamera(USBDeviceAction.RemoveUSB);
                    });
                }
            }
        }
        private void WatcherAttach_EventArrived(object sender, EventArrivedEventArgs e)
        {
            if (((string)e.NewEvent["__CLASS"]) == "__InstanceCreationEvent")
            {
                ManagementBaseObject managementBaseObject = (ManagementBaseObject)e.NewEvent["TargetInstance"];
                if (managementBaseObject["PnPClass"].ToString() == "Camera")
                {
                    String deviceName = (String)managementBaseObject["Name"];
                    object deviceID = managementBaseObject["DeviceId"];
                    String description = (String)managementBaseObject["Description"];
                    if (!_isScanUVCCameraWorked)
                    {
                        #region Add Logger Notification
                        if (IsSupportLog)
                        {
                            Hashtable hash = new Hashtable
                            {
                               { "0", Thread.CurrentThread.ManagedThreadId },
                               { "1", string.Format("{0}", string.Format("USB inserted!!\nDeviceID：{0}", deviceID)) }
                            };
                            NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
                        }
                        #endregion
                        if (this != null)
                        {
                            this.Dispatcher.InvokeAsync(() =>
                            {
                                ScanUVCCamera(USBDeviceAction.InsertUSB);
                            });
                        }
                    }
                }
            }
        }

        private void WatcherRemove_EventArrived(object sender, EventArrivedEventArgs e)
        {
            if (((string)e.NewEvent["__CLASS"]) == "__InstanceDeletionEvent")
            {
                ManagementBaseObject managementBaseObject = (ManagementBaseObject)e.NewEvent["TargetInstance"];
                if (managementBaseObject["PnPClass"].ToString() == "Camera")
                {
                    String deviceName = (String)managementBaseObject["Name"];
                    object deviceID = managementBaseObject["DeviceId"];
                    String description = (String)managementBaseObject["Description"];

                    if (!_isScanUVCCameraWorked)
                    {
                        #region Add Logger Notification
                        if (IsSupportLog)
                        {
                            Hashtable hash = new Hashtable
                            {
                               { "0", Thread.CurrentThread.ManagedThreadId },
                               { "1", string.Format("{0}", string.Format("USB removed!!\nDeviceID：{0}", deviceID)) }
                            };
                            NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
                        }
                        #endregion

                        if (this != null)
                        {
                            this.Dispatcher.InvokeAsync(() =>
                            {
                                ScanUVCCamera(USBDeviceAction.RemoveUSB);
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enumerates DirectShow video-input devices and reconciles _cameraList with them according
        /// to actionMode. A call made while the flag is set returns at once, so a change reported
        /// during a scan is only picked up by the next device event.
        /// </summary>
        private void ScanUVCCamera(USBDeviceAction actionMode)
        {
            if (this._isScanUVCCameraWorked)
                return;
            try
            {
                String devicePathList = string.Empty;
                _isScanUVCCameraWorked = true;
                DsDevice[] dsDevices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
                List<DsDevice> devices = new List<DsDevice>();
                List<DsDevice> classCDevices = new List<DsDevice>();
                List<DsDevice> classVDevices = new List<DsDevice>();
                // Devices are sorted into two groups: the first holds paths containing the first
                // vendor id or either of two fixed device names, the second any other path with
                // both vid_ and pid_, or a display device path. Devices in neither group take no
                // part in adding or removal. The first group is attached before the second, so its
                // cameras get their instance numbers first.
                foreach (DsDevice dsd in dsDevices)
                {
                    if (dsd.DevicePath.Contains("vid_1778") || dsd.Name == "DORMETRO EyeStage Camera" || dsd.Name == "DORMETRO Virtual Camera")
                    {
                        //  DORMETRO UVC Device or 
                        classCDevices.Add(dsd);
                    }
                    else if (dsd.DevicePath.Contains("vid_") && dsd.DevicePath.Contains("pid_"))
                    {
                        // other UVC Device
                        classVDevices.Add(dsd);
                    }
                    else if (dsd.DevicePath.Contains("display#"))
                    {
                        // Display Device
                        classVDevices.Add(dsd);
                    }

                    // Every enumerated device, grouped or not, goes into the log text.
                    String message = string.Format("{0} - {1}\n", dsd.Name, dsd.DevicePath);
                    devicePathList += message;
                }
                devices.AddRange(classCDevices);
                devices.AddRange(classVDevices);
                #region Add Logger Notification
                if (IsSupportLog)
                {
                    Hashtable hash = new Hashtable
                    {
                       { "0", Thread.CurrentThread.ManagedThreadId }
                    };
                    hash.Add("1", string.Format("DirectShow get device list:\n{0}", devicePathList));
                    NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
                }
                #endregion
                // Scan and InsertUSB take the same path: both only add devices not yet known and
                // detach nothing.
                if (actionMode == USBDeviceAction.Scan || actionMode == USBDeviceAction.InsertUSB)
                {
                    if (devices.Count > 0)
                    {
                        foreach (DsDevice dsd in devices)
                        {
                            // IsExistingCamera compares camera UUIDs, and here it is given the
                            // device path; RemoveUSB below likewise looks UUIDs up among device
                            // paths. These checks recognise a camera only when its UUID equals its
                            // DirectShow device path.
                            if (!IsExistingCamera(dsd.DevicePath))
                            {
                                ICCamera tempCamera = CreateIPEVOUSBCameraInstance(dsd);
                                if (tempCamera != null)
                                {
                                    ICUVCCamera tempUVC;
                                    // The cast expects the factory result to be an ICUVCCamera or
                                    // a subclass; anything else throws InvalidCastException, which
                                    // the catch below logs.
                                    tempUVC = (ICUVCCamera)tempCamera;
                                    if (!IsExistingCamera(tempUVC.UUID))
                                    {
                                        // Picks the lowest free number for "ShortModel #n" across
                                        // all attached cameras. Example: with "X #1" and "X #3"
                                        // attached, n = 1 is taken and n = 2 is free, so the new
                                        // camera is named "X #2". The name is set before
                                        // attachDevice, which may still reject the camera.
                                        int index = 1;
                                        while (true)
                                        {
                                            string tempName = string.Format("{0} #{1}", tempUVC.ShortModel, index);
                                            bool isNameRepeat = false;
                                            foreach (ICCamera ci in _cameraList)
                                            {
                                                if (ci.CameraInstanceName == string.Format("{0} #{1}", tempUVC.ShortModel, index))
                                                {
                                                    isNameRepeat = true;
                                                    break;
                                                }
                                            }
                                            if (!isNameRepeat)
                                            {
                                                tempUVC.CameraInstanceName = tempName;
                                                break;
                                            }
                                            else
                                            {
                                                index++;
                                            }
                                        }
                                        // attachDevice may refuse the camera (too many source
                                        // retries or no formats); it then stays unlisted and the
                                        // next scan creates and tries the device again.
                                        attachDevice(tempUVC);
                                    }
                                    else
                                    {
                                        tempUVC = null;
                                        tempCamera = null;
                                    }
                                }
                            }
                        }
                    }
                }
                else if (actionMode == USBDeviceAction.RemoveUSB)
                {
                    // Removal works by difference: every ICUVCCamera, subclasses included, whose
                    // UUID is not among the paths still enumerated is detached; network cameras
                    // are untouched. The list is copied with ToList because DetachDevice removes
                    // from _cameraList during the loop.
                    if (_cameraList != null && _cameraList.Count > 0)
                    {
                        List<string> devicePaths = GetDevicePaths(devices);
                        foreach (ICCamera tempCamera in _cameraList.ToList())
                        {
                            if (tempCamera is ICUVCCamera && !devicePaths.Contains(tempCamera.UUID))
                            {
                                DetachDevice(tempCamera);
                            }
                        }
                    }
                }

                // A full garbage collection is forced after each scan; the flag is then cleared so
                // the next device event can scan again.
                GC.Collect();
                _isScanUVCCameraWorked = false;
            }
            catch (Exception error)
            {

                #region Add Logger Notification
                if (IsSupportLog)
                {
                    Hashtable hash = new Hashtable
                    {
                       { "0", Thread.CurrentThread.ManagedThreadId },
                       { "1", error.ToString() }
                    };
                    NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
                }
                #endregion
                // Cleared here too, so a failed scan does not block later ones.
                _isScanUVCCameraWorked = false;
            }
        }

        /// <summary>
        /// Returns the distinct device paths in enumeration order, keeping a repeated path once.
        /// Example: paths P, Q, P give P, Q.
        /// </summary>
        private List<string> GetDevicePaths(List<DsDevice> devices)
        {
            List<string> devicePaths = new List<string>();
            foreach (DsDevice dsd in devices)
            {
                if (!devicePaths.Contains(dsd.DevicePath))
                {
                    devicePaths.Add(dsd.DevicePath);
                }
            }
            return (devicePaths);
        }

        /// <summary>
        /// Linear search by UUID with ordinal, case-sensitive string equality; returns false when
        /// the list is empty.
        /// </summary>
        private bool IsExistingCamera(string UUID)
        {
            if (_cameraList != null)
            {
                foreach (ICCamera tempCamera in _cameraList)
                {
                    if (tempCamera.UUID == UUID)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Handles each Wi-Fi connection notification under one lock and decides between detaching
        /// a network camera, rescanning for one, or doing nothing. Each interface's own state is
        /// read: a connected interface updates _lastConnectProfileName and marks a switch when a
        /// camera whose Model equals the previous profile is attached, any other state marks a
        /// detach. Example: a drop for profile A while a network camera with Model A is attached
        /// detaches that camera by IP; a connect to profile B with no camera named B and no detach
        /// mark starts ScanIPCamera.
        /// </summary>
        void ICCameraManager_WlanConnectionNotification(ICWirelessInterop.WlanNotificationData notifyData, ICWirelessInterop.WlanConnectionNotificationData connNotifyData)
        {
            lock (_wlanConnectionNotificationLockObject)
            {
                bool isCheckStatus = false;
                bool isDetachDevice = false;
                bool isSwitchDevice = false;
                String detachDeviceIPAddress = "";

                if ((_wlanClient != null) && (_wlanClient.Interfaces != null) && (_wlanClient.Interfaces.Length > 0))
                {
                    // The pause happens while the lock is held, so notifications queued behind
                    // this one wait for it as well.
                    Thread.Sleep(50);
                    for (int i = 0; i < _wlanClient.Interfaces.Length; i++)
                    {
                        if (_wlanClient.Interfaces[i].InterfaceState == ICWirelessInterop.WlanInterfaceState.Connected)
                        {
                            // For this interface, the first connected notification only records
                            // its profile and marks neither a switch nor a detach.
                            if (string.IsNullOrEmpty(_lastConnectProfileName))
                            {
                                _lastConnectProfileName = connNotifyData.profileName;
                            }
                            else
                            {
                                bool isExist = false;
                                for (int j = 0; j < cameras.Count; j++)
                                {
                                    if (cameras[j].Model == _lastConnectProfileName)
                                    {
                                        isExist = true;
                                        break;
                                    }
                                }

                                if (_lastConnectProfileName != connNotifyData.profileName)
                                {
                                    if (isExist)
                                    {
                                        isSwitchDevice = true;
                                    }
                                    _lastConnectProfileName = connNotifyData.profileName;
                                }
                            }
                        }
                        else
                        {
                            isDetachDevice = true;

                            // A drop from a profile other than the last one while a scan is
                            // flagged clears the flag, so the checks below still run for this
                            // notification.
                            if (connNotifyData.profileName != _lastConnectProfileName && _isScanIPCamera == true)
                            {
                                _isScanIPCamera = false;
                            }
                        }
                    }
                }

                // Finds the first network camera whose Model equals the notifying profile; its IP
                // is what gets detached, and finding one also blocks the rescan below.
                for (int i = 0; i < _cameraList.Count; i++)
                {
                    if ((_cameraList[i] is ICNetCamera) && (_cameraList[i].Model == connNotifyData.profileName))
                    {
                        detachDeviceIPAddress = (_cameraList[i] as ICNetCamera).deviceIPAddress;
                        isCheckStatus = true;
                        break;
                    }
                }

                // Nothing happens while an IP scan is flagged. Otherwise a switch or a drop
                // detaches the matching camera, and a rescan runs only when no camera matched and
                // no interface reported a non-connected state.
                if (_isScanIPCamera == false)
                {
                    if ((isSwitchDevice == true) || (isDetachDevice == true))
                    {
                        if (isCheckStatus == true)
                        {
                            DetachWirelessDevice(detachDeviceIPAddress);
                        }
                    }

                    if ((_wlanClient != null) && (_wlanClient.Interfaces != null) && (_wlanClient.Interfaces.Length > 0) && (isCheckStatus == false) && (isDetachDevice == false))
                    {
                        ScanIPCamera();
                        // Recorded after the scan so the profile just scanned becomes the
                        // reference for the next notification.
                        _lastConnectProfileName = connNotifyData.profileName;
                    }
                }
            }
        }

        #region MDns Browser Method
        /// <summary>
        /// Console dump of one announcement; the lead character marks the event: '+' added, '-'
        /// removed, '~' changed.
        /// </summary>
        private void printService(char startChar, ServiceAnnouncement service)
        {
            Console.WriteLine("\n");
            Console.WriteLine("\n");
            Console.WriteLine("{0} '{1}' on {2}", startChar, service.Instance, service.NetworkInterface.Name);
            Console.WriteLine("\tHost: {0} ({1})", service.Hostname, String.Join(", ", service.Addresses));
            Console.WriteLine("\tPort: {0}", service.Port);
            Console.WriteLine("\tTxt : [{0}]", String.Join(", ", service.Txt));
            Console.WriteLine("\n");
            Console.WriteLine("\n");
        }

        /// <summary>
        /// Turns an mDNS announcement into a network camera. Only the first announced address is
        /// used, both for the duplicate check against attached network cameras and for the new
        /// camera. The instance name picks the kind: either of the first two markers gives a camera
        /// in the matching wireless mode, one fixed marker or a whiteboard prefix gives a camera
        /// built from the TXT records and port, a visualizer prefix is probed asynchronously, and
        /// any other name is ignored.
        /// </summary>
        private void MDnsServiceBrowser_ServiceAdded(object sender, ServiceAnnouncementEventArgs e)
        {
            printService('+', e.Announcement);
            ServiceAnnouncement announcement = e.Announcement;

            ICCamera.WirelessDeviceMode mode = ICCamera.WirelessDeviceMode.None;
            bool isExisting = false;
            // The loop keeps going after a match; any match is enough to return without attaching.
            foreach (ICCamera x in cameras)
            {
                if (x is ICNetCamera && ((x as ICNetCamera).deviceIPAddress == announcement.Addresses[0].ToString()))
                {
                    isExisting = true;
                }

            }

            if (isExisting)
            {
                return;
            }

            if (announcement.Instance.Contains("VZ-X") || announcement.Instance.Contains("VZXU_"))
            {
                IPAddress deviceAddress = announcement.Addresses[0];
                ICNetCameraVZX addCamera = new ICNetCameraVZX(announcement.Instance, deviceAddress, ICCamera.WirelessDeviceMode.VZX, ICNetCamera.APIFormatType.ipevoipcam, 1.0f);
                AttachWirelessDevice(addCamera);
            }
            else if (announcement.Instance.Contains("iDocCam") || (announcement.Instance.ToUpper().Contains("WHITEBOARD_") && announcement.Instance.ToUpper().IndexOf("WHITEBOARD_") == 0))
            {
                // Contains plus IndexOf == 0 on the upper-cased name is a case-insensitive prefix
                // test: "whiteboard_x" matches, "my_whiteboard_x" does not. This camera gets mode,
                // still WirelessDeviceMode.None, together with the TXT records and the service
                // port.
                IPAddress deviceAddress = announcement.Addresses[0];
                ICNetCameraIDocCam addCamera = new ICNetCameraIDocCam(announcement.Instance, deviceAddress, mode, ICNetCamera.APIFormatType.ipevoipcam, 1.0f, announcement.Txt, announcement.Port);
                AttachWirelessDevice(addCamera);
            }
            else if (announcement.Instance.ToUpper().Contains("VISUALIZER_") && announcement.Instance.ToUpper().IndexOf("VISUALIZER_") == 0)
            {
                // Same case-insensitive prefix test as above, for the visualizer prefix.
                string deviveName = announcement.Instance;
                IPAddress deviceAddress = announcement.Addresses[0];

                string strHostName = Dns.GetHostName();
                int i = 1;
                // An announcement whose address belongs to this machine adds no camera; each local
                // address is also printed with a 1-based counter.
                foreach (IPAddress ipaddress in Dns.GetHostAddresses(strHostName))
                {
                    Console.WriteLine("IP #" + i.ToString() + ": " + ipaddress.ToString());
                    i++;
                    if (ipaddress.ToString() == deviceAddress.ToString())
                    {
                        return;
                    }

                }
                // The camera is attached later, from RespCallback, and only if its HTTP info query
                // succeeds.
                checkSharingCamAlive(deviceAddress.ToString(), announcement.Port, deviveName, announcement.Txt);
            }
            return;
        }

        /// <summary>
        /// Decides from the announcement whether to detach network cameras, and if so detaches
        /// every network camera at each announced address. The first TXT entry containing "model"
        /// in any case is examined and the search stops there; its text after the last '=' must
        /// equal the marker exactly. Example: TXT ["txtvers=1", "model=M"] stops at the second
        /// entry and sets the flag only if M equals the marker. The service-type check sets the
        /// flag for any announcement of the browsed type as well.
        /// </summary>
        private void MDnsServiceBrowser_ServiceRemoved(object sender, ServiceAnnouncementEventArgs e)
        {
            printService('-', e.Announcement);
            ServiceAnnouncement announcement = e.Announcement;

            bool isVZXCamera = false;
            for (int i = 0; i < announcement.Txt.Count; i++)
            {
                if (announcement.Txt[i].IndexOf("model", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    if ((announcement.Txt[i].Split('=').Last() == "VZ-X"))
                    {
                        isVZXCamera = true;
                    }
                    break;
                }
            }

            if (announcement.Type == "_dormetroIpCam._tcp")
            {
                isVZXCamera = true;
            }

            if (isVZXCamera)
            {
                foreach (IPAddress address in announcement.Addresses)
                {
                    // Every announced address is detached, not only the first, unlike
                    // ServiceAdded, which uses only the first.
                    DetachWirelessDevice(address.ToString());
                }
            }
        }
        #endregion

        /// <summary>
        /// Looks for a camera acting as the gateway of each connected Wi-Fi interface: the
        /// gateway's MAC is read with SendARP, and only MACs whose first three octets match one of
        /// three fixed prefixes go on to WirelessModel. The lock and the flag keep scans from
        /// overlapping; the flag is cleared after the try, outside the lock, whatever happened
        /// inside.
        /// </summary>
        private void ScanIPCamera()
        {
            try
            {
                lock (_lockScanIPCamera)
                {
                    if (_isScanIPCamera == false && (_wlanClient != null) && (_wlanClient.Interfaces != null) && (_wlanClient.Interfaces.Length > 0))
                    {

                        for (int i = 0; i < _wlanClient.Interfaces.Length; i++)
                        {
                            // Set on each pass; a notification arriving meanwhile sees a scan in
                            // progress and skips its own detach and rescan checks.
                            _isScanIPCamera = true;
                            string macAddress = string.Empty;
                            if (_wlanClient.Interfaces[i].InterfaceState == ICWirelessInterop.WlanInterfaceState.Connected)
                            {
                                string profileName = _wlanClient.Interfaces[i].CurrentConnection.profileName;
                                // The first gateway of the interface is taken as the camera's
                                // address; an interface with no gateway throws here and the outer
                                // catch ends the scan of all remaining interfaces.
                                IPAddress deviceIPAddress = _wlanClient.Interfaces[i].NetworkInterface.GetIPProperties().GatewayAddresses[0].Address;

                                #region Add Logger Notification
                                if (IsSupportLog)
                                {
                                    Hashtable hash = new Hashtable
                                    {
                                       { "0", Thread.CurrentThread.ManagedThreadId },
                                       { "1", new StackTrace(true).GetFrame(0).GetFileLineNumber() },
                                       { "2", new StackTrace(true).GetFrame(0).GetFileName() },
                                       { "3", new StackTrace(true).GetFrame(0).GetMethod().Name },
                                       { "4", new StackTrace(true).GetFrame(1).GetMethod().Name },
                                       { "5", string.Format("Recive device IP address: {0}", deviceIPAddress.ToString()) }
                                    };
                                    NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
                                }
                                #endregion
                                #region SendARP to get Device IP mac address
                                try
                                {
                                    string getMac = "";
                                    // Six bytes is the length of an Ethernet MAC address;
                                    // macAddrLen tells SendARP the buffer size and comes back as
                                    // the number of bytes written.
                                    byte[] macAddr = new byte[6];
                                    uint macAddrLen = (uint)macAddr.Length;
                                    // The four address bytes are packed into the uint in their
                                    // in-memory order, which is the order SendARP reads them in.
                                    // On success each returned byte becomes two lowercase hex
                                    // digits joined by '-', so bytes 01 02 03 04 05 06 give
                                    // "01-02-03-04-05-06".
                                    if (SendARP(BitConverter.ToUInt32(deviceIPAddress.GetAddressBytes(), 0), 0, macAddr, ref macAddrLen) == 0)
                                    {
                                        string[] str = new string[(int)macAddrLen];
                                        for (int j = 0; j < macAddrLen; j++)
                                            str[j] = macAddr[j].ToString("x2");
                                        Console.WriteLine(string.Join("-", str));
                                        getMac = string.Join("-", str);
                                    }

                                    #region Add Logger Notification
                                    if (IsSupportLog)
                                    {
                                        Hashtable hash = new Hashtable
                                        {
                                           { "0", Thread.CurrentThread.ManagedThreadId },
                                           { "1", new StackTrace(true).GetFrame(0).GetFileLineNumber() },
                                           { "2", new StackTrace(true).GetFrame(0).GetFileName() },
                                           { "3", new StackTrace(true).GetFrame(0).GetMethod().Name },
                                           { "4", new StackTrace(true).GetFrame(1).GetMethod().Name },
                                           { "5", string.Format("Command(arp -a) reult: {0}", getMac) }
                                        };
                                        NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
                                    }
                                    #endregion
                                    // Pulls out the first six dash-separated pairs; after a failed
                                    // ARP call getMac is empty, nothing matches and macAddress
                                    // stays empty, so WirelessModel is not reached.
                                    Regex macReg = new Regex(@"(([A-Z]|[a-z]|[0-9]){2}-){5}([A-Z]|[a-z]|[0-9]){2}", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                                    Match ipMacMatch = macReg.Match(getMac);
                                    if (ipMacMatch.Length > 0)
                                    {
                                        macAddress = getMac.Substring(ipMacMatch.Index, ipMacMatch.Length);
                                    }
                                }
                                catch (Exception Err)
                                {
                                    #region Add Logger Notification
                                    if (IsSupportLog)
                                    {
                                        Hashtable hash = new Hashtable
                                        {
                                           { "0", Thread.CurrentThread.ManagedThreadId },
                                           { "1", Err.ToString() }
                                        };
                                        NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
                                    }
                                    #endregion
                                }
                                #endregion
                                if (string.IsNullOrEmpty(macAddress) == false)
                                {
                                     // Substring(0, 8) is the first three octets with their
                                     // dashes, compared case-insensitively against three fixed
                                     // prefixes; the same prefixes decide the device mode in
                                     // WirelessModel.
                                     if (string.Compare(macAddress.Substring(0, 8), "fc-1e-16", true) == 0
                                          || string.Compare(macAddress.Substring(0, 8), "00-1a-1d", true) == 0
                                          || string.Compare(macAddress.Substring(0, 8), "00-18-5c", true)== 0)
                                    {
                                        WirelessModel(profileName, macAddress, deviceIPAddress);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception Err)
            {
                #region Add Logger Notification
                if (IsSupportLog)
                {
                    Hashtable hash = new Hashtable
                    {
                       { "0", Thread.CurrentThread.ManagedThreadId },
                       { "1", Err.ToString() }
                    };
                    NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
                }
                #endregion
            }
            // Cleared even after an exception, so a failed scan does not block the next
            // notification's checks.
            _isScanIPCamera = false;
        }

        /// <summary>
        /// Attaches a gateway camera unless a network camera with the same IP is already listed.
        /// Two of the prefixes attach at once as a WS01-mode camera using the apicgi format at
        /// version 1.0; the third attaches nothing here and starts the HTTP model probe, whose
        /// thread attaches the camera later if the probe succeeds.
        /// </summary>
        private void WirelessModel(string profileName, string macAddress, IPAddress ipAddress)
        {
            lock (_lockWirelessModelObject)
            {
                if (string.IsNullOrEmpty(macAddress) == false)
                {
                    // add
                    bool isExisting = false;
                    for (int i = 0; i < _cameraList.Count; i++)
                    {
                        // The duplicate test uses only the IP text, so a camera already listed at
                        // this address is not added again under a different profile.
                        if (_cameraList[i] is ICNetCamera && ((_cameraList[i] as ICNetCamera).deviceIPAddress == ipAddress.ToString()))
                        {
                            isExisting = true;
                            break;
                        }
                    }

                    if (isExisting == false)
                    {
                        ICNetCamera addCamera = null;
                        ICCamera.WirelessDeviceMode deviceMode = ICCamera.WirelessDeviceMode.None;

                        // Repeats the prefix comparison from ScanIPCamera, where the same three
                        // prefixes let the call through.
                        if ((string.Compare(macAddress.Substring(0, 8), "00-1a-1d", true) == 0) 
                            || (string.Compare(macAddress.Substring(0, 8), "00-18-5c", true) == 0))
                        {
                            deviceMode = ICCamera.WirelessDeviceMode.WS01;
                        }
                        else if (string.Compare(macAddress.Substring(0, 8), "fc-1e-16", true) == 0)
                        {
                            // deviceMode stays None on this path, so no camera is built below and
                            // the probe thread is the only way this device gets attached.
                            CheckWirelessDeviceModel(profileName, string.Format("http://{0}/set_hid.cgi?command=12", ipAddress.ToString()));
                        }

                        if (deviceMode != ICCamera.WirelessDeviceMode.None)
                        {
                            // The Wi-Fi profile name is the camera's first constructor argument,
                            // as on the probe path.
                            addCamera = new ICNetCamera(profileName, ipAddress, deviceMode, ICNetCamera.APIFormatType.apicgi, 1.0f);
                        }

                        if (addCamera != null)
                        {
                            AttachWirelessDevice(addCamera);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Probes the device over HTTP on a background thread and attaches an IP camera from the
        /// reply. No thread starts while a probe is flagged; the flag itself is set inside the
        /// thread, together with the profile name that will name the camera.
        /// </summary>
        private void CheckWirelessDeviceModel(string profileName, String command)
        {
            if (_isCheckWirelessModelAction == false)
            {
                Thread ScanWirelessModel = new Thread(
                    delegate ()
                {
                    // Background, so a probe still waiting on its request does not keep the
                    // process alive at exit.
                    Thread.CurrentThread.IsBackground = true;
                    if ((string.IsNullOrEmpty(profileName) == false) && (string.IsNullOrEmpty(command) == false))
                    {
                        _isCheckWirelessModelAction = true;
                        _wirelessProfileName = profileName;

                        HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(command);
                        webRequest.Method = "GET";
                        // The blocking GetResponse waits up to 15 seconds; a timeout lands in the
                        // catch, which clears both the probe flag and the IP-scan flag.
                        webRequest.Timeout = 15000;
                        webRequest.KeepAlive = false;
                        try
                        {
                            HttpWebResponse response = webRequest.GetResponse() as HttpWebResponse;
                            if (response.StatusCode == HttpStatusCode.OK)
                            {
                                // The body is read in full before the response is closed and
                                // parsed.
                                StreamReader streamReader = new StreamReader(response.GetResponseStream());
                                String result = streamReader.ReadToEnd();
                                response.Close();
                                // The body must be a JSON object; anything else throws in Parse
                                // and goes to the catch.
                                var jsonObject = Newtonsoft.Json.Linq.JObject.Parse(result);
                                #region Add Logger Notification
                                if (IsSupportLog)
                                {
                                    Hashtable hash = new Hashtable
                                    {
                                       { "0", Thread.CurrentThread.ManagedThreadId },
                                       { "1", new StackTrace(true).GetFrame(0).GetFileLineNumber() },
                                       { "2", new StackTrace(true).GetFrame(0).GetFileName() },
                                       { "3", new StackTrace(true).GetFrame(0).GetMethod().Name },
                                       { "4", new StackTrace(true).GetFrame(1).GetMethod().Name },
                                       { "5", string.Format("IP Camera Version full info", result) }
                                    };
                                    NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
                                }
                                #endregion

                                var wirelessDeviceMode = ICCamera.WirelessDeviceMode.None;
                                var apiTyp = ICNetCamera.APIFormatType.None;
                                // Defaults kept when the reply is not recognised as an IP camera
                                // or reports no usable version.
                                var apiVersion = 1.0;

                                // HttpWebRequest.Address is the URI that actually answered, so
                                // this holds when the reply came from the probe URL itself and not
                                // from a redirect elsewhere. Only then is the device treated as an
                                // IP camera.
                                if (webRequest.Address.ToString() == string.Format("http://{0}/set_hid.cgi?command=12", webRequest.Address.Host))
                                {
                                    wirelessDeviceMode = ICCamera.WirelessDeviceMode.IPCamera;

                                    // Status must parse to 1 and an API Version must be present
                                    // for the reported version to be used; otherwise it stays 1.0.
                                    // A reply without Status throws here and reaches the catch.
                                    if (int.Parse(jsonObject["Status"].ToString()) == 1 && jsonObject["API Version"] != null)
                                    {
                                        #region Add Logger Notification
                                        if (IsSupportLog)
                                        {
                                            Hashtable hash = new Hashtable
                                        {
                                           { "0", Thread.CurrentThread.ManagedThreadId },
                                           { "1", new StackTrace(true).GetFrame(0).GetFileLineNumber() },
                                           { "2", new StackTrace(true).GetFrame(0).GetFileName() },
                                           { "3", new StackTrace(true).GetFrame(0).GetMethod().Name },
                                           { "4", new StackTrace(true).GetFrame(1).GetMethod().Name },
                                           { "5", string.Format("IP Camera Version", jsonObject["API Version"].ToString()) }
                                        };
                                            NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
                                        }
                                        #endregion

                                        apiVersion = (double)jsonObject["API Version"];
                                    }

                                    // Strictly greater than 1.4 selects the format of the first
                                    // branch: a reported 1.5 takes it, while 1.4 or the default
                                    // 1.0 gives apicgi.
                                    if (apiVersion > 1.4)
                                    {
                                        apiTyp = ICNetCamera.APIFormatType.ipevoapicgi;
                                    }
                                    else
                                    {
                                        apiTyp = ICNetCamera.APIFormatType.apicgi;
                                    }
                                }

                                // Attaching runs synchronously on the singleton's dispatcher. The
                                // host was written as an IP literal when the URL was built, so
                                // IPAddress.Parse recovers the same address; when the mode is not
                                // IPCamera, addCamera stays null and AttachWirelessDevice attaches
                                // nothing.
                                this.Dispatcher.Invoke(() =>
                                {
                                    ICNetCamera addCamera = null;
                                    if (wirelessDeviceMode == ICCamera.WirelessDeviceMode.IPCamera)
                                    {
                                        // The name is read from _wirelessProfileName at this
                                        // moment, not from the profileName argument captured by
                                        // the thread.
                                        addCamera = new ICNetCamera(_wirelessProfileName, IPAddress.Parse(webRequest.Address.Host), wirelessDeviceMode, apiTyp, apiVersion);
                                    }

                                    AttachWirelessDevice(addCamera);
                                });
                            }
                            else
                            {
                                response.Close();
                                // A non-OK reply clears the probe flag and leaves the IP-scan flag
                                // as it is.
                                _isCheckWirelessModelAction = false;
                            }
                        }
                        catch (Exception)
                        {
                            _isCheckWirelessModelAction = false;
                            _isScanIPCamera = false;
                        }

                    }
                });
                ScanWirelessModel.Start();
            }
        }

        /// <summary>
        /// Public entry that goes straight to attachDevice, without the wireless attach flags.
        /// </summary>
        public void add_iDocCam_WebRTC_Device(ICCamera iDocCam_WebRTC_Device)
        {
            attachDevice(iDocCam_WebRTC_Device);
        }
        /// <summary>
        /// Attaches a network camera unless another attach through here is flagged; a successful
        /// attach also clears the probe flag so a later probe may start. The flag is reset at the
        /// end whether or not anything was attached.
        /// </summary>
        private void AttachWirelessDevice(ICCamera newIPCamera)
        {
            if (_isAttachWirelessDevice == false)
            {
                _isAttachWirelessDevice = true;
                if (newIPCamera != null)
                {
                    _isCheckWirelessModelAction = false;
                    attachDevice(newIPCamera);
                }
            }
            _isAttachWirelessDevice = false;
        }

        /// <summary>
        /// Detaches every network camera whose stored address text equals ipAddress, so the text
        /// must be in IPAddress.ToString form to match.
        /// </summary>
        private void DetachWirelessDevice(string ipAddress)
        {
            for (int i = 0; i < _cameraList.Count; i++)
            {
                if (_cameraList[i] is ICNetCamera && ((_cameraList[i] as ICNetCamera).deviceIPAddress == ipAddress))
                {
                    DetachDevice(_cameraList[i]);
                }
            }
        }

        /// <summary>
        /// The one place cameras enter the list. An object already listed is skipped first;
        /// PrepareToWork runs next, before the UVC checks, so a UVC camera that has needed five or
        /// more source retries or offers no formats is prepared but never listed, announced or
        /// detached. A listed camera is announced with DeviceAttached at once; firmware query and
        /// log entries follow only with logging enabled.
        /// </summary>
        private void attachDevice(ICCamera camera)
        {
            if (_cameraList != null)
            {
                if (_cameraList.Contains(camera) == true)
                {
                    return;
                }
                camera.PrepareToWork();

                ICUVCCamera tempUVCCamera = camera as ICUVCCamera;
                if (tempUVCCamera != null)
                {
                    // A count of 5 or more refuses the camera; 4 still passes.
                    if (tempUVCCamera.retryTime_ToGetSource >= 5)
                    {
                        return;
                    }
                    if (tempUVCCamera.supportedFormats(true).Count < 1)
                    {                       
                        return;
                    }
                }

                // Added before the notification is posted, so listeners reading cameras already
                // see the new camera.
                _cameraList.Add(camera);
                NSNotificationCenter.defaultCenter.postNotification(ICNotification.DeviceAttached, this, camera);
                #region Add Logger Notification
                if (IsSupportLog)
                {
                    string firmwareVersion = string.Empty;
                    // Firmware is queried only when logging is on; for network cameras an empty
                    // result drops the firmware part of the log line.
                    camera.getFirmwareVersion(out firmwareVersion);
                    if (camera is ICUVCCamera)
                    {
                        Hashtable hash = new Hashtable
                        {
                           { "0", Thread.CurrentThread.ManagedThreadId },
                           { "1", new StackTrace(true).GetFrame(0).GetFileLineNumber() },
                           { "2", new StackTrace(true).GetFrame(0).GetFileName() },
                           { "3", new StackTrace(true).GetFrame(0).GetMethod().Name },
                           { "4", new StackTrace(true).GetFrame(1).GetMethod().Name },
                           { "5", String.Format("Attach Device: {0};\r\n Device Path: {1};\r\nFirmware Version:{2}", camera.CameraInstanceName, camera.DevicePath, firmwareVersion) }
                        };
                        NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
                    }

                    if (camera is ICNetCamera)
                    {
                        // The IP-scan flag is cleared only here, inside the logging branch, so
                        // with logging off attaching a network camera leaves it unchanged.
                        if (_isScanIPCamera == true)
                        {
                            _isScanIPCamera = false;
                        }
                        Hashtable hash = new Hashtable
                        {
                           { "0", Thread.CurrentThread.ManagedThreadId },
                           { "1", new StackTrace(true).GetFrame(0).GetFileLineNumber() },
                           { "2", new StackTrace(true).GetFrame(0).GetFileName() },
                           { "3", new StackTrace(true).GetFrame(0).GetMethod().Name },
                           { "4", new StackTrace(true).GetFrame(1).GetMethod().Name }
                        };
                        if (!string.IsNullOrEmpty(firmwareVersion))
                        {
                            hash.Add("5", string.Format("Attach Device: {0};\r\n IP Address: {1};\r\nWireless Device Type:{2};\r\nFirmware Version:{3}", camera.CameraInstanceName, (camera as ICNetCamera).deviceIPAddress, (camera as ICNetCamera).WirelessDeviceMode, firmwareVersion));
                        }
                        else
                        {
                            hash.Add("5", string.Format("Attach Device: {0};\r\n IP Address: {1};\r\nWireless Device Type:{2}", camera.CameraInstanceName, (camera as ICNetCamera).deviceIPAddress, (camera as ICNetCamera).WirelessDeviceMode));
                        }
                        NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Removes one camera and announces it with DeviceDetached; a camera not in the list is
        /// ignored. The work runs on the singleton's dispatcher at Send, the highest dispatcher
        /// priority, and Invoke blocks the caller until it finishes, so callers such as stopMonitor
        /// see the list already updated when this returns.
        /// </summary>
        public void DetachDevice(ICCamera camera)
        {
            if (_cameraList != null)
            {
                // Invoke runs the action at once on the dispatcher's own thread; there it is called directly (Mono has no working Invoke(Action)).
                Action detach = () =>
                {
                    // Checked inside the dispatcher action, so two detach requests for the same
                    // camera lead to one removal and one notification.
                    if (_cameraList.Contains(camera) == true)
                    {
                        // PrepareToDetach runs while the camera is still listed; the notification
                        // goes out only after removal, so listeners no longer find it in cameras.
                        camera.PrepareToDetach();
                        _cameraList.Remove(camera);

                        NSNotificationCenter.defaultCenter.postNotification(ICNotification.DeviceDetached, this, camera);
                        #region Add Logger Notification
                        if (IsSupportLog)
                        {
                            if (camera is ICUVCCamera)
                            {
                                Hashtable hash = new Hashtable
                                {
                                   { "0", Thread.CurrentThread.ManagedThreadId },
                                   { "1", new StackTrace(true).GetFrame(0).GetFileLineNumber() },
                                   { "2", new StackTrace(true).GetFrame(0).GetFileName() },
                                   { "3", new StackTrace(true).GetFrame(0).GetMethod().Name },
                                   { "4", new StackTrace(true).GetFrame(1).GetMethod().Name },
                                   { "5", string.Format("Detach Device: {0}", camera.CameraInstanceName) }
                                };
                                NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
                            }

                            if (camera is ICNetCamera)
                            {
                                Hashtable hash = new Hashtable
                                {
                                   { "0", Thread.CurrentThread.ManagedThreadId },
                                   { "1", new StackTrace(true).GetFrame(0).GetFileLineNumber() },
                                   { "2", new StackTrace(true).GetFrame(0).GetFileName() },
                                   { "3", new StackTrace(true).GetFrame(0).GetMethod().Name },
                                   { "4", new StackTrace(true).GetFrame(1).GetMethod().Name },
                                   { "5", string.Format("Detach Device: {0}", camera.CameraInstanceName) }
                                };
                                NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
                            }
                        }
                        #endregion
                    }
                };
                if (this.CheckAccess())
                {
                    detach();
                }
                else
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, detach);
                }
            }
        }

        /// <summary>
        /// Asks a visualizer device for its info over HTTP without blocking; RespCallback attaches
        /// the camera if the reply is good. It also sets two process-wide ServicePointManager
        /// values, TLS 1.2 as the only protocol and a default limit of 10 connections per service
        /// point, which apply to later HttpWebRequest calls across the process.
        /// </summary>
        private void checkSharingCamAlive(string deviceIP, int servicePort, string cameraName, Object textAttr)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.DefaultConnectionLimit = 10;

                String command = "{\"info\":1}";
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create("http://" + deviceIP + ":" + servicePort.ToString() + "/public.fcgi?" + HttpUtility.UrlEncode(command));
                webRequest.Method = "GET";
                webRequest.ContinueTimeout = 1500;
                webRequest.KeepAlive = false;


                // Everything the callback needs travels in this dictionary as the async state,
                // including the request itself for EndGetResponse; the keys must match the ones
                // RespCallback reads.
                var stateInfo = new Dictionary<String, Object>();
                stateInfo.Add("deviceIP", deviceIP);
                stateInfo.Add("servicePort", servicePort);
                stateInfo.Add("cameraName", cameraName);
                stateInfo.Add("textAttr", textAttr);
                stateInfo.Add("webRequest", webRequest);

                // Failures before this call returns are swallowed and no camera is added; failures
                // of the request itself surface later in RespCallback.
                webRequest.BeginGetResponse(new AsyncCallback(RespCallback), stateInfo);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Completion of the info request, called on a thread-pool thread. A 200 reply with a JSON
        /// body whose Status is 0 leads to a streamer camera built on the application's dispatcher,
        /// attached only if its connection succeeded. Web and other errors are only printed to the
        /// console, so an unreachable device simply does not appear.
        /// </summary>
        private void RespCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                // State of request is asynchronous.
                var stateInfo = asynchronousResult.AsyncState as Dictionary<String, Object>;

                var deviceIP = stateInfo["deviceIP"] as String;
                // The port was stored boxed as int and is unboxed here; it is narrowed to ushort
                // when the camera is built.
                var servicePort = (int)stateInfo["servicePort"];
                var cameraName = stateInfo["cameraName"] as String;
                var textAttr = stateInfo["textAttr"];

                var webRequest = stateInfo["webRequest"] as WebRequest;

                // For HttpWebRequest a failed request or error status throws WebException here,
                // which the first catch prints.
                HttpWebResponse response = webRequest.EndGetResponse(asynchronousResult) as HttpWebResponse;
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    StreamReader streamReader = new StreamReader(response.GetResponseStream());
                    String result = streamReader.ReadToEnd();
                    response.Close();
                    // An empty body is ignored without error; a non-JSON body throws in Parse and
                    // is printed by the general catch.
                    if (!String.IsNullOrEmpty(result))
                    {
                        var jsonObject = JObject.Parse(result);
                        // Success is Status 0 for this query, unlike the model probe, which
                        // expects 1.
                        if (int.Parse(jsonObject["Status"].ToString()) == 0)
                        {
                            // Uses Application.Current's dispatcher, not the singleton's, and
                            // Invoke waits until the camera is built and attached.
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                ICNetCameraVideoStreamer addCamera = new ICNetCameraVideoStreamer(cameraName, IPAddress.Parse(deviceIP), ICCamera.WirelessDeviceMode.None, ICNetCamera.APIFormatType.None, 0, textAttr, (ushort)servicePort);

                                // connectIsSuccess is read right after construction; a camera that
                                // failed to connect is dropped without being attached or detached.
                                if (addCamera.connectIsSuccess)
                                {
                                    // The instance name comes from ShortModel without a "#n"
                                    // number, unlike USB cameras, and the TXT records are stored
                                    // on the camera again after construction.
                                    addCamera.CameraInstanceName = addCamera.ShortModel;
                                    addCamera.mdns_TxtAttr = textAttr;
                                    attachDevice(addCamera);
                                }
                            });
                        }
                    }
                }
            }
            catch (WebException webEx)
            {
                Console.WriteLine("WebException raised!");
                Console.WriteLine("\n{0}", webEx.Message);
                Console.WriteLine("\n{0}", webEx.Status);
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception raised!");
                Console.WriteLine("Source : " + e.Source);
                Console.WriteLine("Message : " + e.Message);
            }
        }
    }

}
