/*
 * Shares one capture session per camera among any number of frame observers and watches each
 * session for stalled streams. addStreamObserverEX creates and starts a session for a camera's
 * first observer, frameReceiverEX hands each frame to that camera's observers and marks the camera
 * live, and removeStreamObserverEX stops the session when the last observer leaves. A
 * BackgroundWorker pass clears every live flag and waits three seconds, and its completion handler
 * restarts any camera that sent no frame in that time and starts the next pass while cameras
 * remain. Cameras joining or leaving are announced with a DeviceSelected notification, and steps
 * are logged through a Logger notification when ICCamerasManager.IsSupportLog is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using com.dormetro.windows.ToolKit;

namespace com.dormetro.windows.CameraKit {
    public class ICCameraStreamProxy {
        /// <summary>
        /// Single instance, made on the first read of sharedProxy.
        /// </summary>
        private static ICCameraStreamProxy m_Proxy;
        /// <summary>
        /// Per camera, the observer list under Observer and its StreamCaptureSession under
        /// CaptureSession; a camera counts as registered while it has an entry here.
        /// </summary>
        private Dictionary<ICCamera, Dictionary<ObserverInfoKey, object>> m_ObserverDictionary = new Dictionary<ICCamera, Dictionary<ObserverInfoKey, object>>(CameraComparer.Shared);
        /// <summary>
        /// Watchdog worker; each pass sleeps about three seconds before its completion handler
        /// checks the flags.
        /// </summary>
        private BackgroundWorker scanActionStreamBackgroundWork = new BackgroundWorker();
        /// <summary>
        /// Live flag per camera, reset to false at the start of each watchdog pass and set to true
        /// by frameReceiverEX when a frame reaches an observer; an entry also records that
        /// DeviceSelected Add was already posted for that camera.
        /// </summary>
        private Dictionary<ICCamera, bool> m_checkCameraStream = new Dictionary<ICCamera, bool>(CameraComparer.Shared);
        /// <summary>
        /// Payload for DeviceSelected, cleared and refilled before each post so it holds one camera
        /// and its action; the same instance is passed on every post.
        /// </summary>
        private Dictionary<ICCamera, CameraAction> m_ActiveCameraInformation = new Dictionary<ICCamera, CameraAction>(CameraComparer.Shared);

        /// <summary>
        /// Called from sharedProxy when the instance is first made, which attaches the
        /// DeviceDetached handler and the worker events.
        /// </summary>
        private ICCameraStreamProxy() {
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceDetached", detachCamera);

            // Lets add and remove call CancelAsync on a running worker; without it CancelAsync
            // throws InvalidOperationException.
            scanActionStreamBackgroundWork.WorkerSupportsCancellation = true;
            scanActionStreamBackgroundWork.DoWork += scanActionStreamBackgroundWork_DoWork;
            scanActionStreamBackgroundWork.RunWorkerCompleted += scanActionStreamBackgroundWork_RunWorkerCompleted;
        }

        /// <summary>
        /// Marks every registered camera as not yet seen, then waits three seconds so that arriving
        /// frames can set the flags back to true.
        /// </summary>
        private void scanActionStreamBackgroundWork_DoWork(object sender, DoWorkEventArgs e) {
            foreach (KeyValuePair<ICCamera, Dictionary<ObserverInfoKey, object>> item in m_ObserverDictionary) {
                ICCamera key_camera = item.Key;
                m_checkCameraStream[key_camera] = false;
            }
            Thread.Sleep(TimeSpan.FromSeconds(3));
        }

        /// <summary>
        /// Runs when the three-second wait ends: a camera whose flag is still false received no
        /// frame in that window, and its session is stopped and started again. With cameras A and B
        /// registered, if only A sent frames, only B is restarted.
        /// </summary>
        private void scanActionStreamBackgroundWork_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            if (m_ObserverDictionary.Count > 0) {
                try {
                    foreach (KeyValuePair<ICCamera, Dictionary<ObserverInfoKey, object>> item in m_ObserverDictionary) {
                        ICCamera key_camera = item.Key;
                        if (!m_checkCameraStream[key_camera]) {
                            if (ICCamerasManager.IsSupportLog) {
                                // Log entries are Hashtables keyed "0" to "6": the message, then
                                // the source file, line and method of the current frame, the
                                // calling method's name, and the error message and stack trace,
                                // which are empty or null when there is no error.
                                System.Collections.Hashtable sucess_log = new System.Collections.Hashtable();
                                sucess_log.Add("0", "StreamProxy.cs; restart " + key_camera + "'s camera stream");
                                sucess_log.Add("1", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileName());
                                sucess_log.Add("2", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber());
                                sucess_log.Add("3", new System.Diagnostics.StackTrace(true).GetFrame(0).GetMethod().Name);
                                sucess_log.Add("4", new System.Diagnostics.StackTrace(true).GetFrame(1).GetMethod().Name);
                                sucess_log.Add("5", "");
                                sucess_log.Add("6", null);
                                NSNotificationCenter.defaultCenter.postNotification("Logger", this, sucess_log);
                            }
                            // Stopping and then starting reuses the camera's existing session and
                            // observer list, so nothing is registered again.
                            stopStreamObserver(key_camera);
                            startStreamObserver(key_camera);
                        }
                    }
                    // Starting the next pass here keeps the watchdog looping while any camera is
                    // registered; once the dictionary is empty, no further pass is started.
                    if (!scanActionStreamBackgroundWork.IsBusy) {
                        scanActionStreamBackgroundWork.RunWorkerAsync();
                    }
                } catch (Exception) {
                    if (ICCamerasManager.IsSupportLog) {
                        System.Collections.Hashtable log = new System.Collections.Hashtable();
                        log.Add("0", String.Format("StreamProxy.cs; Restart camera stream error!!\nObserverDictionary count = {0}", m_ObserverDictionary.Count));
                        log.Add("1", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileName());
                        log.Add("2", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber());
                        log.Add("3", new System.Diagnostics.StackTrace(true).GetFrame(0).GetMethod().Name);
                        log.Add("4", new System.Diagnostics.StackTrace(true).GetFrame(1).GetMethod().Name);
                        log.Add("5", "");
                        log.Add("6", null);
                        NSNotificationCenter.defaultCenter.postNotification("Logger", this, log);
                    }
                }
            }
        }

        /// <summary>
        /// Created on first access; later reads return the same instance.
        /// </summary>
        public static ICCameraStreamProxy sharedProxy {
            get {
                if (m_Proxy == null) {
                    m_Proxy = new ICCameraStreamProxy();
                }

                return m_Proxy;
            }
        }

        /// <summary>
        /// Handles the DeviceDetached notification, whose object is the camera: it stops that
        /// camera's session and drops its entry, matching the camera by object reference.
        /// </summary>
        private void detachCamera(string msg, object sender, object obj) {
            if (m_ObserverDictionary.ContainsKey(obj as ICCamera)) {
                Dictionary<ObserverInfoKey, object> info = m_ObserverDictionary[obj as ICCamera];
                StreamCaptureSession captureSession = info[ObserverInfoKey.CaptureSession] as StreamCaptureSession;
                captureSession.StopMe();
                m_ObserverDictionary.Remove(obj as ICCamera);
            }
        }

        /// <summary>
        /// Adds an observer, starting a new session only for the camera's first observer; a null
        /// camera is ignored. Adding the same observer twice puts it in the list twice, so it
        /// receives each frame twice.
        /// </summary>
        public void addStreamObserverEX(ICCamera camera, StreamObserverEX observer) {
            if (camera != null) {
                // IsBusy stays true until the running pass completes, so in that case the start
                // request further down does nothing.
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
                    // The receiver is attached before start, so the session's first frames reach
                    // frameReceiverEX.
                    captureSession.addReceiverEX(frameReceiverEX);
                    captureSession.start();
                    m_ObserverDictionary[camera] = info;
                }

                // DeviceSelected Add is posted only the first time the camera enters
                // m_checkCameraStream. The flag starts true, so a watchdog pass already past its
                // reset step does not restart a camera that was just added.
                if (!m_checkCameraStream.ContainsKey(camera)) {
                    m_checkCameraStream.Add(camera, true);
                    m_ActiveCameraInformation.Clear();
                    m_ActiveCameraInformation.Add(camera, CameraAction.Add);
                    NSNotificationCenter.defaultCenter.postNotification("DeviceSelected", this, m_ActiveCameraInformation);
                }

                if (m_ObserverDictionary.Count > 0) {
                    if (!scanActionStreamBackgroundWork.IsBusy) {
                        scanActionStreamBackgroundWork.RunWorkerAsync();
                    }
                }
                if (ICCamerasManager.IsSupportLog) {
                    System.Collections.Hashtable log = new System.Collections.Hashtable();
                    log.Add("0", String.Format("StreamProxy.cs; add camera stream: {0}", camera));
                    log.Add("1", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileName());
                    log.Add("2", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber());
                    log.Add("3", new System.Diagnostics.StackTrace(true).GetFrame(0).GetMethod().Name);
                    log.Add("4", new System.Diagnostics.StackTrace(true).GetFrame(1).GetMethod().Name);
                    log.Add("5", "");
                    log.Add("6", null);
                    NSNotificationCenter.defaultCenter.postNotification("Logger", this, log);
                }
            }
        }

        /// <summary>
        /// Removes one occurrence of the observer, and an observer not in the list leaves it
        /// unchanged. When the list becomes empty, the receiver is detached, the session is stopped
        /// and the camera is dropped.
        /// </summary>
        public void removeStreamObserverEX(ICCamera camera, StreamObserverEX observer) {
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

            // Runs whenever the camera has no entry after the step above, including a camera that
            // was never added, and posts DeviceSelected with Remove.
            if (!m_ObserverDictionary.ContainsKey(camera)) {
                m_checkCameraStream.Remove(camera);
                m_ActiveCameraInformation.Clear();
                m_ActiveCameraInformation.Add(camera, CameraAction.Remove);
                NSNotificationCenter.defaultCenter.postNotification("DeviceSelected", this, m_ActiveCameraInformation);
            }

            // Cancels the watchdog when no camera is left; otherwise starts a pass if none is
            // running.
            if (m_ObserverDictionary.Count == 0 && scanActionStreamBackgroundWork.IsBusy) {
                scanActionStreamBackgroundWork.CancelAsync();
            } else if (m_ObserverDictionary.Count > 0 && !scanActionStreamBackgroundWork.IsBusy) {
                scanActionStreamBackgroundWork.RunWorkerAsync();
            }

            if (ICCamerasManager.IsSupportLog) {
                System.Collections.Hashtable log = new System.Collections.Hashtable();
                log.Add("0", String.Format("StreamProxy.cs; remove camera stream: {0}", camera));
                log.Add("1", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileName());
                log.Add("2", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber());
                log.Add("3", new System.Diagnostics.StackTrace(true).GetFrame(0).GetMethod().Name);
                log.Add("4", new System.Diagnostics.StackTrace(true).GetFrame(1).GetMethod().Name);
                log.Add("5", "");
                log.Add("6", null);
                NSNotificationCenter.defaultCenter.postNotification("Logger", this, log);
            }
        }

        /// <summary>
        /// Stops the camera's session but keeps the camera registered with the same observers, so
        /// startStreamObserver can resume it and the watchdog keeps checking it.
        /// </summary>
        public void stopStreamObserver(ICCamera camera) {
            if (m_ObserverDictionary.ContainsKey(camera)) {
                if (ICCamerasManager.IsSupportLog) {
                    System.Collections.Hashtable log = new System.Collections.Hashtable();
                    log.Add("0", String.Format("StreamProxy.cs; {0} manual stop stream", camera.CameraInstanceName));
                    log.Add("1", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileName());
                    log.Add("2", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber());
                    log.Add("3", new System.Diagnostics.StackTrace(true).GetFrame(0).GetMethod().Name);
                    log.Add("4", new System.Diagnostics.StackTrace(true).GetFrame(1).GetMethod().Name);
                    log.Add("5", "");
                    log.Add("6", null);
                    NSNotificationCenter.defaultCenter.postNotification("Logger", this, log);
                }
                try {
                    Dictionary<ObserverInfoKey, object> info = m_ObserverDictionary[camera];
                    List<StreamObserverEX> observers = info[ObserverInfoKey.Observer] as List<StreamObserverEX>;
                    // The stored list is copied and then emptied, so a frame handled while the
                    // session stops finds no observers; the copy is stored in its place
                    // afterwards.
                    List<StreamObserverEX> observerClone = (info[ObserverInfoKey.Observer] as List<StreamObserverEX>).GetRange(0, observers.Count);
                    (info[ObserverInfoKey.Observer] as List<StreamObserverEX>).Clear();
                    (info[ObserverInfoKey.CaptureSession] as StreamCaptureSession).StopMe();
                    info[ObserverInfoKey.Observer] = observerClone;
                } catch (Exception error) {
                    if (ICCamerasManager.IsSupportLog) {
                        System.Collections.Hashtable log = new System.Collections.Hashtable();
                        log.Add("0", "StreamProxy.cs;");
                        log.Add("1", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileName());
                        log.Add("2", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber());
                        log.Add("3", new System.Diagnostics.StackTrace(true).GetFrame(0).GetMethod().Name);
                        log.Add("4", new System.Diagnostics.StackTrace(true).GetFrame(1).GetMethod().Name);
                        log.Add("5", error.Message);
                        log.Add("6", new System.Diagnostics.StackTrace(error));
                        NSNotificationCenter.defaultCenter.postNotification("Logger", this, log);
                    }
                }
            }
        }

        /// <summary>
        /// Restarts the existing session of a registered camera and ignores an unregistered one, so
        /// it does not create a session.
        /// </summary>
        public void startStreamObserver(ICCamera camera) {
            if (m_ObserverDictionary.ContainsKey(camera)) {
                if (ICCamerasManager.IsSupportLog) {
                    System.Collections.Hashtable log = new System.Collections.Hashtable();
                    log.Add("0", String.Format("StreamProxy.cs; {0} manual start stream", camera.CameraInstanceName));
                    log.Add("1", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileName());
                    log.Add("2", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber());
                    log.Add("3", new System.Diagnostics.StackTrace(true).GetFrame(0).GetMethod().Name);
                    log.Add("4", new System.Diagnostics.StackTrace(true).GetFrame(1).GetMethod().Name);
                    log.Add("5", "");
                    log.Add("6", null);
                    NSNotificationCenter.defaultCenter.postNotification("Logger", this, log);
                }
                Dictionary<ObserverInfoKey, object> info = m_ObserverDictionary[camera];
                (info[ObserverInfoKey.CaptureSession] as StreamCaptureSession).start();
            }
        }

        public void restartStream(ICCamera camera) {
            stopStreamObserver(camera);
            startStreamObserver(camera);
        }

        /// <summary>
        /// True from the first addStreamObserverEX until the last observer is removed or the camera
        /// is detached; stopStreamObserver does not change it.
        /// </summary>
        public bool isCameraInStreamObserver(ICCamera camera) {
            return m_ObserverDictionary.ContainsKey(camera);
        }

        /// <summary>
        /// Serves as the receiver for every session: it counts the frame once on the camera, then
        /// calls each observer in list order with the same buffer, and drops a frame for a camera
        /// that is no longer registered. An exception from an observer leaves this method, so later
        /// observers miss that frame and the live flag may stay false.
        /// </summary>
        private void frameReceiverEX(StreamCaptureSession captureSession, IntPtr pBitmap, Int32 size, int width, int height) {
            ICCamera camera = captureSession.camera;

            if (m_ObserverDictionary.ContainsKey(camera)) {
                camera.CameraFrames++;
                Dictionary<ObserverInfoKey, object> info = m_ObserverDictionary[camera];
                List<StreamObserverEX> observers = info[ObserverInfoKey.Observer] as List<StreamObserverEX>;
                for (int i = 0; i < observers.Count; i++) {
                    observers[i](camera, pBitmap, size, width, height);
                    if (m_checkCameraStream.ContainsKey(camera)) {
                        m_checkCameraStream[camera] = true;
                    }
                }
            }
        }

        /// <summary>
        /// Value carried in the DeviceSelected payload: Add when a camera first gets observers,
        /// Remove when it has none left.
        /// </summary>
        public enum CameraAction {
            Add = 0,
            Remove = 1
        }

        /// <summary>
        /// One frame: 32-bit RGB (B, G, R, x per pixel), rows bottom-up, width * 4 bytes each.
        /// Called on the capture thread; pBitmap is valid only during the call.
        /// </summary>
        public delegate void StreamObserverEX(ICCamera camera, IntPtr pBitmap, Int32 size, int width, int height);

        /// <summary>
        /// Cameras as keys by reference (Mono's DependencyObject has no GetHashCode).
        /// </summary>
        private class CameraComparer : IEqualityComparer<ICCamera> {
            /// <summary>
            /// One comparer shared by all three dictionaries.
            /// </summary>
            public static readonly CameraComparer Shared = new CameraComparer();

            /// <summary>
            /// Two distinct camera objects for the same device are different keys.
            /// </summary>
            public bool Equals(ICCamera x, ICCamera y) {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(ICCamera camera) {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(camera);
            }
        }

        /// <summary>
        /// Keys of each camera's info dictionary in m_ObserverDictionary.
        /// </summary>
        private enum ObserverInfoKey {
            Observer = 0,
            CaptureSession = 1
        }
    }
}
