using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;

namespace com.dormetro.Presenter.CameraKit {
    public class StreamProxy {
        private static StreamProxy m_Proxy;
        private Dictionary<Camera, Dictionary<ObserverInfoKey, object>> m_ObserverDictionary = new Dictionary<Camera, Dictionary<ObserverInfoKey, object>>();
        private BackgroundWorker scanActionStreamBackgroundWork = new BackgroundWorker();
        private Dictionary<Camera, bool> m_checkCameraStream = new Dictionary<Camera, bool>();
        private Dictionary<Camera, CameraAction> m_ActiveCameraInformation = new Dictionary<Camera, CameraAction>();

        private StreamProxy() {
            com.dormetro.Presenter.ToolKit.NotificationCenter.defaultCenter.addNotificationObserver("DeviceDetached", detachCamera);

            scanActionStreamBackgroundWork.WorkerSupportsCancellation = true;
            scanActionStreamBackgroundWork.DoWork += scanActionStreamBackgroundWork_DoWork;
            scanActionStreamBackgroundWork.RunWorkerCompleted += scanActionStreamBackgroundWork_RunWorkerCompleted;
        }

        private void scanActionStreamBackgroundWork_DoWork(object sender, DoWorkEventArgs e) {
            foreach (KeyValuePair<Camera, Dictionary<ObserverInfoKey, object>> item in m_ObserverDictionary) {
                Camera key_camera = item.Key;
                m_checkCameraStream[key_camera] = false;
            }
            Thread.Sleep(TimeSpan.FromSeconds(3));
        }

        private void scanActionStreamBackgroundWork_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            if (m_ObserverDictionary.Count > 0) {
                try {
                    foreach (KeyValuePair<Camera, Dictionary<ObserverInfoKey, object>> item in m_ObserverDictionary) {
                        Camera key_camera = item.Key;
                        if (!m_checkCameraStream[key_camera]) {
                            if (CameraManager.isSupportLog) {
                                System.Collections.Hashtable sucess_log = new System.Collections.Hashtable();
                                sucess_log.Add("0", "StreamProxy.cs; restart " + key_camera + "'s camera stream");
                                sucess_log.Add("1", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileName());
                                sucess_log.Add("2", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber());
                                sucess_log.Add("3", new System.Diagnostics.StackTrace(true).GetFrame(0).GetMethod().Name);
                                sucess_log.Add("4", new System.Diagnostics.StackTrace(true).GetFrame(1).GetMethod().Name);
                                sucess_log.Add("5", "");
                                sucess_log.Add("6", null);
                                com.dormetro.Presenter.ToolKit.NotificationCenter.defaultCenter.postNotification("LOGKIT", this, sucess_log);
                            }
                            stopStreamObserver(key_camera);
                            startStreamObserver(key_camera);
                        }
                    }
                    if (!scanActionStreamBackgroundWork.IsBusy) {
                        scanActionStreamBackgroundWork.RunWorkerAsync();
                    }
                } catch (Exception) {
                    if (CameraManager.isSupportLog) {
                        System.Collections.Hashtable log = new System.Collections.Hashtable();
                        log.Add("0", String.Format("StreamProxy.cs; Restart camera stream error!!\nObserverDictionary count = {0}", m_ObserverDictionary.Count));
                        log.Add("1", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileName());
                        log.Add("2", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber());
                        log.Add("3", new System.Diagnostics.StackTrace(true).GetFrame(0).GetMethod().Name);
                        log.Add("4", new System.Diagnostics.StackTrace(true).GetFrame(1).GetMethod().Name);
                        log.Add("5", "");
                        log.Add("6", null);
                        com.dormetro.Presenter.ToolKit.NotificationCenter.defaultCenter.postNotification("LOGKIT", this, log);
                    }
                }
            }
        }

        public static StreamProxy sharedProxy {
            get {
                if (m_Proxy == null) {
                    m_Proxy = new StreamProxy();
                }

                return m_Proxy;
            }
        }

        private void detachCamera(string msg, object sender, object obj) {
            if (m_ObserverDictionary.ContainsKey(obj as Camera)) {
                Dictionary<ObserverInfoKey, object> info = m_ObserverDictionary[obj as Camera];
                StreamCaptureSession captureSession = info[ObserverInfoKey.CaptureSession] as StreamCaptureSession;
                captureSession.StopMe();
                m_ObserverDictionary.Remove(obj as Camera);
            }
        }

