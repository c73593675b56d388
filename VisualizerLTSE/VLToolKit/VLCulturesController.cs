/*
 * Picks the interface culture once, on first access. It uses the saved Language setting if it is
 * non-empty, and otherwise the system's two-letter language. It converts that value to the app's
 * format, writes it back if the stored value differs, and assigns it to Resources.Culture. Later
 * switches go through ChangeCulture, which accepts only the fixed list and refreshes the
 * application's "Resources" data provider so bound strings reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Globalization;
using System.Windows;


using com.dormetro.windows.VisualizerLTSE.SettingsKit;

namespace com.dormetro.windows.VisualizerLTSE.VLToolKit {
    public class VLCulturesController
    {
		/// <summary>
		/// Created lazily by SharedCultures; because the constructor reads the settings table, the
		/// settings must already be loaded when this is first touched.
		/// </summary>
		private static VLCulturesController _cultures;
		public static VLCulturesController SharedCultures {
			get
			{
				if (_cultures == null)
					_cultures = new VLCulturesController();
				return _cultures;
			}
		}
		
		private List<CultureInfo> _supportedCultures;
		
		/// <summary>
		/// Built once. ChangeCulture tests membership with CultureInfo equality, so a new
		/// CultureInfo("fr") matches the entry here.
		/// </summary>
		public List<CultureInfo> SupportedCultures {
		    get {
		        if(_supportedCultures == null) {
		            _supportedCultures = new List<CultureInfo>{
		                new CultureInfo("en"),
                        new CultureInfo("fr"),
                        new CultureInfo("de"),
                        new CultureInfo("es"),
                        new CultureInfo("zh-TW"),
                        new CultureInfo("zh-CN"),
                        new CultureInfo("ja"),
                        new CultureInfo("it"),
                        new CultureInfo("nl"),
                        new CultureInfo("ko")
		            };
		        }
		        return _supportedCultures;
		    }
		}

		public VLCulturesController()		
		{
            string language_format = "";
            string record_language = "";
            // The saved value wins only if the key exists and is non-empty; otherwise the system
            // language is used.
            if (VLSettingsController.SharedSettings.AppSettingsHashtable.ContainsKey(VLSettingsController.SettingsItem.Language) && (VLSettingsController.SharedSettings.AppSettingsHashtable[VLSettingsController.SettingsItem.Language].ToString() != "")) {
                record_language = VLSettingsController.SharedSettings.AppSettingsHashtable[VLSettingsController.SettingsItem.Language].ToString();
            } else {
                record_language = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            }
            
            AppKit.ICLanguageFormatConversion.TransformLanguageFormat(record_language, AppKit.ICLanguageFormatConversion.LanguageFormatType.App, out language_format);

            // Corrects the stored value only when the key already exists, and only in the
            // in-memory table; no save is requested here.
            if (VLSettingsController.SharedSettings.AppSettingsHashtable.ContainsKey(VLSettingsController.SettingsItem.Language) && (VLSettingsController.SharedSettings.AppSettingsHashtable[VLSettingsController.SettingsItem.Language].ToString() != language_format))
                VLSettingsController.SharedSettings.AppSettingsHashtable[VLSettingsController.SettingsItem.Language] = language_format;

			Properties.Resources.Culture = new CultureInfo(language_format);

		}
		
		/// <summary>
		/// Each call returns a new instance, but its members read the shared static ResourceManager
		/// and Culture, so all instances give the same strings.
		/// </summary>
		public Properties.Resources GetResourceInstance()
        {
            return new Properties.Resources();
        }
        
        private static System.Windows.Data.ObjectDataProvider objectDataProvider;
        /// <summary>
        /// Found once in the application resources and then cached, so this must first be read
        /// after those resources are loaded; FindResource throws if the key is absent.
        /// </summary>
        public static System.Windows.Data.ObjectDataProvider ResourceProvider {
            get {
                if(objectDataProvider == null) {
                    objectDataProvider = (System.Windows.Data.ObjectDataProvider)System.Windows.Application.Current.FindResource("Resources");
                }
                return objectDataProvider;
            }
        }
        
		/// <summary>
		/// Unsupported cultures are ignored without notice. Refresh makes the provider re-create
		/// its object so that bindings read the strings again in the new culture.
		/// </summary>
		public void ChangeCulture(CultureInfo culture)
		{
			if (SupportedCultures.Contains(culture))
			{
				Properties.Resources.Culture = culture;
 				ResourceProvider.Refresh();
			}
		}
	}
}
