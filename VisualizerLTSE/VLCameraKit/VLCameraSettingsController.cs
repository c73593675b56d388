/*
 * Keeps per-camera image and device settings in an in-memory cache and mirrors them to per-camera
 * keys under the current user's registry hive. Values enter the cache through
 * AddCameraSettingsInfo, or through LoadCameraSettings, which reads the camera's registry key but
 * never overwrites an entry already cached. AddCameraSettingsInfo can also write the value
 * straight to the registry. A single shared instance listens for two notifications: a device
 * detach drops that camera's cache, and the keep-settings action saves the cached or live values
 * of the camera last passed to LoadCameraSettings. Resolution, power-line frequency and wireless
 * credentials are read and written whatever the application setting says, while rotation, mirror,
 * exposure, white balance and picture adjustments are read and written only while the
 * KeepCameraSettings application setting is true.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.ToolKit;
using com.dormetro.windows.VisualizerLTSE.SettingsKit;

namespace com.dormetro.windows.VisualizerLTSE.VLCameraKit
{
	/// <summary>
	/// Reached only through SharedCameraSettings, because the constructor is private; creating the
	/// instance is what subscribes it to the detach and keep-settings notifications.
	/// </summary>
	public class VLCameraSettingsController
	{
		/// <summary>
		/// Cache keyed by camera object; each Hashtable maps a CameraSettingsItem to a boxed value.
		/// Values loaded from the registry are typed per item: a string for Resolution,
		/// PowerlineFrequency for PowerLineFrequency, MirrorType for Mirror, bool for
		/// DeviceRotate180 and the two auto flags, and int for the rest. AddCameraSettingsInfo
		/// stores whatever object its caller passes. A camera's entries stay until a DeviceDetached
		/// notification carries that camera.
		/// </summary>
		public Dictionary<ICCamera, Hashtable> CameraSettingsGroup { get; private set; } = new Dictionary<ICCamera, Hashtable>();

		/// <summary>
		/// Each member's ToString() name is also the registry value name under the camera's key, so
		/// renaming a member leaves values that were already saved unread.
		/// </summary>
		public enum CameraSettingsItem
		{
			Rotate,
			DeviceRotate180,
			Mirror,
			Resolution,
			AutoExposure,
			ExposureValue,
			AutoWhiteBalance,
			WhiteBalanceValue,
			Brightness,
			Contrast,
			Gamma,
			Hue,
			Saturation,
			Sharpness,
			PowerLineFrequency,
			/// <summary>
			/// The two wireless items apply to ICNetCamera; LoadCameraSettings puts them on the
			/// camera's properties rather than into the cache.
			/// </summary>
			WirelessDeviceAccount,
			WirelessDevicePassword,
		}

		/// <summary>
		/// Bit flags: Both equals Vertical | Horizontal, 0x01 | 0x02 = 0x03. Mirror is read back
		/// with Enum.Parse ignoring case, which accepts a member name or its number as text, such
		/// as "Both" or "3".
		/// </summary>
		public enum MirrorType : int
		{
			None = 0,
			Vertical = 0x01,
			Horizontal = 0x02,
			Both = 0x03,
		}

		/// <summary>
		/// Base key under HKEY_CURRENT_USER. Each camera gets a subkey: non-network cameras are
		/// named by CameraInstanceName, and network cameras by Model, then " #", then the text
		/// after the last '#' in CameraInstanceName.
		/// </summary>
		private const string RegistryPath = @"Software\DORMETRO\VisualizerLTSE\";

		private static VLCameraSettingsController _cameraSettings;
		/// <summary>
		/// Built lazily on first read, so the first access also registers the notification
		/// observers.
		/// </summary>
		public static VLCameraSettingsController SharedCameraSettings
		{
			get
			{
				if (_cameraSettings == null)
				{
					_cameraSettings = new VLCameraSettingsController();
				}

				return _cameraSettings;
			}
		}

		/// <summary>
		/// Serialises runs of SaveCameraSettingGroup, so two keep-settings notifications do not
		/// interleave their writes for the same camera.
		/// </summary>
		private readonly object lockObject = new object();
		private VLCameraSettingsController()
		{
			// These observers are the only path to removing a camera's cache and to the group
			// save. The name strings must match the ones the senders post, character for
			// character.
			NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceDetached", new NSNotificationCenter.NotificationObserver(UpdateDevice));
			NSNotificationCenter.defaultCenter.addNotificationObserver("KeepCameraSettingAction", new NSNotificationCenter.NotificationObserver(ReceiveCameraSettingAction));
		}

		/// <summary>
		/// Returns true only when the camera has a cache entry for the item and that value is not
		/// null. An item added through AddCameraSettingsInfo with null data therefore counts as not
		/// kept. The Count test just exits early on an empty cache.
		/// </summary>
		public bool IsKeepedCameraItem(ICCamera camera, CameraSettingsItem type)
		{
			if (CameraSettingsGroup.Count > 0)
			{
				if (CameraSettingsGroup.ContainsKey(camera))
				{
					if (CameraSettingsGroup[camera].ContainsKey(type))
					{
						if (CameraSettingsGroup[camera][type] != null) { return true; }
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Reads the KeepCameraSettings application setting on every access rather than caching it.
		/// A missing entry gives false. Convert.ToBoolean accepts a bool or the text "True"/"False"
		/// in any case, and throws FormatException on other text.
		/// </summary>
		private bool IsKeepedCameraSettings
		{
			get
			{
				bool value = false;
				if (VLSettingsController.SharedSettings.AppSettingsHashtable.ContainsKey(VLSettingsController.SettingsItem.KeepCameraSettings))
				{
					if (Convert.ToBoolean(VLSettingsController.SharedSettings.AppSettingsHashtable[VLSettingsController.SettingsItem.KeepCameraSettings]))
					{
						value = true;
					}
				}
				return value;
			}
		}

		/// <summary>
		/// Inserts or replaces one item, creating the camera's table the first time the camera is
		/// seen; a null camera is ignored. With isManualControl true the value is also passed to
		/// SaveCameraSettings, which skips null data and writes most items only while
		/// KeepCameraSettings is on. With false, only the cache changes.
		/// </summary>
		public void AddCameraSettingsInfo(ICCamera camera, CameraSettingsItem settingItem, object data, bool isManualControl = true)
		{
			if (camera != null)
			{
				if (CameraSettingsGroup.ContainsKey(camera))
				{
					if (CameraSettingsGroup[camera].ContainsKey(settingItem))
					{
						CameraSettingsGroup[camera][settingItem] = data;
					}
					else
					{
						CameraSettingsGroup[camera].Add(settingItem, data);
					}
				}
				else
				{
					Hashtable ht = new Hashtable()
					{
						{settingItem, data }
					};
					CameraSettingsGroup.Add(camera, ht);
				}

				// The cache is updated before the registry write, so a later
				// SaveCameraSettingGroup finds the same value the registry just received.
				if (isManualControl)
				{
					SaveCameraSettings(camera, settingItem, data);
				}
			}
		}

		/// <summary>
		/// Drops every cached item for the camera; the next LoadCameraSettings for it refills the
		/// cache from the registry.
		/// </summary>
		private void RemoveCameraSettingsInfo(ICCamera camera)
		{
			if (camera != null)
			{
				if (CameraSettingsGroup.ContainsKey(camera))
				{
					CameraSettingsGroup.Remove(camera);
				}
			}
		}

		/// <summary>
		/// userInfo is expected to be the detached camera. Any other object becomes null through
		/// the 'as' cast, and RemoveCameraSettingsInfo then does nothing. Only the DeviceDetached
		/// name acts; any other name passes through the switch untouched.
		/// </summary>
		private void UpdateDevice(string notificationName, object sender, object userInfo)
		{
			if (userInfo != null)
			{
				ICCamera camera = userInfo as ICCamera;
				switch (notificationName)
				{
					case "DeviceDetached":
						RemoveCameraSettingsInfo(camera);
						break;
				}
			}
		}

		/// <summary>
		/// Sender and userInfo are ignored: the save always targets the camera last given to
		/// LoadCameraSettings, and nothing happens until a non-null camera has been loaded.
		/// </summary>
		private void ReceiveCameraSettingAction(string notificationName, object sender, object userInfo)
		{
			if (ActionCamera != null)
			{
				SaveCameraSettingGroup();
			}
		}

		/// <summary>
		/// Camera most recently passed to LoadCameraSettings, null included; it is the target of
		/// the keep-settings group save.
		/// </summary>
		private ICCamera ActionCamera { get; set; } = null;

		/// <summary>
		/// 載入目前使用的攝影機設定值
		/// </summary>
		public void LoadCameraSettings(object sender, ICCamera camera)
		{
			// ActionCamera is set before the null check, so loading null also clears the target of
			// later group saves. The key is opened read-only, and a missing key leaves the cache
			// as it was. Each value is added only when the camera's table lacks it, so values
			// cached earlier in the session win over the registry.
			ActionCamera = camera;
			if (camera != null)
			{
				RegistryKey registry;
				// For a network camera with Model "ModelA" and CameraInstanceName "Cam#2", the
				// subkey is "ModelA #2". When the name has no '#', Split returns the whole name,
				// which then follows " #".
				if (camera is ICNetCamera)
				{
					registry = Registry.CurrentUser.OpenSubKey(string.Format(@"{0}\{1} #{2}", RegistryPath, camera.Model, camera.CameraInstanceName.Split('#').Last()));
				}
				else
				{
					registry = Registry.CurrentUser.OpenSubKey(string.Format(@"{0}\{1}", RegistryPath, camera.CameraInstanceName));
				}

				if (registry != null)
				{
					// Resolution is cached as the registry value's text, which is the same form
					// SaveCameraSettings writes.
					if (registry.GetValue(CameraSettingsItem.Resolution.ToString()) != null)
					{
						if (CameraSettingsGroup.ContainsKey(camera))
						{
							if (!CameraSettingsGroup[camera].ContainsKey(CameraSettingsItem.Resolution))
							{
								CameraSettingsGroup[camera].Add(CameraSettingsItem.Resolution, registry.GetValue(CameraSettingsItem.Resolution.ToString()).ToString());
							}
						}
						else
						{
							Hashtable ht = new Hashtable()
							{
								{CameraSettingsItem.Resolution, registry.GetValue(CameraSettingsItem.Resolution.ToString()).ToString() }
							};
							CameraSettingsGroup.Add(camera, ht);
						}
					}

					if (registry.GetValue(CameraSettingsItem.PowerLineFrequency.ToString()) != null)
					{
						// The parse ignores case and accepts a member name or a number. Text that
						// matches no member throws ArgumentException, which ends the load before
						// the remaining values are read.
						ICCamera.PowerlineFrequency value = (ICCamera.PowerlineFrequency)Enum.Parse(typeof(ICCamera.PowerlineFrequency), registry.GetValue(CameraSettingsItem.PowerLineFrequency.ToString()).ToString(), true);
						if (CameraSettingsGroup.ContainsKey(camera))
						{
							if (!CameraSettingsGroup[camera].ContainsKey(CameraSettingsItem.PowerLineFrequency))
							{
								CameraSettingsGroup[camera].Add(CameraSettingsItem.PowerLineFrequency, value);
							}
						}
						else
						{
							Hashtable ht = new Hashtable()
							{
								{CameraSettingsItem.PowerLineFrequency, value }
							};
							CameraSettingsGroup.Add(camera, ht);
						}
					}

					// Credentials are copied onto the camera object and not cached, so after this
					// load IsKeepedCameraItem reports them as not kept.
					if (camera is ICNetCamera)
					{
						if (registry.GetValue(CameraSettingsItem.WirelessDeviceAccount.ToString()) != null)
						{
							(camera as ICNetCamera).NetDeviceAccount = registry.GetValue(CameraSettingsItem.WirelessDeviceAccount.ToString()).ToString();
						}

						if (registry.GetValue(CameraSettingsItem.WirelessDevicePassword.ToString()) != null)
						{
							(camera as ICNetCamera).NetDevicePassword = registry.GetValue(CameraSettingsItem.WirelessDevicePassword.ToString()).ToString();
						}
					}

					// With KeepCameraSettings off, these values stay in the registry but are not
					// loaded into the cache.
					if (IsKeepedCameraSettings)
					{
						if (registry.GetValue(CameraSettingsItem.Rotate.ToString()) != null)
						{
							if (CameraSettingsGroup.ContainsKey(camera))
							{
								if (!CameraSettingsGroup[camera].ContainsKey(CameraSettingsItem.Rotate))
								{
									// Rotate and the numeric adjustments are written as int by
									// SaveCameraSettings, so Convert.ToInt32 gets back the same
									// number, such as 90 for 90.
									CameraSettingsGroup[camera].Add(CameraSettingsItem.Rotate, Convert.ToInt32(registry.GetValue(CameraSettingsItem.Rotate.ToString())));
								}
							}
							else
							{
								Hashtable ht = new Hashtable()
								{
									{CameraSettingsItem.Rotate, Convert.ToInt32(registry.GetValue(CameraSettingsItem.Rotate.ToString())) }
								};
								CameraSettingsGroup.Add(camera, ht);
							}
						}

						if (registry.GetValue(CameraSettingsItem.DeviceRotate180.ToString()) != null)
						{
							if (CameraSettingsGroup.ContainsKey(camera))
							{
								if (!CameraSettingsGroup[camera].ContainsKey(CameraSettingsItem.DeviceRotate180))
								{
									// Bool values are saved as their text, such as "True", which
									// Convert.ToBoolean turns back into a bool.
									CameraSettingsGroup[camera].Add(CameraSettingsItem.DeviceRotate180, Convert.ToBoolean(registry.GetValue(CameraSettingsItem.DeviceRotate180.ToString())));
								}
							}
							else
							{
								Hashtable ht = new Hashtable()
								{
									{CameraSettingsItem.DeviceRotate180, Convert.ToBoolean(registry.GetValue(CameraSettingsItem.DeviceRotate180.ToString())) }
								};
								CameraSettingsGroup.Add(camera, ht);
							}
						}

						if (registry.GetValue(CameraSettingsItem.Mirror.ToString()) != null)
						{
							if (CameraSettingsGroup.ContainsKey(camera))
							{
								if (!CameraSettingsGroup[camera].ContainsKey(CameraSettingsItem.Mirror))
								{
									// Mirror is saved as its member name, such as "Horizontal";
									// the parse also accepts "2".
									CameraSettingsGroup[camera].Add(CameraSettingsItem.Mirror, (MirrorType)Enum.Parse(typeof(MirrorType), registry.GetValue(CameraSettingsItem.Mirror.ToString()).ToString(), true));
								}
							}
							else
							{
								Hashtable ht = new Hashtable()
								{
									{CameraSettingsItem.Mirror, (MirrorType)Enum.Parse(typeof(MirrorType), registry.GetValue(CameraSettingsItem.Mirror.ToString()).ToString(), true) }
								};
								CameraSettingsGroup.Add(camera, ht);
							}
						}

						if (registry.GetValue(CameraSettingsItem.AutoExposure.ToString()) != null)
						{
							if (CameraSettingsGroup.ContainsKey(camera))
							{
								if (!CameraSettingsGroup[camera].ContainsKey(CameraSettingsItem.AutoExposure))
								{
									CameraSettingsGroup[camera].Add(CameraSettingsItem.AutoExposure, Convert.ToBoolean(registry.GetValue(CameraSettingsItem.AutoExposure.ToString())));
								}
							}
							else
							{
								Hashtable ht = new Hashtable()
								{
									{CameraSettingsItem.AutoExposure, Convert.ToBoolean(registry.GetValue(CameraSettingsItem.AutoExposure.ToString())) }
								};
								CameraSettingsGroup.Add(camera, ht);
							}
						}

						if (registry.GetValue(CameraSettingsItem.ExposureValue.ToString()) != null)
						{
							if (CameraSettingsGroup.ContainsKey(camera))
							{
								if (!CameraSettingsGroup[camera].ContainsKey(CameraSettingsItem.ExposureValue))
								{
									CameraSettingsGroup[camera].Add(CameraSettingsItem.ExposureValue, Convert.ToInt32(registry.GetValue(CameraSettingsItem.ExposureValue.ToString())));
								}
							}
							else
							{
								Hashtable ht = new Hashtable()
								{
									{CameraSettingsItem.ExposureValue, Convert.ToInt32(registry.GetValue(CameraSettingsItem.ExposureValue.ToString())) }
								};
								CameraSettingsGroup.Add(camera, ht);
							}
						}

						if (registry.GetValue(CameraSettingsItem.AutoWhiteBalance.ToString()) != null)
						{
							if (CameraSettingsGroup.ContainsKey(camera))
							{
								if (!CameraSettingsGroup[camera].ContainsKey(CameraSettingsItem.AutoWhiteBalance))
								{
									CameraSettingsGroup[camera].Add(CameraSettingsItem.AutoWhiteBalance, Convert.ToBoolean(registry.GetValue(CameraSettingsItem.AutoWhiteBalance.ToString())));
								}
							}
							else
							{
								Hashtable ht = new Hashtable()
								{
									{CameraSettingsItem.AutoWhiteBalance, Convert.ToBoolean(registry.GetValue(CameraSettingsItem.AutoWhiteBalance.ToString())) }
								};
								CameraSettingsGroup.Add(camera, ht);
							}
						}

						if (registry.GetValue(CameraSettingsItem.WhiteBalanceValue.ToString()) != null)
						{
							if (CameraSettingsGroup.ContainsKey(camera))
							{
								if (!CameraSettingsGroup[camera].ContainsKey(CameraSettingsItem.WhiteBalanceValue))
								{
									CameraSettingsGroup[camera].Add(CameraSettingsItem.WhiteBalanceValue, Convert.ToInt32(registry.GetValue(CameraSettingsItem.WhiteBalanceValue.ToString())));
								}
							}
							else
							{
								Hashtable ht = new Hashtable()
								{
									{CameraSettingsItem.WhiteBalanceValue, Convert.ToInt32(registry.GetValue(CameraSettingsItem.WhiteBalanceValue.ToString())) }
								};
								CameraSettingsGroup.Add(camera, ht);
							}
						}

						if (registry.GetValue(CameraSettingsItem.Brightness.ToString()) != null)
						{
							if (CameraSettingsGroup.ContainsKey(camera))
							{
								if (!CameraSettingsGroup[camera].ContainsKey(CameraSettingsItem.Brightness))
								{
									CameraSettingsGroup[camera].Add(CameraSettingsItem.Brightness, Convert.ToInt32(registry.GetValue(CameraSettingsItem.Brightness.ToString())));
								}
							}
							else
							{
								Hashtable ht = new Hashtable()
								{
									{CameraSettingsItem.Brightness, Convert.ToInt32(registry.GetValue(CameraSettingsItem.Brightness.ToString()))}
								};
								CameraSettingsGroup.Add(camera, ht);
							}
						}

						if (registry.GetValue(CameraSettingsItem.Contrast.ToString()) != null)
						{
							if (CameraSettingsGroup.ContainsKey(camera))
							{
								if (!CameraSettingsGroup[camera].ContainsKey(CameraSettingsItem.Contrast))
								{
									CameraSettingsGroup[camera].Add(CameraSettingsItem.Contrast, Convert.ToInt32(registry.GetValue(CameraSettingsItem.Contrast.ToString())));
								}
							}
							else
							{
								Hashtable ht = new Hashtable()
								{
									{CameraSettingsItem.Contrast, Convert.ToInt32(registry.GetValue(CameraSettingsItem.Contrast.ToString())) }
								};
								CameraSettingsGroup.Add(camera, ht);
							}
						}

						if (registry.GetValue(CameraSettingsItem.Gamma.ToString()) != null)
						{
							if (CameraSettingsGroup.ContainsKey(camera))
							{
								if (!CameraSettingsGroup[camera].ContainsKey(CameraSettingsItem.Gamma))
								{
									CameraSettingsGroup[camera].Add(CameraSettingsItem.Gamma, Convert.ToInt32(registry.GetValue(CameraSettingsItem.Gamma.ToString())));
								}
							}
							else
							{
								Hashtable ht = new Hashtable()
								{
									{CameraSettingsItem.Gamma, Convert.ToInt32(registry.GetValue(CameraSettingsItem.Gamma.ToString())) }
								};
								CameraSettingsGroup.Add(camera, ht);
							}
						}

						if (registry.GetValue(CameraSettingsItem.Hue.ToString()) != null)
						{
							if (CameraSettingsGroup.ContainsKey(camera))
							{
								if (!CameraSettingsGroup[camera].ContainsKey(CameraSettingsItem.Hue))
								{
									CameraSettingsGroup[camera].Add(CameraSettingsItem.Hue, Convert.ToInt32(registry.GetValue(CameraSettingsItem.Hue.ToString())));
								}
							}
							else
							{
								Hashtable ht = new Hashtable()
								{
									{CameraSettingsItem.Hue, Convert.ToInt32(registry.GetValue(CameraSettingsItem.Hue.ToString())) }
								};
								CameraSettingsGroup.Add(camera, ht);
							}
						}

						if (registry.GetValue(CameraSettingsItem.Saturation.ToString()) != null)
						{
							if (CameraSettingsGroup.ContainsKey(camera))
							{
								if (!CameraSettingsGroup[camera].ContainsKey(CameraSettingsItem.Saturation))
								{
									CameraSettingsGroup[camera].Add(CameraSettingsItem.Saturation, Convert.ToInt32(registry.GetValue(CameraSettingsItem.Saturation.ToString())));
								}
							}
							else
							{
								Hashtable ht = new Hashtable()
								{
									{CameraSettingsItem.Saturation, Convert.ToInt32(registry.GetValue(CameraSettingsItem.Saturation.ToString())) }
								};
								CameraSettingsGroup.Add(camera, ht);
							}
						}

						if (registry.GetValue(CameraSettingsItem.Sharpness.ToString()) != null)
						{
							if (CameraSettingsGroup.ContainsKey(camera))
							{
								if (!CameraSettingsGroup[camera].ContainsKey(CameraSettingsItem.Sharpness))
								{
									CameraSettingsGroup[camera].Add(CameraSettingsItem.Sharpness, Convert.ToInt32(registry.GetValue(CameraSettingsItem.Sharpness.ToString())));
								}
							}
							else
							{
								Hashtable ht = new Hashtable()
								{
									{CameraSettingsItem.Sharpness, Convert.ToInt32(registry.GetValue(CameraSettingsItem.Sharpness.ToString()))}
								};
								CameraSettingsGroup.Add(camera, ht);
							}
						}
					}
					// Closes the handle opened above; the cache keeps the converted values it
					// read.
					registry.Close();
				}
			}
		}

		/// <summary>
		/// 儲存目前相機設定值至註冊表
		/// </summary>
		private void SaveCameraSettingGroup()
		{
			// Saves each picture adjustment for ActionCamera, taking the cached value when there
			// is one and otherwise reading it live from the camera. A camera with no cache entry
			// at all is skipped entirely. SaveCameraSettings writes these items only while
			// KeepCameraSettings is on.
			lock (lockObject)
			{
				if (CameraSettingsGroup.Count > 0 && CameraSettingsGroup.ContainsKey(ActionCamera))
				{
					Hashtable cameraSetting = CameraSettingsGroup[ActionCamera];

					#region Processing amp control
					if (cameraSetting.ContainsKey(CameraSettingsItem.Brightness))
					{
						SaveCameraSettings(ActionCamera, CameraSettingsItem.Brightness, cameraSetting[CameraSettingsItem.Brightness]);
					}
					else
					{
						// The getter fills a short. The boxed short goes to SaveCameraSettings,
						// which converts it with Convert.ToInt32; a short of 128 is stored as the
						// DWORD 128.
						short value;
						ActionCamera.getBrightness(out value);
						SaveCameraSettings(ActionCamera, CameraSettingsItem.Brightness, value);
					}

					if (cameraSetting.ContainsKey(CameraSettingsItem.Contrast))
					{
						SaveCameraSettings(ActionCamera, CameraSettingsItem.Contrast, cameraSetting[CameraSettingsItem.Contrast]);
					}
					else
					{
						short value;
						ActionCamera.getContrast(out value);
						SaveCameraSettings(ActionCamera, CameraSettingsItem.Contrast, value);
					}

					if (cameraSetting.ContainsKey(CameraSettingsItem.Gamma))
					{
						SaveCameraSettings(ActionCamera, CameraSettingsItem.Gamma, cameraSetting[CameraSettingsItem.Gamma]);
					}
					else
					{
						short value;
						ActionCamera.getGamma(out value);
						SaveCameraSettings(ActionCamera, CameraSettingsItem.Gamma, value);
					}

					if (cameraSetting.ContainsKey(CameraSettingsItem.Hue))
					{
						SaveCameraSettings(ActionCamera, CameraSettingsItem.Hue, cameraSetting[CameraSettingsItem.Hue]);
					}
					else
					{
						short value;
						ActionCamera.getHue(out value);
						SaveCameraSettings(ActionCamera, CameraSettingsItem.Hue, value);
					}

					if (cameraSetting.ContainsKey(CameraSettingsItem.Saturation))
					{
						SaveCameraSettings(ActionCamera, CameraSettingsItem.Saturation, cameraSetting[CameraSettingsItem.Saturation]);
					}
					else
					{
						short value;
						ActionCamera.getSaturation(out value);
						SaveCameraSettings(ActionCamera, CameraSettingsItem.Saturation, value);
					}

					if (cameraSetting.ContainsKey(CameraSettingsItem.Sharpness))
					{
						SaveCameraSettings(ActionCamera, CameraSettingsItem.Sharpness, cameraSetting[CameraSettingsItem.Sharpness]);
					}
					else
					{
						short value;
						ActionCamera.getSharpness(out value);
						SaveCameraSettings(ActionCamera, CameraSettingsItem.Sharpness, value);
					}
					#endregion

					#region Processing camera control(Keep Camera Settings)
					// Exposure and white balance are saved only when cached, with no live read
					// from the camera.
					if (cameraSetting.ContainsKey(CameraSettingsItem.AutoExposure))
					{
						SaveCameraSettings(ActionCamera, CameraSettingsItem.AutoExposure, cameraSetting[CameraSettingsItem.AutoExposure]);
					}

					if (cameraSetting.ContainsKey(CameraSettingsItem.ExposureValue))
					{
						SaveCameraSettings(ActionCamera, CameraSettingsItem.ExposureValue, cameraSetting[CameraSettingsItem.ExposureValue]);
					}

					if (cameraSetting.ContainsKey(CameraSettingsItem.AutoWhiteBalance))
					{
						SaveCameraSettings(ActionCamera, CameraSettingsItem.AutoWhiteBalance, cameraSetting[CameraSettingsItem.AutoWhiteBalance]);

						// The manual white balance value is saved only while auto white balance is
						// off. For example, with AutoWhiteBalance false and WhiteBalanceValue 4600
						// cached, both are written; with true, only the flag is written. A cached
						// value without a cached flag is not saved.
						if (cameraSetting.ContainsKey(CameraSettingsItem.WhiteBalanceValue) && !Convert.ToBoolean(cameraSetting[CameraSettingsItem.AutoWhiteBalance]))
						{
							SaveCameraSettings(ActionCamera, CameraSettingsItem.WhiteBalanceValue, cameraSetting[CameraSettingsItem.WhiteBalanceValue]);
						}
					}
					#endregion
				}
			}
		}
		
		/// <summary>
		/// 儲存目前相機設定值至註冊表
		/// </summary>
		private void SaveCameraSettings(ICCamera camera, CameraSettingsItem settingItem, object data)
		{
			// Writes one item to the camera's key, opening it writable and creating it if missing.
			// Null data, a null camera or an empty Model writes nothing. Each item is written only
			// when its value is absent or differs after conversion, so saving the same value again
			// leaves the registry unchanged.
			if (data != null)
			{
				if (camera != null && !string.IsNullOrEmpty(camera.Model))
				{
					RegistryKey registry;
					if (camera is ICNetCamera)
					{
						registry = Registry.CurrentUser.OpenSubKey(string.Format(@"{0}\{1} #{2}", RegistryPath, camera.Model, camera.CameraInstanceName.Split('#').Last()), true);
					}
					else
					{
						registry = Registry.CurrentUser.OpenSubKey(string.Format(@"{0}\{1}", RegistryPath, camera.CameraInstanceName), true);
					}

					if (camera != null)
					{
						if (registry == null)
						{
							if (camera is ICNetCamera)
							{
								registry = Registry.CurrentUser.CreateSubKey(string.Format(@"{0}\{1} #{2}", RegistryPath, camera.Model, camera.CameraInstanceName.Split('#').Last()));
							}
							else
							{
								registry = Registry.CurrentUser.CreateSubKey(string.Format(@"{0}\{1}", RegistryPath, camera.CameraInstanceName));
							}
						}

						// This switch runs whatever KeepCameraSettings says; items it does not
						// list fall through to the second switch.
						switch (settingItem)
						{
							/// <summary>
							/// Manual processing
							/// </summary>
							case CameraSettingsItem.Resolution:
								// When the value is absent, the static Registry.SetValue receives
								// the key's full name, which starts with HKEY_CURRENT_USER, and
								// writes into that same key. When present, the value is written
								// only if the text differs: stored "1920x1080" against data
								// "1920x1080" writes nothing.
								if (registry.GetValue(CameraSettingsItem.Resolution.ToString()) == null)
								{
									Registry.SetValue(registry.Name, CameraSettingsItem.Resolution.ToString(), data.ToString());
								}
								else if (registry.GetValue(CameraSettingsItem.Resolution.ToString()).ToString() != data.ToString())
								{
									registry.SetValue(CameraSettingsItem.Resolution.ToString(), data.ToString());
								}

								break;
							case CameraSettingsItem.PowerLineFrequency:
								// Both sides are parsed to the enum ignoring case, so texts that
								// differ only in case, or a name and its number, count as equal
								// and skip the write.
								if (registry.GetValue(CameraSettingsItem.PowerLineFrequency.ToString()) == null)
								{
									Registry.SetValue(registry.Name, CameraSettingsItem.PowerLineFrequency.ToString(), data.ToString());
								}
								else if ((ICCamera.PowerlineFrequency)Enum.Parse(typeof(ICCamera.PowerlineFrequency), registry.GetValue(CameraSettingsItem.PowerLineFrequency.ToString()).ToString(), true) != (ICCamera.PowerlineFrequency)Enum.Parse(typeof(ICCamera.PowerlineFrequency), data.ToString(), true))
								{
									registry.SetValue(CameraSettingsItem.PowerLineFrequency.ToString(), data.ToString());
								}

								break;
							// The data value itself is unused; the camera's current property is
							// what gets written, so callers set the property first. Data only has
							// to be non-null to get this far.
							case CameraSettingsItem.WirelessDeviceAccount:
								registry.SetValue(CameraSettingsItem.WirelessDeviceAccount.ToString(), (camera as ICNetCamera).NetDeviceAccount);
								break;
							case CameraSettingsItem.WirelessDevicePassword:
								registry.SetValue(CameraSettingsItem.WirelessDevicePassword.ToString(), (camera as ICNetCamera).NetDevicePassword);
								break;
						}

						// Rotation, mirror, exposure, white balance and picture adjustments are
						// persisted only while KeepCameraSettings is on.
						if (IsKeepedCameraSettings)
						{
							switch (settingItem)
							{
								// Resolution was already handled by the first switch; this case
								// does nothing.
								case CameraSettingsItem.Resolution:
									break;
								case CameraSettingsItem.Rotate:
									// Rotate is stored as an int: stored 90 with data 270 is
									// overwritten, while data 90 writes nothing.
									if (registry.GetValue(CameraSettingsItem.Rotate.ToString()) == null)
									{
										Registry.SetValue(registry.Name, CameraSettingsItem.Rotate.ToString(), Convert.ToInt32(data));
									}
									else if (Convert.ToInt32(registry.GetValue(CameraSettingsItem.Rotate.ToString())) != Convert.ToInt32(data))
									{
										registry.SetValue(CameraSettingsItem.Rotate.ToString(), Convert.ToInt32(data));
									}
									break;
								case CameraSettingsItem.DeviceRotate180:
									if (registry.GetValue(CameraSettingsItem.DeviceRotate180.ToString()) == null)
									{
										// Bool and MirrorType data is passed as an object, and
										// RegistryKey stores such values as their text, such as
										// "True" or "Horizontal", which LoadCameraSettings parses
										// back.
										Registry.SetValue(registry.Name, CameraSettingsItem.DeviceRotate180.ToString(), data);
									}
									else if (Convert.ToBoolean(registry.GetValue(CameraSettingsItem.DeviceRotate180.ToString())) != Convert.ToBoolean(data))
									{
										registry.SetValue(CameraSettingsItem.DeviceRotate180.ToString(), data);
									}
									break;
								case CameraSettingsItem.Mirror:
									if (registry.GetValue(CameraSettingsItem.Mirror.ToString()) == null)
									{
										Registry.SetValue(registry.Name, CameraSettingsItem.Mirror.ToString(), data);
									}
									else if ((MirrorType)Enum.Parse(typeof(MirrorType), registry.GetValue(CameraSettingsItem.Mirror.ToString()).ToString(), true) != (MirrorType)Enum.Parse(typeof(MirrorType), data.ToString(), true))
									{
										registry.SetValue(CameraSettingsItem.Mirror.ToString(), data);
									}
									break;
								// The change test converts both sides to bool, so a stored "True"
								// and data true count as equal.
								case CameraSettingsItem.AutoExposure:
									if (registry.GetValue(CameraSettingsItem.AutoExposure.ToString()) == null)
									{
										Registry.SetValue(registry.Name, CameraSettingsItem.AutoExposure.ToString(), data);
									}
									else if (Convert.ToBoolean(registry.GetValue(CameraSettingsItem.AutoExposure.ToString())) != Convert.ToBoolean(data))
									{
										registry.SetValue(CameraSettingsItem.AutoExposure.ToString(), data);
									}
									break;
								// Exposure value is stored as an int; Convert.ToInt32 also accepts
								// a boxed short or a numeric string passed as data.
								case CameraSettingsItem.ExposureValue:
									if (registry.GetValue(CameraSettingsItem.ExposureValue.ToString()) == null)
									{
										Registry.SetValue(registry.Name, CameraSettingsItem.ExposureValue.ToString(), Convert.ToInt32(data));
									}
									else if (Convert.ToInt32(registry.GetValue(CameraSettingsItem.ExposureValue.ToString())) != Convert.ToInt32(data))
									{
										registry.SetValue(CameraSettingsItem.ExposureValue.ToString(), Convert.ToInt32(data));
									}
									break;
								case CameraSettingsItem.AutoWhiteBalance:
									if (registry.GetValue(CameraSettingsItem.AutoWhiteBalance.ToString()) == null)
									{
										Registry.SetValue(registry.Name, CameraSettingsItem.AutoWhiteBalance.ToString(), data);
									}
									else if (Convert.ToBoolean(registry.GetValue(CameraSettingsItem.AutoWhiteBalance.ToString())) != Convert.ToBoolean(data))
									{
										registry.SetValue(CameraSettingsItem.AutoWhiteBalance.ToString(), data);
									}
									break;
								// Reached from the group save only when auto white balance is off,
								// but a direct AddCameraSettingsInfo call writes it whatever the
								// flag is.
								case CameraSettingsItem.WhiteBalanceValue:
									if (registry.GetValue(CameraSettingsItem.WhiteBalanceValue.ToString()) == null)
									{
										Registry.SetValue(registry.Name, CameraSettingsItem.WhiteBalanceValue.ToString(), Convert.ToInt32(data));
									}
									else if (Convert.ToInt32(registry.GetValue(CameraSettingsItem.WhiteBalanceValue.ToString())) != Convert.ToInt32(data))
									{
										registry.SetValue(CameraSettingsItem.WhiteBalanceValue.ToString(), Convert.ToInt32(data));
									}
									break;
								// The remaining picture adjustments follow the same pattern. Their
								// data is usually a short read from the camera or the int cached
								// by LoadCameraSettings, and both compare equal after
								// Convert.ToInt32.
								case CameraSettingsItem.Brightness:
									if (registry.GetValue(CameraSettingsItem.Brightness.ToString()) == null)
									{
										Registry.SetValue(registry.Name, CameraSettingsItem.Brightness.ToString(), Convert.ToInt32(data));
									}
									else if (Convert.ToInt32(registry.GetValue(CameraSettingsItem.Brightness.ToString())) != Convert.ToInt32(data))
									{
										registry.SetValue(CameraSettingsItem.Brightness.ToString(), Convert.ToInt32(data));
									}
									break;
								case CameraSettingsItem.Contrast:
									if (registry.GetValue(CameraSettingsItem.Contrast.ToString()) == null)
									{
										Registry.SetValue(registry.Name, CameraSettingsItem.Contrast.ToString(), Convert.ToInt32(data));
									}
									else if (Convert.ToInt32(registry.GetValue(CameraSettingsItem.Contrast.ToString())) != Convert.ToInt32(data))
									{
										registry.SetValue(CameraSettingsItem.Contrast.ToString(), Convert.ToInt32(data));
									}
									break;
								case CameraSettingsItem.Gamma:
									if (registry.GetValue(CameraSettingsItem.Gamma.ToString()) == null)
									{
										Registry.SetValue(registry.Name, CameraSettingsItem.Gamma.ToString(), Convert.ToInt32(data));
									}
									else if (Convert.ToInt32(registry.GetValue(CameraSettingsItem.Gamma.ToString())) != Convert.ToInt32(data))
									{
										registry.SetValue(CameraSettingsItem.Gamma.ToString(), Convert.ToInt32(data));
									}
									break;
								case CameraSettingsItem.Hue:
									if (registry.GetValue(CameraSettingsItem.Hue.ToString()) == null)
									{
										Registry.SetValue(registry.Name, CameraSettingsItem.Hue.ToString(), Convert.ToInt32(data));
									}
									else if (Convert.ToInt32(registry.GetValue(CameraSettingsItem.Hue.ToString())) != Convert.ToInt32(data))
									{
										registry.SetValue(CameraSettingsItem.Hue.ToString(), Convert.ToInt32(data));
									}
									break;
								case CameraSettingsItem.Saturation:
									if (registry.GetValue(CameraSettingsItem.Saturation.ToString()) == null)
									{
										Registry.SetValue(registry.Name, CameraSettingsItem.Saturation.ToString(), Convert.ToInt32(data));
									}
									else if (Convert.ToInt32(registry.GetValue(CameraSettingsItem.Saturation.ToString())) != Convert.ToInt32(data))
									{
										registry.SetValue(CameraSettingsItem.Saturation.ToString(), Convert.ToInt32(data));
									}
									break;
								case CameraSettingsItem.Sharpness:
									if (registry.GetValue(CameraSettingsItem.Sharpness.ToString()) == null)
									{
										Registry.SetValue(registry.Name, CameraSettingsItem.Sharpness.ToString(), Convert.ToInt32(data));
									}
									else if (Convert.ToInt32(registry.GetValue(CameraSettingsItem.Sharpness.ToString())) != Convert.ToInt32(data))
									{
										registry.SetValue(CameraSettingsItem.Sharpness.ToString(), Convert.ToInt32(data));
									}
									break;
							}
						}
						// Closes the key after both switches, whichever cases ran.
						registry.Close();
					}
				}
			}
		}
		
		/// <summary>
		/// The finalizer calls removeNotificationObserver for both names registered in the
		/// constructor, passing the same handler methods.
		/// </summary>
		~VLCameraSettingsController()
		{
			NSNotificationCenter.defaultCenter.removeNotificationObserver("DeviceDetached", new NSNotificationCenter.NotificationObserver(UpdateDevice));
			NSNotificationCenter.defaultCenter.removeNotificationObserver("KeepCameraSettingAction", new NSNotificationCenter.NotificationObserver(ReceiveCameraSettingAction));
		}
	}
}
