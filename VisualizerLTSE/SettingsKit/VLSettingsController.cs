/*
 * Keeps the app settings in one shared Hashtable keyed by SettingsItem and mirrors it to a
 * per-user registry key. The first access builds the instance: it sets typed defaults, then lets
 * any values stored in the registry overwrite them as strings. If the key is missing, it writes
 * the defaults out at once. Callers change the table and then call RequestSaveAppSettings, which
 * rewrites every entry.
 */
using Microsoft.Win32;
using System;
using System.Collections;

namespace com.dormetro.windows.VisualizerLTSE.SettingsKit
{
	public class VLSettingsController
	{
		/// <summary>
		/// Each member's name is also its registry value name, so renaming a member makes its
		/// stored value load as the default.
		/// </summary>
		public enum SettingsItem
		{
			Zoom,
			FileSN,
			FileNameFormat,
			FilePathAskStatus,
			FilePath,
			FileNameCustomed,
			KeepCameraSettings,
			Language,
			SoundEffectFocus,
			SoundEffectSnapshot,
			UUID,
			AutoUpdateAppName,
		}

		/// <summary>
		/// Saved by name through ToString, so the registry holds text such as "Date" that readers
		/// parse back by name.
		/// </summary>
		public enum FileNameFormat
		{
			Default,
			Date,
			Custom,
			AlwaysAsk,
		}

		private const string RegistryPath = @"Software\DORMETRO\VisualizerLTSE\AppSettings";

		private static VLSettingsController _settings;
		public static VLSettingsController SharedSettings
		{
			get
			{
				// Created lazily on first access; that first access also reads the registry
				// through the constructor.
				if (_settings == null)
				{
					_settings = new VLSettingsController();
				}

				return _settings;
			}
		}

		public Hashtable AppSettingsHashtable { get; private set; } = new Hashtable();

		private readonly object lockObject = new object();
		private VLSettingsController()
		{
			AppSettingsHashtable[SettingsItem.Zoom] = 1.0;
			AppSettingsHashtable[SettingsItem.FileSN] = 1;
			AppSettingsHashtable[SettingsItem.FileNameFormat] = FileNameFormat.Default;
			AppSettingsHashtable[SettingsItem.FilePathAskStatus] = false;
			AppSettingsHashtable[SettingsItem.FilePath] = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
			AppSettingsHashtable[SettingsItem.FileNameCustomed] = "";
			AppSettingsHashtable[SettingsItem.KeepCameraSettings] = true;
			AppSettingsHashtable[SettingsItem.Language] = "";
			AppSettingsHashtable[SettingsItem.SoundEffectFocus] = true;
			AppSettingsHashtable[SettingsItem.SoundEffectSnapshot] = true;
			// A new GUID at each start, but the first run saves it and later runs load the stored
			// one, so the value stays the same across starts.
			AppSettingsHashtable[SettingsItem.UUID] = Guid.NewGuid().ToString();
			AppSettingsHashtable[SettingsItem.AutoUpdateAppName] = "";
			LoadAppSettings();
		}

		/// <summary>
		/// 從註冊表載入程式設定值, 沒有的項目保留預設值
		/// </summary>
		private void LoadAppSettings()
		{
			// OpenSubKey returns null when the key does not exist, which sends a first run to the
			// save below.
			using (RegistryKey registry = Registry.CurrentUser.OpenSubKey(RegistryPath))
			{
				if (registry != null)
				{
					foreach (SettingsItem item in Enum.GetValues(typeof(SettingsItem)))
					{
						object value = registry.GetValue(item.ToString());
						if (value != null)
						{
							// Loaded values replace the typed defaults with strings, for example
							// true becomes "True", so readers convert them back.
							AppSettingsHashtable[item] = value.ToString();
						}
					}
					// Returning here skips the save, so an existing key is never rewritten during
					// load.
					return;
				}
			}
			RequestSaveAppSettings(this);
		}

		/// <summary>
		/// 儲存程式設定值至註冊表
		/// </summary>
		public void RequestSaveAppSettings(object sender)
		{
			// The lock keeps two saves from writing the key at the same time; reads of the table
			// are not locked.
			lock (lockObject)
			{
				using (RegistryKey registry = Registry.CurrentUser.CreateSubKey(RegistryPath))
				{
					foreach (DictionaryEntry entry in AppSettingsHashtable)
					{
						// A null value is stored as an empty string, and every value is written as
						// text.
						registry.SetValue(entry.Key.ToString(), entry.Value == null ? "" : entry.Value.ToString());
					}
				}
			}
		}
	}
}
