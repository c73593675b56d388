/*
 * Exposes a process-wide proxy that filters the cameras reported by ICCamerasManager into cached
 * lists and forwards camera operations to non-public methods of ICCameraProxy.SharedProxy found by
 * reflection. Each forwarding method builds an object array in the target method's parameter
 * order, invokes it, and reads out-parameter results back from that same array. The two
 * camera-list properties share one pattern: take the manager's current list, drop cached cameras
 * it no longer contains, add matching new ones, and return the cached list.
 */
using com.dormetro.windows.CameraKit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace com.dormetro.windows.VICameraProxyKit
{
    public class VICameraProxy
    {
        #region Private

        /// <summary>
        /// Backing field for SharedProxy, filled on first read.
        /// </summary>
        private static VICameraProxy _cameraProxy;
        /// <summary>
        /// Cached result of DORMETROCamera, kept between reads so camera instances stay in the same
        /// list object.
        /// </summary>
        private List<ICCamera> _dormetroCameras;
        /// <summary>
        /// Cached result of IPEVOUSBCamera, maintained separately with a narrower type filter.
        /// </summary>
        private List<ICCamera> _dormetroUSBCameras;

        #endregion

        #region Public

        /// <summary>
        /// The instance is created on the first read and the same one is returned afterwards; the
        /// getter does no locking.
        /// </summary>
        public static VICameraProxy SharedProxy
        {
            get
            {
                if (_cameraProxy == null)
                {
                    _cameraProxy = new VICameraProxy();
                }
                return _cameraProxy;
            }
        }

        /// <summary>
        /// Supported all DORMETRO device
        /// </summary>
        public List<ICCamera> DORMETROCamera
        {
            get
            {
                if (_dormetroCameras == null)
                {
                    _dormetroCameras = new List<ICCamera>();
                }

                // Current cameras from the manager; the cache is reconciled against this list on
                // every read.
                List<ICCamera> cameras = ICCamerasManager.sharedManager.cameras;

                if (_dormetroCameras.Count > 0)
                {
                    //remove unplugged camera
                    for (int i = 0; i < _dormetroCameras.Count; i++)
                    {
                        // RemoveAt shifts later items down, so i-- makes the loop look at the same
                        // index again; with cached [A,B,C] and B gone, B is removed at i=1, then
                        // C, now at index 1, is checked next.
                        if (!cameras.Contains(_dormetroCameras[i]))
                        {
                            _dormetroCameras.RemoveAt(i);
                            i--;
                        }
                    }
                }

                for (int i = 0; i < cameras.Count; i++)
                {
                    ICCamera camera = cameras[i];

                    // Only ICIPEVOCamera or ICNetCamera instances are kept, and Contains skips any
                    // camera already cached, so no camera is added twice.
                    if (camera is ICIPEVOCamera || camera is ICNetCamera)
                    {                        
                        if (!_dormetroCameras.Contains(camera))
                        {
                            _dormetroCameras.Add(camera);
                        }
                    }                                        
                }
                // The manager's list is emptied once it has been scanned; the returned cache is a
                // separate list and keeps its contents.
                cameras.Clear();
                // The same list object is returned on every read, so a reference a caller holds is
                // changed by later reads.
                return _dormetroCameras;
            }
        }

        /// <summary>
        /// Supported  DORMETRO USB device
        /// </summary>
        public List<ICCamera> IPEVOUSBCamera
        {
            get
            {
                if (_dormetroUSBCameras == null)
                {
                    _dormetroUSBCameras = new List<ICCamera>();
                }

                // Same reconcile steps as DORMETROCamera, run against this property's own cache.
                List<ICCamera> cameras = ICCamerasManager.sharedManager.cameras;
                if (_dormetroUSBCameras.Count > 0)
                {
                    //remove unplugged camera
                    for (int i = 0; i < _dormetroUSBCameras.Count; i++)
                    {
                        if (!cameras.Contains(_dormetroUSBCameras[i]))
                        {
                            _dormetroUSBCameras.RemoveAt(i);
                            i--;
                        }
                    }
                }

                for (int i = 0; i < cameras.Count; i++)
                {
                    ICCamera camera = cameras[i];
                    // Unlike DORMETROCamera, ICNetCamera instances are not added here; only
                    // ICIPEVOCamera matches.
                    if (camera is ICIPEVOCamera)
                    {
                        if (!_dormetroUSBCameras.Contains(camera))
                        {
                            _dormetroUSBCameras.Add(camera);
                        }
                    }
                }
                cameras.Clear();
                return _dormetroUSBCameras;
            }
        }

        /// <summary>
        /// Start monitor cameras.
        /// NOTE: This method handle when camera become a valid camera.
        /// </summary>
        /// <param name="isSupportLog">NO for default</param>
        /// <param name="isSupportPolling">YES for default</param>
        /// <param name="isSupportedUPNP">YES for default</param>
        public virtual void StartMonitor(bool isSupportLog = false, bool isSupportPolling = true, bool isSupportedUPNP = true)
        {
            // GetMethod looks the method up by name among non-public instance members; Invoke
            // fails if no such method exists, because method would be null.
            MethodInfo method = ICCameraProxy.SharedProxy.GetType().GetMethod("StartMonitor",
                BindingFlags.NonPublic | BindingFlags.Instance);
            // The three flags must stay in the target method's parameter order.
            object[] parameters = new object[3] { isSupportLog, isSupportPolling, isSupportedUPNP };
            method.Invoke(ICCameraProxy.SharedProxy, parameters);
        }

        /// <summary>
        /// Add non general format or not driver's format
        /// </summary>
        /// <param name="minimumWidth">Limit minimum width</param>
        /// <param name="minimumHeight">Limit minimum height</param>
        /// <param name="maximumWidth">Limit maximum width</param>
        /// <param name="maximumHeight">Limit maximum Height</param>
        /// <param name="formats">Support format list</param>
        public virtual void CustomFormats(ICCamera camera, int minimumWidth, int minimumHeight, int maximumWidth, int maximumHeight, out List<Dictionary<ICCamera.FormatKey, Object>> formats)
        {
            // Assigned first so the out parameter has a value even before the reflected call
            // returns.
            formats = new List<Dictionary<ICCamera.FormatKey, object>>();
            MethodInfo method = ICCameraProxy.SharedProxy.GetType().GetMethod("CustomFormats",
                BindingFlags.NonPublic | BindingFlags.Instance);
            // The last slot is null because it stands for the target's out parameter; Invoke
            // writes the out value back into this array slot.
            object[] parameters = new object[6] { camera, minimumWidth, minimumHeight, maximumWidth, maximumHeight, null };
            method.Invoke(ICCameraProxy.SharedProxy, parameters);

            // The array has six elements here, so the format list is read from slot 5; the as cast
            // gives null if that slot holds another type.
            if (parameters.Length != 0)
                formats = parameters[5] as List<Dictionary<ICCamera.FormatKey, object>>;
        }

        /// <summary>
        /// Getting support default format for camera.
        /// */
        /// NOTE:Usually 640x480 or 320x240 or 640x360.
        /// */ 
        /// </summary>
        public virtual void GetDefaultFormat(ICCamera camera, out int width, out int height)
        {
            width = 0; height = 0;
            MethodInfo method = ICCameraProxy.SharedProxy.GetType().GetMethod("GetDefaultFormat",
                BindingFlags.NonPublic | BindingFlags.Instance);

            // The camera's format list is fetched here and handed to the target, which picks the
            // default size from it.
            List<Dictionary<ICCamera.FormatKey, object>> formats = camera.supportedFormats(false);
            // Slot 2 receives the target's out result, expected to be an int array.
            object[] parameters = new object[3] { camera, formats, null };

            method.Invoke(ICCameraProxy.SharedProxy, parameters);
            if (parameters.Length != 0)
            {
                // The result is read as an int array with the width at index 0 and the height at
                // index 1; an empty array leaves both outputs at 0.
                int[] data = (int[])parameters[2];
                if (data.Length != 0)
                {
                    width = data[0];
                    height = data[1];
                }
            }
        }

        /// <summary>
        /// Getting camera'maximum format
        /// </summary>
        public virtual void GetMaximumFormat(ICCamera camera, out int width, out int height)
        {
            width = 0; height = 0;
            MethodInfo method = ICCameraProxy.SharedProxy.GetType().GetMethod("GetMaximumFormat",
                BindingFlags.NonPublic | BindingFlags.Instance);

            // Same call pattern as GetDefaultFormat, with the reflected method choosing the
            // largest size.
            List<Dictionary<ICCamera.FormatKey, object>> formats = camera.supportedFormats(false);
            object[] parameters = new object[3] { camera, formats, null };

            method.Invoke(ICCameraProxy.SharedProxy, parameters);
            if (parameters.Length != 0)
            {
                // A two-element array such as {1920, 1080} gives width 1920 and height 1080.
                int[] data = (int[])parameters[2];
                if (data.Length != 0)
                {
                    width = data[0];
                    height = data[1];
                }
            }
        }

        /// <summary>
        /// Getting camera'minimum format
        /// </summary>
        public virtual void GetMinimumFormat(ICCamera camera, out int width, out int height)
        {
            width = 0; height = 0;
            MethodInfo method = ICCameraProxy.SharedProxy.GetType().GetMethod("GetMinimumFormat",
                BindingFlags.NonPublic | BindingFlags.Instance);

            // Same call pattern as GetDefaultFormat, with the reflected method choosing the
            // smallest size.
            List<Dictionary<ICCamera.FormatKey, object>> formats = camera.supportedFormats(false);
            object[] parameters = new object[3] { camera, formats, null };

            method.Invoke(ICCameraProxy.SharedProxy, parameters);
            if (parameters.Length != 0)
            {
                int[] data = (int[])parameters[2];
                if (data.Length != 0)
                {
                    width = data[0];
                    height = data[1];
                }
            }
        }

        /// <summary>
        /// Getting camera's supported filters.
        /// */
        /// NOTE:This method check filter what tool supported currently.
        /// */
        /// </summary>
        public void GetSupportedFilters(ICCamera camera, out List<ICCamera.FilterType> filters)
        {
            MethodInfo method = ICCameraProxy.SharedProxy.GetType().GetMethod("GetSupportedFilters",
                BindingFlags.NonPublic | BindingFlags.Instance);
            // Slot 1 receives the target's out list of filters.
            object[] parameters = new object[2] { camera, null };
            method.Invoke(ICCameraProxy.SharedProxy, parameters);
            if (parameters.Length != 0)
            {
                // The cast is a hard cast, so a value in slot 1 that is not a
                // List<ICCamera.FilterType> throws instead of giving null.
                filters = (List<ICCamera.FilterType>)parameters[1];
            }
            else
            {
                filters = new List<ICCamera.FilterType>();
            }
            parameters = null;
        }

        /// <summary>
        /// Setting device button lock.
        /// */
        /// NOTE:Some camera not support.
        /// </summary>
        public void SetDeviceButtonLock(ICCamera camera)
        {
            // Nothing is sent when the camera is null or does not report the DeviceButtonLock
            // capability.
            if (camera != null && camera.hasCapability(ICCamera.Capability.DeviceButtonLock))
            {
                bool isPictrueLockS6, isTimerLockS7, isVideoLockS8, isUserPrefffers;

                // Every flag starts false, so a capable camera that matches none of the type
                // checks below is sent all four flags false.
                isPictrueLockS6 = isTimerLockS7 = isVideoLockS8 = isUserPrefffers = false;
                // These three models lock the S6, S7 and S8 buttons; an ICCameraTZR locks only S8,
                // and a camera matching both checks keeps all three set.
                if (camera is ICCameraVZR || camera is ICCameraVZX || camera is ICNetCameraVZX)
                {
                    isPictrueLockS6 = true;
                    isTimerLockS7 = true;
                    isVideoLockS8 = true;
                }

                if (camera is ICCameraTZR)
                {
                    isVideoLockS8 = true;
                }

                MethodInfo method = ICCameraProxy.SharedProxy.GetType().GetMethod("SetCustomLockDeviceButton",
                    BindingFlags.NonPublic | BindingFlags.Instance);

                // The last argument, isUserPrefffers, is never set true in this method.
                object[] parameters = new object[5] { camera, isPictrueLockS6, isTimerLockS7, isVideoLockS8, isUserPrefffers };
                method.Invoke(ICCameraProxy.SharedProxy, parameters);
            }
        }

        /// <summary>
        /// Getting default set wireless camera's account and password
        /// </summary>
        public virtual void GetWirelessAuthenticationDefaultInfo(ICCamera camera, out string account, out string password)
        {
            account = string.Empty; password = string.Empty;
            // Only network cameras get defaults; any other camera, or null, leaves both outputs
            // empty.
            if (camera != null && camera is ICNetCamera)
            {                
                ICNetCamera.APIFormatType type = (camera as ICNetCamera).APIFormat;
                // The account name depends on the camera's API format; a format not listed below
                // leaves the account empty.
                switch (type)
                {
                    case ICNetCamera.APIFormatType.HTTPWS1:
                        account = "Admin";
                        break;
                    case ICNetCamera.APIFormatType.HTTPSWS1:
                        account = "Admin";
                        break;
                    case ICNetCamera.APIFormatType.HTTPWS2:
                        account = "admin";
                        break;
                }
                // The password is set for every ICNetCamera, whatever its API format.
                password = "admin";
            }
        }
        #endregion
    }
}