        public void addStreamObserverEX(Camera camera, StreamObserverEX observer) {
            if (camera != null) {
                if (scanActionStreamBackgroundWork.IsBusy) {
                    scanActionStreamBackgroundWork.CancelAsync();
                }
                if (m_ObserverDictionary.ContainsKey(camera)) {
                    Dictionary<ObserverInfoKey, object> info = m_ObserverDictionary[camera];
                    List<StreamObserverEX> observers = info[ObserverInfoKey.Observer] as List<StreamObserverEX>;
                    observers.Add(observer);
                } else {
                    Dictionary<ObserverInfoKey, object> info = new Dictionary<ObserverInfoKey, object>();
                    StreamCaptureSession captureSession = new StreamCaptureSession(camera);
                    List<StreamObserverEX> observers = new List<StreamObserverEX>();
                    observers.Add(observer);
                    info[ObserverInfoKey.Observer] = observers;
                    info[ObserverInfoKey.CaptureSession] = captureSession;
                    captureSession.addReceiverEX(frameReceiverEX);
                    captureSession.start();
                    m_ObserverDictionary[camera] = info;
                }

                if (!m_checkCameraStream.ContainsKey(camera)) {
                    m_checkCameraStream.Add(camera, true);
                    m_ActiveCameraInformation.Clear();
                    m_ActiveCameraInformation.Add(camera, CameraAction.Add);
                    com.dormetro.Presenter.ToolKit.NotificationCenter.defaultCenter.postNotification("DeviceSelected", this, m_ActiveCameraInformation);
                }

                if (m_ObserverDictionary.Count > 0) {
                    if (!scanActionStreamBackgroundWork.IsBusy) {
                        scanActionStreamBackgroundWork.RunWorkerAsync();
                    }
                }
                if (CameraManager.isSupportLog) {
                    System.Collections.Hashtable log = new System.Collections.Hashtable();
                    log.Add("0", String.Format("StreamProxy.cs; add camera stream: {0}", camera));
                    log.Add("1", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileName());
                    log.Add("2", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber());
                    log.Add("3", new System.Diagnostics.StackTrace(true).GetFrame(0).GetMethod().Name);
                    log.Add("4", new System.Diagnostics.StackTrace(true).GetFrame(1).GetMethod().Name);
                    log.Add("5", "");
                    log.Add("6", null);
                    com.dormetro.Presenter.ToolKit.NotificationCenter.defaultCenter.postNotification("LOGKIT", this, log);
                }
            }
        }

        public void removeStreamObserverEX(Camera camera, StreamObserverEX observer) {
            if (scanActionStreamBackgroundWork.IsBusy) {
                scanActionStreamBackgroundWork.CancelAsync();
            }
            if (m_ObserverDictionary.ContainsKey(camera)) {
                Dictionary<ObserverInfoKey, object> info = m_ObserverDictionary[camera];
                List<StreamObserverEX> observers = info[ObserverInfoKey.Observer] as List<StreamObserverEX>;
                observers.Remove(observer);

                if (observers.Count == 0) {
                    StreamCaptureSession captureSession = info[ObserverInfoKey.CaptureSession] as StreamCaptureSession;
                    captureSession.removeReceiverEX(frameReceiverEX);
                    captureSession.StopMe();
                    m_ObserverDictionary.Remove(camera);
                }
            }

            if (!m_ObserverDictionary.ContainsKey(camera)) {
                m_checkCameraStream.Remove(camera);
                m_ActiveCameraInformation.Clear();
                m_ActiveCameraInformation.Add(camera, CameraAction.Remove);
                com.dormetro.Presenter.ToolKit.NotificationCenter.defaultCenter.postNotification("DeviceSelected", this, m_ActiveCameraInformation);
            }

            if (m_ObserverDictionary.Count == 0 && scanActionStreamBackgroundWork.IsBusy) {
                scanActionStreamBackgroundWork.CancelAsync();
            } else if (m_ObserverDictionary.Count > 0 && !scanActionStreamBackgroundWork.IsBusy) {
                scanActionStreamBackgroundWork.RunWorkerAsync();
            }

            if (CameraManager.isSupportLog) {
                System.Collections.Hashtable log = new System.Collections.Hashtable();
                log.Add("0", String.Format("StreamProxy.cs; remove camera stream: {0}", camera));
                log.Add("1", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileName());
                log.Add("2", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber());
                log.Add("3", new System.Diagnostics.StackTrace(true).GetFrame(0).GetMethod().Name);
                log.Add("4", new System.Diagnostics.StackTrace(true).GetFrame(1).GetMethod().Name);
                log.Add("5", "");
                log.Add("6", null);
                com.dormetro.Presenter.ToolKit.NotificationCenter.defaultCenter.postNotification("LOGKIT", this, log);
            }
        }

