/*
 * Keeps one shared list of attached cameras. The list combines local video capture devices found
 * through DirectShow with a network camera reached through the gateway of a connected wireless
 * interface. startMonitor runs a first capture-device scan, starts WMI watchers whose insert and
 * remove events trigger rescans on the WPF dispatcher, and starts a ten-second timer that probes
 * for the network camera. Each scan compares current devices with the list and routes changes
 * through attachDevice and detachDevice, which post DeviceAttached and DeviceDetached through
 * NotificationCenter. While the list is non-empty, a half-second dispatcher timer asks every
 * camera to refresh itself, and optional diagnostics go out as "LOGKIT" notifications carrying a
 * numbered Hashtable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Xml.Serialization;
using UsbLibrary;
using System.Timers;
using System.Reflection;
using com.dormetro.Presenter.ToolKit;
using System.Threading;
using System.Diagnostics;
using System.Windows;
using DirectShowLib;


namespace com.dormetro.Presenter.CameraKit {
	public class CameraManager {
		/// <summary>
		/// Set by every startMonitor call and read by every logging branch in this class. While it
		/// is false, no LOGKIT entries are built at all.
		/// </summary>
		private static Boolean m_isSupportLog = false;
		public static Boolean isSupportLog {
			get {
				return m_isSupportLog;
			}
		}
		/// <summary>
		/// Names of notifications exchanged through NotificationCenter, where each constant's value
		/// is its own identifier text. This class posts DeviceAttached, DeviceDetached and
		/// STOP_UVCEXTENSION_POLLING, and listens for DETACH_NETCAMERA.
		/// </summary>
		public abstract class Notification {
			public const String DeviceAttached = "DeviceAttached";
			public const String DeviceDetached = "DeviceDetached";
			public const String DeviceSelected = "DeviceSelected";
            public const String DETACH_NETCAMERA = "DETACH_NETCAMERA";
			public const String HID_SNAP_SHOT_BTN = "HID_SNAP_SHOT_BTN";
			public const String HID_FOCUS_BTN_PRESS = "HID_FOCUS_BTN_PRESS";
            public const String HID_FOCUS_BEGIN = "HID_FOCUS_BEGIN";
            public const String HID_FOCUS_FINISH = "HID_FOCUS_FINISH";
            public const String HID_S_AF = "HID_S_AF";
            public const String HID_C_AF = "HID_C_AF";
			public const String CAMERA_EXPOSURE_CHANGE = "CAMERA_EXPOSURE_CHANGE";
			public const String CAMERA_WHITEBALANCE_CHANGE = "CAMERA_WHITEBALANCE_CHANGE";
			public const String POWERLINE_FREQUENCY_CHANGE = "POWERLINE_FREQUENCY_CHANGE";
			public const String ENHANCED_MODE_CHANGE = "ENHANCED_MODE_CHANGE";
			public const String EFFECT_MODE_CHANGE = "EFFECT_MODE_CHANGE";
			public const String WHITEBALANCE_MODE_CHANGE = "WHITEBALANCE_MODE_CHANGE";
			public const String FREEZE_CHANGE = "FREEZE_CHANGE";
			public const String CAMERA_WHITEBALANCE_MANUAL_CHANGE = "CAMERA_WHITEBALANCE_MANUAL_CHANGE";
			public const String CAMERA_EFFECT_COUSTOM_CHANGE = "CAMERA_EFFECT_COUSTOM_CHANGE";
            public const String CAMERA_CALIBRATION_FINISHED = "CAMERA_CALIBRATION_FINISHED";
			public const String BTN_DOWN_OR_UP = "BTN_DOWN_OR_UP";
			public const String WIFILOGIN_MANAGER = "WIFILOGIN_MANAGER";
            public const String STOP_UVCEXTENSION_POLLING = "STOP_UVCEXTENSION_POLLING";
		}

        /// <summary>
        /// Created lazily by sharedManager, and the constructor is private, so this is the only
        /// instance.
        /// </summary>
        private static CameraManager m_manager;

        /// <summary>
        /// Guards startMonitor and stopMonitor so that repeated calls of either do nothing until
        /// the other one has run.
        /// </summary>
        private Boolean m_IsMonitoring = false;

        /// <summary>
        /// Returns a new list on each call, so callers can enumerate it while scans add or remove
        /// entries. The camera objects themselves are shared, not copied.
        /// </summary>
        public List<Camera> cameras {
            get {
                List<Camera> list = new List<Camera>(m_CameraList);
                return list;
            }
        }

        /// <summary>
        /// Held for the whole of scanUVCCameras so that two scans cannot interleave their
        /// compare-and-attach steps.
        /// </summary>
        private Object lockObj = new Object();
        private List<Camera> m_CameraList = new List<Camera>();
        private ManagementEventWatcher watcherAttach;
        private ManagementEventWatcher watcherRemove;
        /// <summary>
        /// Set to true at the end of each capture-device scan. The USB handlers clear it before
        /// starting a rescan and skip rescanning while it is false, so a burst of WMI events starts
        /// one rescan at a time. Events that arrive before the first scan finishes are ignored.
        /// </summary>
        private Boolean isFinishScanUVCCamera = false;
        /// <summary>
        /// Its Elapsed handler is hooked in init. stopMonitor disposes it and sets it to null,
        /// after which startMonitor builds a replacement.
        /// </summary>
        private System.Timers.Timer scanNetCameraTimer = new System.Timers.Timer(1000 * 10); //interval 10s
        private System.Timers.Timer pinIP_Timer = new System.Timers.Timer(1000 * 10); //interval 10s
        public enum NetCameraType {
            None,
            WS01,
            IZiggi
        }
        /// <summary>
        /// Device paths already handled, used only on Windows version 6.0. On that version a path
        /// seen once is not processed again until its camera is detached.
        /// </summary>
        private List<String> CurrentDevicePath = new List<string>();

        /// <summary>
        /// Counts consecutive failed pings of the network camera's gateway. Reaching 3 detaches the
        /// camera, and any successful ping resets the count to 0.
        /// </summary>
        private Int32 connect_Count = 0;
        private Boolean m_IsSupportOthserUVCCamera = false;
        private static List<string> m_manualFocusDeviceList = new List<string>();
        /// <summary>
        /// Profile name of the connected wireless network. The network camera is matched by this
        /// name plus " #1", and detachNetCameraDevice clears it.
        /// </summary>
        private String gatewayName = "";
        /// <summary>
        /// Dispatcher timer, created in attachDevice, that calls updateSelfInfo on every camera
        /// every half second.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer updateSelfInformation;

        /// <summary>
        /// Filled with two fixed entries on the first read that finds the list empty. Callers
        /// receive the same list object, not a copy.
        /// </summary>
        public static List<String> manualFocusDeviceList {
            get {
                if (m_manualFocusDeviceList.Count == 0) {
                    m_manualFocusDeviceList.Add("0204");
                    m_manualFocusDeviceList.Add("0205");
                }
                return m_manualFocusDeviceList;
            }
        }

        /// <summary>
        /// Private, so instances come only from sharedManager. init hooks the Elapsed handler on
        /// the current timer object and registers the DETACH_NETCAMERA observer.
        /// </summary>
        private CameraManager() {
            init();
        }

        /// <summary>
        /// Both flags take effect on the first call after construction or after stopMonitor. Later
        /// calls still overwrite the log flag but otherwise do nothing. The order of steps matters:
        /// the first scan fills the list before the WMI watchers can trigger rescans, and the
        /// network probe starts one second later.
        /// </summary>
        public void startMonitor(Boolean isSupportOthserUVCCamera = false, Boolean isSupportLog = false) {
            try {
                m_isSupportLog = isSupportLog;
                if (!m_IsMonitoring) {
                    if (CameraManager.isSupportLog) {
                        // Keys of the log entry: "0" message, "1" file, "2" line and "3" name of
                        // the current method, "4" caller name, "5" error text, "6" stack trace or
                        // null. Every log block in this class uses this layout.
                        Hashtable ehlog = new Hashtable();
                        ehlog.Add("0", "CameraManager.cs; start set scan camera status");
                        ehlog.Add("1", new StackTrace(true).GetFrame(0).GetFileName());
                        ehlog.Add("2", new StackTrace(true).GetFrame(0).GetFileLineNumber());
                        ehlog.Add("3", new StackTrace(true).GetFrame(0).GetMethod().Name);
                        ehlog.Add("4", new StackTrace(true).GetFrame(1).GetMethod().Name);
                        ehlog.Add("5", "");
                        ehlog.Add("6", null);
                        NotificationCenter.defaultCenter.postNotification("LOGKIT", this, ehlog);
                    }

                    m_IsSupportOthserUVCCamera = isSupportOthserUVCCamera;
                    sharedManager.scanUVCCameras();
                    startUSBHandler();

                    m_IsMonitoring = true;
                    // After stopMonitor the timer is null. A new timer has no Elapsed handler, so
                    // init must hook it again and re-add the observer that stopMonitor removed.
                    if (scanNetCameraTimer == null) {
                        scanNetCameraTimer = new System.Timers.Timer(1000 * 10); //interval 10s
                        init();
                    }
                    if (!scanNetCameraTimer.Enabled) {
                        System.Threading.Thread.Sleep(1000);
                        scanNetCameraTimer.Start();
                    }
                }
            } catch (Exception e) {
                if (CameraManager.isSupportLog) {
                    Hashtable ehlog = new Hashtable();
                    ehlog.Add("0", "CameraManager.cs");
                    ehlog.Add("1", new StackTrace(true).GetFrame(0).GetFileName());
                    ehlog.Add("2", new StackTrace(true).GetFrame(0).GetFileLineNumber());
                    ehlog.Add("3", new StackTrace(true).GetFrame(0).GetMethod().Name);
                    ehlog.Add("4", new StackTrace(true).GetFrame(1).GetMethod().Name);
                    ehlog.Add("5", e.Message);
                    ehlog.Add("6", new StackTrace(e));
                    NotificationCenter.defaultCenter.postNotification("LOGKIT", this, ehlog);
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread rather than the UI thread. This is why the probe marshals
        /// its list changes through the dispatcher.
        /// </summary>
        void scanNetCameraTimer_Elapsed(object sender, ElapsedEventArgs e) {
            ScanIPCamera();
        }

        /// <summary>
        /// Tells observers that every camera is detached but keeps the cameras in m_CameraList. A
        /// later startMonitor scan therefore treats devices that are still present as existing and
        /// does not attach them again.
        /// </summary>
        public void stopMonitor() {
            try {

                if (m_IsMonitoring) {

                    stopUSBHandler();

                    m_IsMonitoring = false;

                    // Posts with a null sender, unlike the posts from detachDevice, which pass
                    // this manager.
                    for (int i = 0; i < m_CameraList.Count; i++) {
                        NotificationCenter.defaultCenter.postNotification(Notification.DeviceDetached, null, m_CameraList[i]);
                    }

                    if (scanNetCameraTimer != null) {
                        scanNetCameraTimer.Stop();
                        scanNetCameraTimer.Dispose();
                        scanNetCameraTimer = null;
                    }
                    if ((updateSelfInformation != null) && (updateSelfInformation.IsEnabled)) {
                        updateSelfInformation.Stop();
                    }
                    NotificationCenter.defaultCenter.removeNotificationObserver(Notification.DETACH_NETCAMERA, receive_Detsch_Netcamera);
                }
            } catch (Exception e) {
                if (isSupportLog) {
                    Hashtable ehlog = new Hashtable();
                    ehlog.Add("0", "CameraManager.cs");
                    ehlog.Add("1", new StackTrace(true).GetFrame(0).GetFileName());
                    ehlog.Add("2", new StackTrace(true).GetFrame(0).GetFileLineNumber());
                    ehlog.Add("3", new StackTrace(true).GetFrame(0).GetMethod().Name);
                    ehlog.Add("4", new StackTrace(true).GetFrame(1).GetMethod().Name);
                    ehlog.Add("5", e.Message);
                    ehlog.Add("6", new StackTrace(e));
                    NotificationCenter.defaultCenter.postNotification("LOGKIT", this, ehlog);
                }
            }
        }

        /// <summary>
        /// Lets other code pause or resume network probing. Does nothing once stopMonitor has
        /// disposed the timer.
        /// </summary>
        public void refreshScanNetCameraTimerState(Boolean isWork) {
            if (scanNetCameraTimer != null) {
                if (isWork) {
                    scanNetCameraTimer.Start();
                } else {
                    scanNetCameraTimer.Stop();
                }
            }
        }


        private void startUSBHandler() {
            AddUSBRemovalHandler();
            AddUSBInsertionHandler();
        }

        /// <summary>
        /// The watchers are only stopped here. They are disposed and replaced on the next
        /// startUSBHandler.
        /// </summary>
        private void stopUSBHandler() {
            if (watcherRemove != null)
                watcherRemove.Stop();
            if (watcherAttach != null)
                watcherAttach.Stop();

        }

        /// <summary>
        /// Forces a full rescan without the isFinishScanUVCCamera guard. It posts
        /// STOP_UVCEXTENSION_POLLING, stops both timers and the WMI watchers, rescans synchronously
        /// on the UI thread, then restarts the timers. The watchers come back only through
        /// startMonitor's startUSBHandler.
        /// </summary>
        public void DeviceChanged() {
            NotificationCenter.defaultCenter.postNotification(Notification.STOP_UVCEXTENSION_POLLING, this, null);
            if ((updateSelfInformation != null) && (updateSelfInformation.IsEnabled)) {
                updateSelfInformation.Stop();
            }
            if ((scanNetCameraTimer != null) && (scanNetCameraTimer.Enabled)) {
                scanNetCameraTimer.Stop();
            }

            if ((watcherAttach != null) || (watcherRemove != null)) {
                stopUSBHandler();
            }
            // Dispatcher.Invoke blocks until the scan has run on the UI thread, so the list count
            // checked next reflects the new scan.
            Application.Current.Dispatcher.Invoke(new Action(() => {
                scanUVCCameras();
            }));

            if (m_CameraList.Count != 0) {
                if ((updateSelfInformation != null) || (!updateSelfInformation.IsEnabled)) {
                    updateSelfInformation.Start();
                }
            }
            if (scanNetCameraTimer != null) {
                scanNetCameraTimer.Start();
            }
        }

        /// <summary>
        /// Event type 3 of Win32_DeviceChangeEvent reports a device removal. Any earlier watcher is
        /// disposed first, so only one removal subscription stays alive.
        /// </summary>
        private void AddUSBRemovalHandler() {
            if (watcherRemove != null)
                watcherRemove.Dispose();
            watcherRemove = new ManagementEventWatcher();
            watcherRemove.EventArrived += new EventArrivedEventHandler(USBRemoved);
            watcherRemove.Query = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 3");
            watcherRemove.Start();
        }

        /// <summary>
        /// Same pattern as the removal watcher, for event type 2, a device arrival.
        /// </summary>
        void AddUSBInsertionHandler() {
            if (watcherAttach != null)
                watcherAttach.Dispose();
            watcherAttach = new ManagementEventWatcher();
            watcherAttach.EventArrived += new EventArrivedEventHandler(USBAdded);
            watcherAttach.Query = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2");
            watcherAttach.Start();
        }


        /// <summary>
        /// WMI event callback that runs on a background thread. Both timers are paused around the
        /// rescan so that neither the network probe nor the per-camera refresh runs while the list
        /// is rebuilt.
        /// </summary>
        private void USBAdded(object sender, EventArgs e) {
            if ((updateSelfInformation != null) && (updateSelfInformation.IsEnabled)) {
                updateSelfInformation.Stop();
            }
            if ((scanNetCameraTimer != null) && (scanNetCameraTimer.Enabled)) {
                scanNetCameraTimer.Stop();
            }
            if (isFinishScanUVCCamera) {
                isFinishScanUVCCamera = false;
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    scanUVCCameras();
                }));
            }

            if (m_CameraList.Count != 0) {
                if ((updateSelfInformation != null) || (!updateSelfInformation.IsEnabled)) {
                    updateSelfInformation.Start();
                }
            }
            if (scanNetCameraTimer != null) {
                scanNetCameraTimer.Start();
            }

        }

        /// <summary>
        /// Same steps as USBAdded, but it first posts STOP_UVCEXTENSION_POLLING so listeners stop
        /// polling a camera that may be gone.
        /// </summary>
        private void USBRemoved(object sender, EventArgs e) {
            NotificationCenter.defaultCenter.postNotification(Notification.STOP_UVCEXTENSION_POLLING, this, null);
            if ((updateSelfInformation != null) && (updateSelfInformation.IsEnabled)) {
                updateSelfInformation.Stop();
            }
            if ((scanNetCameraTimer != null) && (scanNetCameraTimer.Enabled)) {
                scanNetCameraTimer.Stop();
            }
            if (isFinishScanUVCCamera) {
                isFinishScanUVCCamera = false;
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    scanUVCCameras();
                }));
            }
            if (m_CameraList.Count != 0) {
                if ((updateSelfInformation != null) || (!updateSelfInformation.IsEnabled)) {
                    updateSelfInformation.Start();
                }
            }

            if ((scanNetCameraTimer != null) && (!scanNetCameraTimer.Enabled)) {
                scanNetCameraTimer.Start();
            }
        }

        /// <summary>
        /// Lazy singleton access. The first read runs the constructor and therefore init.
        /// </summary>
        public static CameraManager sharedManager {
            get {
                if (m_manager == null) {
                    m_manager = new CameraManager();
                }
                return m_manager;
            }
        }


        /// <summary>
        /// Maps a capture device to a camera subclass by substrings of its device path. A path with
        /// the "vid_1778" token found after its first character goes through the product table,
        /// where several product tokens share one subclass. Such a path with no listed product
        /// returns null, which scanUVCCameras skips. Any other path yields an OtherUVCCamera, whose
        /// use is gated later by m_IsSupportOthserUVCCamera.
        /// </summary>
        private Camera createDORMETROCameraInstance(DsDevice dsdevice) {

            String devicePath = dsdevice.DevicePath;

            if (devicePath.IndexOf("vid_1778") > 0) {
                if (devicePath.IndexOf("pid_0204") > 0) {
                    return new P2V(dsdevice);
                } else if (devicePath.IndexOf("pid_0205") > 0) {
                    return new Ziggi(dsdevice);
                } else if (devicePath.IndexOf("pid_0206") > 0) {
                    return new ZiggiHD(dsdevice);
                } else if (devicePath.IndexOf("pid_0207") > 0) {
                    return new VZ_1(dsdevice);
                } else if (devicePath.IndexOf("pid_0208") > 0) {
                    return new P2V_R(dsdevice);
                } else if (devicePath.IndexOf("pid_0209") > 0) {
                    return new P2V_R(dsdevice);
                } else if (devicePath.IndexOf("pid_0210") > 0) {
                    return new ZiggiHD(dsdevice);
                } else if (devicePath.IndexOf("pid_0211") > 0) {
                    return new VZ_1(dsdevice);
                } else if (devicePath.IndexOf("pid_0212") > 0) {
                    return new ZiggiHD_2(dsdevice);
                } else if (devicePath.IndexOf("pid_0214") > 0) {
                    return new P2V_R(dsdevice);
                } else if (devicePath.IndexOf("pid_0215") > 0) {
                    return new VZ_1(dsdevice);
                } else if (devicePath.IndexOf("pid_0216") > 0) {
                    return new ZiggiHD(dsdevice);
                } else if (devicePath.IndexOf("pid_0219") > 0) {
                    return new ZiggiHD_2(dsdevice);
                } 
            } else {
                return new OtherUVCCamera(dsdevice);
            }
            return null;
        }

        /// <summary>
        /// Called from the constructor, and from startMonitor after the timer is recreated. Calling
        /// it twice on one timer would hook the Elapsed handler twice.
        /// </summary>
        private void init() {
            scanNetCameraTimer.Elapsed += new ElapsedEventHandler(scanNetCameraTimer_Elapsed);
            NotificationCenter.defaultCenter.addNotificationObserver(Notification.DETACH_NETCAMERA, receive_Detsch_Netcamera);
        }

        private void scanUSBCameras() {

        }

        /// <summary>
        /// Reconciles m_CameraList with the current DirectShow video input devices in two passes.
        /// The first pass detaches every UVCCamera whose uuid is no longer among the device paths.
        /// The second creates and attaches cameras for paths not yet in the list. List entries that
        /// are not UVCCamera are never removed here. The USB handlers and DeviceChanged run this
        /// method through the dispatcher.
        /// </summary>
        private void scanUVCCameras() {
            lock (lockObj) {
                DsDevice[] dsdevices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
                List<String> pathes = scanDevicePathes(dsdevices);

                // Removals are collected first because detachDevice changes m_CameraList, which
                // cannot be modified while the foreach is enumerating it.
                List<Camera> removedList = new List<Camera>();

                foreach (Camera camera in m_CameraList) {

                    UVCCamera uvcCam = camera as UVCCamera;

                    if (uvcCam != null && !pathes.Contains(uvcCam.uuid)) {
                        removedList.Add(camera);
                    }
                }

                foreach (Camera camera in removedList) {
                    detachDevice(camera);

                    // Forgetting the path on version 6.0 lets the same device be picked up again
                    // if it returns.
                    if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 0 && CurrentDevicePath.Contains(camera.devicePath)) {
                        CurrentDevicePath.Remove(camera.devicePath);
                    }
                }

                foreach (DsDevice dsdevice in dsdevices) {
                    // On Windows 6.0 a recorded path is skipped even when no camera was attached
                    // for it, for example when its format list was empty.
                    if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 0) {
                        if (CurrentDevicePath.Contains(dsdevice.DevicePath)) {
                            continue;
                        } else {
                            CurrentDevicePath.Add(dsdevice.DevicePath);
                        }
                    }

                    // Existence is checked against each camera's uuid, the same value the removal
                    // pass compares with the current device paths.
                    if (!isExistingCamera(dsdevice.DevicePath)) {
                        Camera camera = createDORMETROCameraInstance(dsdevice);

                        //if the camera is OtherUCV, then should check whether its format is null & whether allow to support generic UCV camera.
                        bool isCon = true;
                        if (camera is OtherUVCCamera) {
                            isCon = m_IsSupportOthserUVCCamera;
                        }
                        // A camera is attached only when creation succeeded and it reports at
                        // least one format. A generic UVC device also needs generic support to
                        // have been enabled in startMonitor.
                        if ((isCon) && (camera != null) && (camera.supportedFormats().Count != 0)) {
                            // Picks the lowest unused number for this model. If "X #1" and "X #2"
                            // already exist, the loop tests 1 and 2, finds both taken, and names
                            // the new camera "X #3".
                            int i = 1;
                            string instanceName;
                            while (true) {
                                instanceName = camera.shortModel + " #" + i;
                                bool isDuplicated = false;
                                for (int j = 0; j < m_CameraList.Count; j++) {
                                    if (m_CameraList[j].CameraInstanceName == instanceName) {
                                        isDuplicated = true;
                                        break;
                                    }
                                }
                                if (!isDuplicated) {
                                    camera.CameraInstanceName = instanceName;
                                    break;
                                } else {
                                    i++;
                                    continue;
                                }
                            }
                            attachDevice(camera);
                        }
                    }
                }
                // Marks the scan as complete so the next WMI event may start another rescan.
                isFinishScanUVCCamera = true;
            }
        }

        /// <summary>
        /// Probes for the network camera on each timer tick. It stops the timer and returns at once
        /// if NativeWifi reports that scanning is stopped. A connected interface supplies the
        /// profile name and first gateway. If no camera is named after that profile, a NetCamera is
        /// built on the gateway at port 8080 and attached if it reports a known type; otherwise the
        /// gateway is pinged. A disconnected interface, or no interfaces at all, detaches the
        /// network camera.
        /// </summary>
        private void ScanIPCamera() {
            Boolean isExisting_NetCamera = false;
            Boolean isSupportStopScanCamera = false;
            try {
                if ((scanNetCameraTimer != null) && (scanNetCameraTimer.Enabled)) {
                    scanNetCameraTimer.Stop();
                }
                NativeWifi.WlanClient client = new NativeWifi.WlanClient();
                if (NativeWifi.WlanClient.isStopScanNetCamera) {
                    isSupportStopScanCamera = true;
                    if (isSupportLog) {
                        Hashtable ehlog = new Hashtable();
                        ehlog.Add("0", "CameraManager.cs; stop support scan IP camera");
                        ehlog.Add("1", new StackTrace(true).GetFrame(0).GetFileName());
                        ehlog.Add("2", new StackTrace(true).GetFrame(0).GetFileLineNumber());
                        ehlog.Add("3", new StackTrace(true).GetFrame(0).GetMethod().Name);
                        ehlog.Add("4", new StackTrace(true).GetFrame(1).GetMethod().Name);
                        ehlog.Add("5", "");
                        ehlog.Add("6", null);
                        NotificationCenter.defaultCenter.postNotification("LOGKIT", this, ehlog);
                    }
                    return;
                }
                if (client.Interfaces.Length > 0) {
                    for (int i = 0; i < client.Interfaces.Length; i++) {
                        if (client.Interfaces[i].InterfaceState == NativeWifi.Wlan.WlanInterfaceState.Connected) {
                            gatewayName = client.Interfaces[i].CurrentConnection.profileName;
                            // Takes only the first gateway. An interface without a gateway throws
                            // here; the catch block logs it, and the finally block still decides
                            // whether to restart the timer.
                            System.Net.IPAddress gawAddr = client.Interfaces[i].NetworkInterface.GetIPProperties().GatewayAddresses[0].Address;

                            for (int j = 0; j < m_CameraList.Count; j++) {
                                if (m_CameraList[j].CameraInstanceName == gatewayName + " #1") {
                                    isExisting_NetCamera = true;
                                    break;
                                }
                            }

                            if (!isExisting_NetCamera) {
                                NetCamera netCamera = new NetCamera(gatewayName, gawAddr.ToString(), new System.Net.IPEndPoint(gawAddr, 8080));

                                // Instances whose type is None are dropped without being attached.
                                if (netCamera.NetCameraType != NetCameraType.None) {
                                    bool isDuplicated = false;
                                    for (int j = 0; j < m_CameraList.Count; j++) {
                                        // Network cameras are always numbered 1. A second camera
                                        // with the same short model is only logged, not attached.
                                        if (m_CameraList[j].CameraInstanceName == netCamera.shortModel + " #1") {
                                            isDuplicated = true;
                                        }
                                    }
                                    if (!isDuplicated) {
                                        netCamera.CameraInstanceName = netCamera.shortModel + " #1";
                                        // attachDevice may create a DispatcherTimer, so the call
                                        // is marshalled to the UI thread to bind that timer to the
                                        // UI dispatcher.
                                        Application.Current.Dispatcher.Invoke(new Action(() => {
                                            attachDevice(netCamera);
                                        }));
                                    } else {
                                        if (isSupportLog) {
                                            Hashtable ehlog = new Hashtable();
                                            ehlog.Add("0", "CameraManager.cs; get the same net camera that is already add to camera list");
                                            ehlog.Add("1", new StackTrace(true).GetFrame(0).GetFileName());
                                            ehlog.Add("2", new StackTrace(true).GetFrame(0).GetFileLineNumber());
                                            ehlog.Add("3", new StackTrace(true).GetFrame(0).GetMethod().Name);
                                            ehlog.Add("4", new StackTrace(true).GetFrame(1).GetMethod().Name);
                                            ehlog.Add("5", "");
                                            ehlog.Add("6", null);
                                            NotificationCenter.defaultCenter.postNotification("LOGKIT", this, ehlog);
                                        }
                                    }
                                }
                            } else {
                                // Example: the pings fail, fail, then succeed, which leaves the
                                // count at 0. Three failures in a row reach 3, detach the camera
                                // and reset the count to 0.
                                bool can_Ping = PingIP(gawAddr.ToString());
                                if (!can_Ping) {
                                    connect_Count++;
                                    if (connect_Count == 3) {
                                        detachNetCameraDevice();
                                        connect_Count = 0;
                                    }
                                } else {
                                    connect_Count = 0;
                                }
                            }
                        } else {
                            detachNetCameraDevice();
                        }
                    }
                } else {
                    detachNetCameraDevice();
                }
            } catch (Exception e) {
                if (isSupportLog) {
                    Hashtable ehlog = new Hashtable();
                    ehlog.Add("0", "CameraManager.cs");
                    ehlog.Add("1", new StackTrace(true).GetFrame(0).GetFileName());
                    ehlog.Add("2", new StackTrace(true).GetFrame(0).GetFileLineNumber());
                    ehlog.Add("3", new StackTrace(true).GetFrame(0).GetMethod().Name);
                    ehlog.Add("4", new StackTrace(true).GetFrame(1).GetMethod().Name);
                    ehlog.Add("5", e.Message);
                    ehlog.Add("6", new StackTrace(e));
                    NotificationCenter.defaultCenter.postNotification("LOGKIT", this, ehlog);
                }
            }finally{
                // The timer is restarted here only when scanning was not stopped, no existing
                // network camera was found, and NetCamera.isSupportCommand is true. Otherwise it
                // stays stopped until another caller starts it, such as the USB handlers,
                // DeviceChanged, refreshScanNetCameraTimerState or detachNetCameraDevice.
                if ((!isSupportStopScanCamera)&&(!isExisting_NetCamera)&&NetCamera.isSupportCommand) {
                    if ((scanNetCameraTimer != null)&&(!scanNetCameraTimer.Enabled)) {
                        scanNetCameraTimer.Start();
                    }
                }
            }
        }
        /// <summary>
        /// Observer for DETACH_NETCAMERA, registered in init. It removes the network camera and
        /// resumes probing after a one-second pause.
        /// </summary>
        public void receive_Detsch_Netcamera(String notificationName, Object sender, Object userInfo) {
            detachNetCameraDevice();
            if ((scanNetCameraTimer != null) && (!scanNetCameraTimer.Enabled)) {
                System.Threading.Thread.Sleep(1000);
                scanNetCameraTimer.Start();
            }
        }
        /// <summary>
        /// Detaches the camera named after the current profile on the UI thread and clears the
        /// stored profile name. It then restarts the probe timer after a one-second pause if the
        /// timer was stopped.
        /// </summary>
        private void detachNetCameraDevice() {
            for (int j = 0; j < m_CameraList.Count; j++) {
                if (m_CameraList[j].CameraInstanceName == gatewayName + " #1") {
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        detachDevice(m_CameraList[j]);
                    }));
                    this.gatewayName = "";
                    if ((scanNetCameraTimer != null) && (!scanNetCameraTimer.Enabled)) {
                        System.Threading.Thread.Sleep(1000);
                        scanNetCameraTimer.Start();
                    }
                }
            }
        }


        /// <summary>
        /// Returns true only for a successful echo reply. Text that cannot be parsed as an address,
        /// or a ping error, is caught and reported as false.
        /// </summary>
        private Boolean PingIP(string ipPath) {
            try{
                    System.Net.IPAddress ipo = System.Net.IPAddress.Parse(ipPath);
                    System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
                    System.Net.NetworkInformation.PingReply pr = ping.Send(ipo);
                    ping.Dispose();
                    if (pr.Status == System.Net.NetworkInformation.IPStatus.Success) {
                        return true;
                    }
                    return false;
            } catch (Exception  e) {
                if (isSupportLog) {
                    Hashtable ehlog = new Hashtable();
                    ehlog.Add("0", "CameraManager.cs");
                    ehlog.Add("1", new StackTrace(true).GetFrame(0).GetFileName());
                    ehlog.Add("2", new StackTrace(true).GetFrame(0).GetFileLineNumber());
                    ehlog.Add("3", new StackTrace(true).GetFrame(0).GetMethod().Name);
                    ehlog.Add("4", new StackTrace(true).GetFrame(1).GetMethod().Name);
                    ehlog.Add("5", e.Message);
                    ehlog.Add("6", new StackTrace(e));
                    NotificationCenter.defaultCenter.postNotification("LOGKIT", this, ehlog);
                }
                return false;
            }
        }

        private void CameraManager_WlanConnectionNotification(NativeWifi.Wlan.WlanNotificationData notifyData, NativeWifi.Wlan.WlanConnectionNotificationData connNotifyData) {
        }

        //fm the recent scanned result, get the array of all devices' paths.
        private List<String> scanDevicePathes(DsDevice[] devices) {
            List<String> list = new List<String>();
            foreach (DsDevice device in devices) {
                list.Add(device.DevicePath);
            }
            return list;
        }

        //check whether a camera has been in camera list.
        private Boolean isExistingCamera(String devicePath) {
            Boolean existing = false;
            foreach (Camera camera in m_CameraList) {
                if (devicePath == camera.uuid) {
                    existing = true;
                    break;
                }
            }

            return existing;
        }

        /// <summary>
        /// Ignores null. Adds the camera, announces it, and makes sure the refresh timer is
        /// running, replacing a stopped timer with a new one. The firmware query runs only for
        /// cameras that are not NetCamera, and only when logging is on.
        /// </summary>
        public void attachDevice(Camera camera) {
            if (camera != null) {
                m_CameraList.Add(camera);
                NotificationCenter.defaultCenter.postNotification(Notification.DeviceAttached, this, camera);

                if ((updateSelfInformation == null) || (!updateSelfInformation.IsEnabled)) {
                    updateSelfInformation = null;
                    updateSelfInformation = new System.Windows.Threading.DispatcherTimer();
                    updateSelfInformation.Interval = TimeSpan.FromSeconds(0.5);
                    updateSelfInformation.Tick += new EventHandler(updateSelfInformation_Tick);
                    updateSelfInformation.Start();
                }

                if (camera is NetCamera) {
                    if (isSupportLog) {
                        Hashtable eh = new Hashtable();
                        eh.Add("0", "CameraManager.cs; add camera: " + camera.CameraInstanceName + "; \n\tWayPath: " + (camera as NetCamera).GatewayPath + "; \n\tnetCameraType: " + (camera as NetCamera).NetCameraType);
                        eh.Add("1", new StackTrace(true).GetFrame(0).GetFileName());
                        eh.Add("2", new StackTrace(true).GetFrame(0).GetFileLineNumber());
                        eh.Add("3", new StackTrace(true).GetFrame(0).GetMethod().Name);
                        eh.Add("4", new StackTrace(true).GetFrame(1).GetMethod().Name);
                        eh.Add("5", "");
                        eh.Add("6", null);
                        NotificationCenter.defaultCenter.postNotification("LOGKIT", this, eh);
                    }
                } else {
                    if (isSupportLog) {
                        string firmwareVersion = "";
                        camera.getFirmwareVersion(out firmwareVersion);
                        Hashtable eh = new Hashtable();
                        eh.Add("0", "CameraManager.cs; add camera: " + camera.CameraInstanceName + "; \n\tdevice path: " + camera.devicePath + "; \n\tFirmwareVersion: " + firmwareVersion);
                        eh.Add("1", new StackTrace(true).GetFrame(0).GetFileName());
                        eh.Add("2", new StackTrace(true).GetFrame(0).GetFileLineNumber());
                        eh.Add("3", new StackTrace(true).GetFrame(0).GetMethod().Name);
                        eh.Add("4", new StackTrace(true).GetFrame(1).GetMethod().Name);
                        eh.Add("5", "");
                        eh.Add("6", null);
                        NotificationCenter.defaultCenter.postNotification("LOGKIT", this, eh);
                    }
                }
            }
        }
        /// <summary>
        /// Refreshes every listed camera on the UI thread every half second.
        /// </summary>
        private void updateSelfInformation_Tick(object sender, EventArgs e) {
            for (int i = 0; i < m_CameraList.Count; i++) {
                m_CameraList[i].updateSelfInfo();
            }
        }
        /// <summary>
        /// Cameras not in the list are ignored. prepareToDetach runs before removal and before
        /// DeviceDetached is posted, so the camera's own teardown happens while it is still listed.
        /// </summary>
        private void detachDevice(Camera camera) {
            if (m_CameraList.Contains(camera)) {
                camera.prepareToDetach();
                m_CameraList.Remove(camera);
                NotificationCenter.defaultCenter.postNotification(Notification.DeviceDetached, this, camera);
                if (isSupportLog) {
                    Hashtable eh = new Hashtable();
                    eh.Add("0", "CameraManager.cs; remove camera: " + camera.CameraInstanceName);
                    eh.Add("1", new StackTrace(true).GetFrame(0).GetFileName());
                    eh.Add("2", new StackTrace(true).GetFrame(0).GetFileLineNumber());
                    eh.Add("3", new StackTrace(true).GetFrame(0).GetMethod().Name);
                    eh.Add("4", new StackTrace(true).GetFrame(1).GetMethod().Name);
                    eh.Add("5", "");
                    eh.Add("6", null);
                    NotificationCenter.defaultCenter.postNotification("LOGKIT", this, eh);
                }
            }
            // Runs even when the camera was not listed, and stops the refresh timer whenever the
            // list is empty.
            if ((m_CameraList.Count == 0) && (updateSelfInformation != null) && (updateSelfInformation.IsEnabled)) {
                updateSelfInformation.Stop();
            }
        }
    }
}
