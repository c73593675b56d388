/*
 * Exposes one shared proxy that does two jobs: it filters the camera manager's camera list into
 * cached lists by camera type, and it passes format, filter, button-lock and monitoring requests
 * to non-public instance methods of the CameraKit proxy through reflection. Each forwarding method
 * looks up its target by name and packs the arguments into an object array. It then invokes the
 * target on the CameraKit shared proxy and reads any out values back from the array slots the call
 * filled. The two camera-list properties bring their cached lists in step with the manager's
 * current list on every read. Wireless default sign-in values are chosen from the camera's API
 * format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.dormetro.windows.CameraKit;
using System.Security;
namespace com.dormetro.windows.CameraProxyKit
{
    public class ICCameraProxy
    {
        /// <summary>
        /// Created the first time SharedProxy is read; every later read returns this same instance.
        /// </summary>
        private static ICCameraProxy _cameraProxy = null;
        /// <summary>
        /// Cached result of DORMETROCamera; the same list object is returned on each read, so a
        /// caller holding it sees later updates.
        /// </summary>
        private List<ICCamera> _dormetroCameras;
        /// <summary>
        /// Cached result of IPEVOUSBCamera, kept in the same way as the list above.
        /// </summary>
        private List<ICCamera> _dormetroUSBCameras;

        public static ICCameraProxy SharedProxy
        {
            get
            {
                if (_cameraProxy == null)
                {
                    _cameraProxy = new ICCameraProxy();
                }
                return _cameraProxy;
            }
        }

        public List<ICCamera> DORMETROCamera
        {
            get
            {
                if (_dormetroCameras == null)
                {
                    _dormetroCameras = new List<ICCamera>();
                }
                List<ICCamera> cameras = ICCameraManager.SharedManager.Cameras;
                // Drops cached cameras the manager no longer reports. After RemoveAt, i steps back
                // because the next element shifts into index i. Example: with cache [A,B,C] and B
                // gone, index 1 is removed, C moves to index 1, and i-- makes the loop test C.
                if (_dormetroCameras.Count > 0)
                {
                    for (int i = 0; i < _dormetroCameras.Count; i++)
                    {
                        if (!cameras.Contains(_dormetroCameras[i]))
                        {
                            _dormetroCameras.RemoveAt(i);
                            i--;
                        }
                    }
                }

                // Appends wireless and ICIPEVOCamera entries that are not yet cached, so existing
                // entries keep their order and new ones go at the end.
                for (int i = 0; i < cameras.Count; i++)
                {
                    ICCamera camera = cameras[i];
                    if (camera is ICIPEVOCamera || camera is ICCameraWireless)
                    {
                        if (!_dormetroCameras.Contains(camera))
                        {
                            _dormetroCameras.Add(camera);
                        }
                    }
                }
                // Empties the list obtained from the manager after both passes; the cached list is
                // a separate object and keeps its entries.
                cameras.Clear();
                return _dormetroCameras;
            }
        }

        public List<ICCamera> IPEVOUSBCamera
        {
            get
            {
                if (_dormetroUSBCameras == null)
                {
                    _dormetroUSBCameras = new List<ICCamera>();
                }
                List<ICCamera> cameras = ICCameraManager.SharedManager.Cameras;
                if (_dormetroUSBCameras.Count > 0)
                {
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
                    // Takes only ICIPEVOCamera entries; unlike DORMETROCamera, this list leaves
                    // wireless cameras out.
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

        public virtual void StartMonitor(bool isSupportLog = false, bool isSupportPolling = true, bool isSupportedUPNP = true)
        {
			// Resolves the non-public instance method on the CameraKit proxy's runtime type and
			// invokes it with the three flags in declared order; if the lookup finds nothing,
			// GetMethod returns null and the Invoke line throws.
			Type type = global::com.dormetro.windows.CameraKit.ICCameraProxy.SharedProxy.GetType();
			MethodInfo method = type.GetMethod("StartMonitor", BindingFlags.NonPublic | BindingFlags.Instance);
			object[] parms = { isSupportLog, isSupportPolling, isSupportedUPNP };
			method.Invoke(global::com.dormetro.windows.CameraKit.ICCameraProxy.SharedProxy, parms);
        }

        public virtual void CustomFormats(ICCamera camera, int minimumWidth, int minimumHeight, int maximumWidth, int maximumHeight, out List<Dictionary<ICCamera.FormatKey, object>> formats)
        {
			// Starts as an empty list so the out parameter is assigned before the reflective call
			// runs.
			formats = new List<Dictionary<ICCamera.FormatKey,object>>();
			Type type = global::com.dormetro.windows.CameraKit.ICCameraProxy.SharedProxy.GetType();
			MethodInfo method = type.GetMethod("CustomFormats", BindingFlags.NonPublic | BindingFlags.Instance);
			// The trailing null fills the target's out slot; Invoke writes the out value back into
			// parms[5] once the call returns.
			object[] parms = { camera, minimumWidth , minimumHeight , maximumWidth , maximumHeight , null };
			method.Invoke(global::com.dormetro.windows.CameraKit.ICCameraProxy.SharedProxy, parms);
			if(parms.Length > 0)
			{
				// The as cast yields null if the slot holds anything other than this list type, so
				// formats can come back null.
				formats = parms[5] as List<Dictionary<ICCamera.FormatKey, object>>;
			}
		}

        public virtual void GetDefaultFormat(ICCamera camera, out int width, out int height)
        {
			width = 0;
			height = 0;
			Type type = global::com.dormetro.windows.CameraKit.ICCameraProxy.SharedProxy.GetType();
			MethodInfo method = type.GetMethod("GetDefaultFormat", BindingFlags.NonPublic | BindingFlags.Instance);
			// Passes the camera's supported formats, queried with false, as input, plus a null
			// slot that the target fills with an int array of width then height.
			object[] parms = { camera, (List<Dictionary<ICCamera.FormatKey, object>>)camera.SupportedFormats(false), null };
			method.Invoke(global::com.dormetro.windows.CameraKit.ICCameraProxy.SharedProxy, parms);
			if(parms.Length > 0)
			{
				int[] array = (int[])parms[2];
				// Example: a returned array {1920, 1080} gives width 1920 and height 1080; an
				// empty array leaves both at 0.
				if(array.Length > 0)
				{
					width = array[0];
					height = array[1];
				}
			}
        }

        public virtual void GetMaximumFormat(ICCamera camera, out int width, out int height)
        {
			width = 0;
			height = 0;
			Type type = global::com.dormetro.windows.CameraKit.ICCameraProxy.SharedProxy.GetType();
			MethodInfo method = type.GetMethod("GetMaximumFormat", BindingFlags.NonPublic | BindingFlags.Instance);
			// Same calling pattern as GetDefaultFormat; the result is read from parms[2].
			object[] parms = { camera, (List<Dictionary<ICCamera.FormatKey, object>>)camera.SupportedFormats(false), null };
			method.Invoke(global::com.dormetro.windows.CameraKit.ICCameraProxy.SharedProxy, parms);
			if(parms.Length > 0)
			{
				int[] array = (int[])parms[2];
				if(array.Length > 0)
				{
					width = array[0];
					height = array[1];
				}
			}
        }

        public virtual void GetMinimumFormat(ICCamera camera, out int width, out int height)
        {
			width = 0;
			height = 0;
			Type type = global::com.dormetro.windows.CameraKit.ICCameraProxy.SharedProxy.GetType();
			MethodInfo method = type.GetMethod("GetMinimumFormat", BindingFlags.NonPublic | BindingFlags.Instance);
			// Same calling pattern again, against the minimum-format target.
			object[] parms = { camera, (List<Dictionary<ICCamera.FormatKey, object>>)camera.SupportedFormats(false), null };
			method.Invoke(global::com.dormetro.windows.CameraKit.ICCameraProxy.SharedProxy, parms);
			if(parms.Length > 0)
			{
				int[] array = (int[])parms[2];
				if(array.Length > 0)
				{
					width = array[0];
					height = array[1];
				}
			}
        }

        public virtual void GetSupportedFilters(ICCamera camera, out List<ICCamera.FilterType> filters)
        {
			Type type = global::com.dormetro.windows.CameraKit.ICCameraProxy.SharedProxy.GetType();
			MethodInfo method = type.GetMethod("GetSupportedFilters", BindingFlags.NonPublic | BindingFlags.Instance);
			object[] parms = { camera, null } ;
			method.Invoke(global::com.dormetro.windows.CameraKit.ICCameraProxy.SharedProxy, parms);
			if(parms.Length > 0)
			{
				// Returns whatever the target wrote into parms[1]; a null slot cast to the list
				// type gives null.
				filters = (List<ICCamera.FilterType>)parms[1];
			}
			else
			{
				filters = new List<ICCamera.FilterType>();
			}
        }

        public virtual void SetDeviceButtonLock(ICCamera camera, bool isLockFilter, bool isLockZoom, bool isLockRotate, bool isLockFocus)
        {
            // The call is skipped without any signal when the camera is null or lacks the
            // LockButton capability.
            if (camera != null && camera.HasCapability(ICCamera.Capability.LockButton))
            {
                Type type = global::com.dormetro.windows.CameraKit.ICCameraProxy.SharedProxy.GetType();
                // The reflected method name differs from this public method's name.
                MethodInfo method = type.GetMethod("SetCustomLockDeviceButton", BindingFlags.NonPublic | BindingFlags.Instance);
                object[] parms = { camera, isLockFilter, isLockZoom, isLockRotate, isLockFocus };
                method.Invoke(global::com.dormetro.windows.CameraKit.ICCameraProxy.SharedProxy, parms);
            }
        }

        public virtual void GetWirelessAuthenticationDefaultInfo(ICCamera camera, out string account, out string password)
        {
            account = string.Empty;
            password = string.Empty;
            // A null or non-wireless camera gets empty strings for both outputs.
            if(camera != null && camera is ICCameraWireless)
            {
                // The account text is chosen per API format; formats not listed keep the empty
                // account but still get the password set below.
                switch ((camera as ICCameraWireless).APIFormat)
                {
                    case ICCameraWireless.APIFormatType.DC_Q5:
                    case ICCameraWireless.APIFormatType.DC_A10:
                        account = "Admin";
                        break;
                    case ICCameraWireless.APIFormatType.DC_A20:
                        account = "admin";
                        break;
                }
                password = "admin";
            }
        }
    }
}