        public void stopStreamObserver(Camera camera) {
            if (m_ObserverDictionary.ContainsKey(camera)) {
                if (CameraManager.isSupportLog) {
                    System.Collections.Hashtable log = new System.Collections.Hashtable();
                    log.Add("0", String.Format("StreamProxy.cs; {0} manual stop stream", camera.CameraInstanceName));
                    log.Add("1", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileName());
                    log.Add("2", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber());
                    log.Add("3", new System.Diagnostics.StackTrace(true).GetFrame(0).GetMethod().Name);
                    log.Add("4", new System.Diagnostics.StackTrace(true).GetFrame(1).GetMethod().Name);
                    log.Add("5", "");
                    log.Add("6", null);
                    com.dormetro.Presenter.ToolKit.NotificationCenter.defaultCenter.postNotification("LOGKIT", this, log);
                }
                try {
                    Dictionary<ObserverInfoKey, object> info = m_ObserverDictionary[camera];
                    List<StreamObserverEX> observers = info[ObserverInfoKey.Observer] as List<StreamObserverEX>;
                    List<StreamObserverEX> observerClone = (info[ObserverInfoKey.Observer] as List<StreamObserverEX>).GetRange(0, observers.Count);
                    (info[ObserverInfoKey.Observer] as List<StreamObserverEX>).Clear();
                    (info[ObserverInfoKey.CaptureSession] as StreamCaptureSession).StopMe();
                    info[ObserverInfoKey.Observer] = observerClone;
                } catch (Exception error) {
                    if (CameraManager.isSupportLog) {
                        System.Collections.Hashtable log = new System.Collections.Hashtable();
                        log.Add("0", "StreamProxy.cs;");
                        log.Add("1", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileName());
                        log.Add("2", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber());
                        log.Add("3", new System.Diagnostics.StackTrace(true).GetFrame(0).GetMethod().Name);
                        log.Add("4", new System.Diagnostics.StackTrace(true).GetFrame(1).GetMethod().Name);
                        log.Add("5", error.Message);
                        log.Add("6", new System.Diagnostics.StackTrace(error));
                        com.dormetro.Presenter.ToolKit.NotificationCenter.defaultCenter.postNotification("LOGKIT", this, log);
                    }
                }
            }
        }

        public void startStreamObserver(Camera camera) {
            if (m_ObserverDictionary.ContainsKey(camera)) {
                if (CameraManager.isSupportLog) {
                    System.Collections.Hashtable log = new System.Collections.Hashtable();
                    log.Add("0", String.Format("StreamProxy.cs; {0} manual start stream", camera.CameraInstanceName));
                    log.Add("1", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileName());
                    log.Add("2", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber());
                    log.Add("3", new System.Diagnostics.StackTrace(true).GetFrame(0).GetMethod().Name);
                    log.Add("4", new System.Diagnostics.StackTrace(true).GetFrame(1).GetMethod().Name);
                    log.Add("5", "");
                    log.Add("6", null);
                    com.dormetro.Presenter.ToolKit.NotificationCenter.defaultCenter.postNotification("LOGKIT", this, log);
                }
                Dictionary<ObserverInfoKey, object> info = m_ObserverDictionary[camera];
                (info[ObserverInfoKey.CaptureSession] as StreamCaptureSession).start();
            }
        }

        private void frameReceiverEX(StreamCaptureSession captureSession, IntPtr pBitmap, Int32 size, DirectShowLib.IMediaSample mediaSample) {
            Camera camera = captureSession.camera;

            if (m_ObserverDictionary.ContainsKey(camera)) {
                Dictionary<ObserverInfoKey, object> info = m_ObserverDictionary[camera];
                List<StreamObserverEX> observers = info[ObserverInfoKey.Observer] as List<StreamObserverEX>;
                for (int i = 0; i < observers.Count; i++) {
                    observers[i](camera, pBitmap, size, mediaSample);
                    if (m_checkCameraStream.ContainsKey(camera)) {
                        m_checkCameraStream[camera] = true;
                    }
                }
            }
        }

        public enum CameraAction {
            Add = 0,
            Remove = 1
        }

        public delegate void StreamObserverEX(Camera camera, IntPtr pBitmap, Int32 size, DirectShowLib.IMediaSample mediaSample);

        private enum ObserverInfoKey {
            Observer = 0,
            CaptureSession = 1
        }
    }
}

namespace com.dormetro.Presenter.CameraKit {
    /// <summary>
    /// Device message list
    /// </summary>
    public class DeviceDataList {

        public static DeviceMessage GetMsgType(byte[] argData) {
            if ((argData[0] == 0x01) && (argData[1] == 0x06)) {
                return DeviceMessage.Exposure;
            } else if (ByteArrayCompare(argData, m_Snap_Shot_Btn)) {
                return DeviceMessage.Snap_Shot_Btn;
            } else if (ByteArrayCompare(argData, m_Focus_Btn_Press)) {
                return DeviceMessage.Focus_Btn_Press;
            } else if (ByteArrayCompare(argData, m_Focus_Begin)) {
                return DeviceMessage.Focus_Begin;
            } else if (ByteArrayCompare(argData, m_Focus_Finish)) {
                return DeviceMessage.Focus_Finish;
            } else if (ByteArrayCompare(argData, m_S_AF)) {
                return DeviceMessage.S_AF;
            } else if (ByteArrayCompare(argData, m_C_AF)) {
                return DeviceMessage.C_AF;
            } else {
                return DeviceMessage.None;
            }
        }

        private static bool ByteArrayCompare(byte[] a1, byte[] a2) {
            if (a1.Length != a2.Length) {
                return false;
            }

            for (int a = 0; a < a1.Length; a++) {
                if (a1[a] != a2[a]) {
                    return false;
                }
            }
            return true;
        }

        static byte[] m_Snap_Shot_Btn = new byte[] { 0x01, 0x01, 0x00, 0x00, 0x00 };
        static byte[] m_Focus_Btn_Press = new byte[] { 0x01, 0x02, 0x03, 0x00, 0x00 };
        static byte[] m_Focus_Begin = new byte[] { 0x01, 0x02, 0x01, 0x00, 0x00 };
        static byte[] m_Focus_Finish = new byte[] { 0x01, 0x02, 0x02, 0x00, 0x00 };
        static byte[] m_S_AF = new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00 };
        static byte[] m_C_AF = new byte[] { 0x01, 0x03, 0x01, 0x00, 0x00 };
        static byte[] m_Exposure = new byte[] { 0x01, 0x06, 0x00, 0x00, 0x00 };
    }
}

namespace com.dormetro.Presenter.CameraKit {
    /// <summary>
    /// Ziggi
    /// </summary>
    public class Ziggi : DORMETROCameraWithHID {
        string m_DevicePath;

        /// <summary>
        /// Ziggi's Constructor, specifies the capabilities
        /// </summary>
        /// <param name="device"></param>
        public Ziggi(DirectShowLib.DsDevice device)
            : base(device) {
            m_DevicePath = device.DevicePath;
            usb.CheckDevicePresent();

            m_Capability[Capability.AutoExposure] = true;
        }

        public override string model { get { return "DORMETRO Ziggi"; } }

        public override string shortModel { get { return "Ziggi"; } }

        public override string devicePath { get { return m_DevicePath; } }

        public override string PID { get { return devicePath.Substring(devicePath.IndexOf("pid_") + 4, 4); } }

        /// <summary>
        /// A Custom Supported Format Modifier
        /// </summary>
        /// <returns></returns>
        public override List<VideoResolutionFormat> supportedFormats() {
            List<VideoResolutionFormat> baseSupportedFormats = base.supportedFormats();
            List<VideoResolutionFormat> supportedFormats = new List<VideoResolutionFormat>();
            for (int i = 0; i < baseSupportedFormats.Count; i++) {
                // Not YUY2 and Width >= 640
                if ((!(baseSupportedFormats[i].mediaType == DirectShowLib.MediaSubType.YUY2)) && baseSupportedFormats[i].width >= 640) {
                    supportedFormats.Add(baseSupportedFormats[i]);
                }
            }
            // Prune the list
            var query = supportedFormats.Distinct();
            supportedFormats = query.ToList();
            return supportedFormats;
        }

        /// <summary>
        /// 锁定自动曝光
        /// </summary>
        /// <param name="isLock"></param>
        /// <returns></returns>
        public override CommandReturnValue setAutoExposureLock(bool isLock) {
            m_this_camera_auto_exposure_isLock = isLock;
            byte[] outData = new byte[5];
            outData[0] = 0x02; //FunctionID
            outData[1] = 0x05; //CommandID

            if (isLock == true) {
                outData[3] = 0x01;
            } else {
                outData[3] = 0x00;
            }

            outData[4] = 0x00;
            usbSendData(outData);
            return CommandReturnValue.Succeeded;
        }

        /// <summary>
        /// update exposure receive message
        /// </summary>
        public override void updateSelfInfo() {
            short m_currentValue;
            byte[] outData = new byte[5];
            byte[] inData;
            getExposure(out m_currentValue, PropertyValueType.Current);
            outData[0] = 0x02; //FunctionID
            outData[1] = 0x00; //CommandID
            outData[2] = 0x06; //CommandID
            outData[3] = 0x00; //CommandID
            outData[4] = 0x00; //CommandID
            usbSendData(outData);
            if (usb.SpecifiedDevice != null) {
                inData = new byte[5];
                inData[0] = 0x01;
                usb.SpecifiedDevice.GetInputData(ref inData);
                if (m_currentValue != inData[1]) {
                    System.Collections.Hashtable log = new System.Collections.Hashtable();
                    log.Add("Camera", this);
                    log.Add("ExposureValue", (int)inData[1]);
                    log.Add("Lock", m_this_camera_auto_exposure_isLock);
                    com.dormetro.Presenter.ToolKit.NotificationCenter.defaultCenter.postNotification("CAMERA_EXPOSURE_CHANGE", this, log);
                }
            }
        }
    }
}

namespace com.dormetro.Presenter.CameraKit {
    /// <summary>
    /// ZiggiHD
    /// </summary>
    public class ZiggiHD : DORMETROCameraWithHID {
        string m_DevicePath;

        /// <summary>
        /// ZiggiHD's Constructor, specifies the capabilities
        /// </summary>
        /// <param name="device"></param>
        public ZiggiHD(DirectShowLib.DsDevice device)
            : base(device) {
            m_DevicePath = device.DevicePath;
            usb.CheckDevicePresent();

            m_Capability[Capability.AutoExposure] = true;
            m_Capability[Capability.ManualFocus] = true;
        }

        public override string model { get { return "DORMETRO Ziggi-HD"; } }

        public override string shortModel { get { return "Ziggi-HD"; } }

        public override string devicePath { get { return m_DevicePath; } }

        public override string PID { get { return devicePath.Substring(devicePath.IndexOf("pid_") + 4, 4); } }

        /// <summary>
        /// Custom Supported Format Modifier
        /// </summary>
        /// <returns>Filtered Format List</returns>
        public override List<VideoResolutionFormat> supportedFormats() {
            List<VideoResolutionFormat> baseSupportedFormats = base.supportedFormats();
            List<VideoResolutionFormat> supportedFormats = new List<VideoResolutionFormat>();
            for (int i = 0; i < baseSupportedFormats.Count; i++) {
                // Width > 1600 or not YUY2
                if (baseSupportedFormats[i].width > 1600 || (!(baseSupportedFormats[i].mediaType == DirectShowLib.MediaSubType.YUY2))) {
                    supportedFormats.Add(baseSupportedFormats[i]);
                }
            }
            // Prune the list
            var query = supportedFormats.Distinct();
            supportedFormats = query.ToList();
            return supportedFormats;
        }

        /// <summary>
        /// 默认分辨率 1600x1200
        /// </summary>
        /// <param name="format">format for resolution</param>
        /// <returns>Command Return Value</returns>
        public override CommandReturnValue getDefaultFormat(out VideoResolutionFormat format) {
            VideoResolutionFormat f = new VideoResolutionFormat();
            foreach (VideoResolutionFormat item in supportedFormats()) {
                if (item.width == 1600 && item.height == 1200) {
                    f = item;
                }
            }
            format = f;
            return CommandReturnValue.Succeeded;
        }

        /// <summary>
        /// 刷新 camera 属性
        /// </summary>
        public override void updateSelfInfo() {
            short m_currentValue;
            byte[] outData = new byte[5];
            byte[] inData;
            getExposure(out m_currentValue, PropertyValueType.Current);
            outData[0] = 0x02; //FunctionID
            outData[1] = 0x00; //CommandID
            outData[2] = 0x06; //CommandID
            outData[3] = 0x00; //CommandID
            outData[4] = 0x00; //CommandID
            usbSendData(outData);
            if (usb.SpecifiedDevice != null) {
                inData = new byte[5];
                inData[0] = 0x01;
                usb.SpecifiedDevice.GetInputData(ref inData);
                if (m_currentValue != inData[1] && inData[1] != 0x00) {
                    System.Collections.Hashtable log = new System.Collections.Hashtable();
                    log.Add("Camera", this);
                    log.Add("ExposureValue", (int)inData[1]);
                    log.Add("Lock", m_this_camera_auto_exposure_isLock);
                    com.dormetro.Presenter.ToolKit.NotificationCenter.defaultCenter.postNotification("CAMERA_EXPOSURE_CHANGE", this, log);
                }
            }

            m_currentValue = 0;
            outData = new byte[5];
            getFocus(out m_currentValue, PropertyValueType.Current);
            outData[0] = 0x02; //FunctionID
            outData[1] = 0x00; //CommandID
            outData[2] = 0x03; //CommandID
            outData[3] = 0x00; //CommandID
            outData[4] = 0x00; //CommandID
            usbSendData(outData);
            if (usb != null && usb.SpecifiedDevice != null) {
                inData = new byte[5];
                inData[0] = 0x01;
                usb.SpecifiedDevice.GetInputData(ref inData);
                if (m_currentValue != inData[1]) {
                    System.Collections.Hashtable log = new System.Collections.Hashtable();
                    log.Add("Camera", this);
                    switch (inData[1]) {
                        case 0x00:
                            log.Add("FocusMode", 0x00);
                            com.dormetro.Presenter.ToolKit.NotificationCenter.defaultCenter.postNotification("HID_S_AF", this, log);
                            break;
                        case 0x01:
                            log.Add("FocusMode", 0x01);
                            com.dormetro.Presenter.ToolKit.NotificationCenter.defaultCenter.postNotification("HID_C_AF", this, log);
                            break;
                    }
                }
            }
        }
    }
}

namespace com.dormetro.Presenter.ToolKit {
    class MyCommand : System.Windows.Input.ICommand {
        public Action Function { get; set; }

        public MyCommand() {
        }

        public MyCommand(Action function) {
            Function = function;
        }

        public bool CanExecute(object parameter) {
            if (Function != null) {
                return true;
            } else {
                return false;
            }
        }

        public event EventHandler CanExecuteChanged {
            add { System.Windows.Input.CommandManager.RequerySuggested += value; }
            remove { System.Windows.Input.CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter) {
            if (Function != null) {
                Function();
            }
        }
    }

    class MyViewModel : DependencyObject {
        public System.Windows.Input.ICommand ExitCommand { get; set; }

        public event EventHandler eventRequestClose;

        public MyViewModel() {
            ExitCommand = new MyCommand(CloseWindow);
        }

        private void CloseWindow() {
            EventHandler handler = eventRequestClose;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }
    }

    public class NotificationCenter {
        private static NotificationCenter m_DefaultCenter;
        private Dictionary<string, NotificationObserver> m_ObserverDictionary = new Dictionary<string, NotificationObserver>();

        private NotificationCenter() {

        }

        public static NotificationCenter defaultCenter {
            get {
                if (m_DefaultCenter == null) {
                    m_DefaultCenter = new NotificationCenter();
                }

                return m_DefaultCenter;
            }
        }

        public void addNotificationObserver(string notificationName, NotificationObserver observer) {
            if (m_ObserverDictionary.ContainsKey(notificationName)) {
                m_ObserverDictionary[notificationName] += observer;
            } else {
                m_ObserverDictionary[notificationName] = observer;
            }
        }

        public void removeNotificationObserver(string notificationName, NotificationObserver observer) {
            if (m_ObserverDictionary.ContainsKey(notificationName)) {
                NotificationObserver observers = m_ObserverDictionary[notificationName];
                observers -= observer;
                if (observers == null) {
                    m_ObserverDictionary.Remove(notificationName);
                } else {
                    m_ObserverDictionary[notificationName] = observers;
                }
            }
        }

        public void postNotification(string notificationName, Object sender, Object userInfo) {
            if (m_ObserverDictionary.ContainsKey(notificationName)) {
                m_ObserverDictionary[notificationName](notificationName, sender, userInfo);
            }
        }

        public delegate void NotificationObserver(string notificationName, Object sender, Object userInfo);

        public abstract class Notification {
            public const string LOGKIT = "LOGKIT";
        }
    }
}
