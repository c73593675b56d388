/*
 * Binds the settings page to the shared settings table. Each property getter reads its item
 * straight from the table and converts it, whether the table holds a typed default or a string
 * loaded from the registry. Each setter goes through SaveSetting, which updates the table,
 * rewrites the registry and raises a change for all properties, so every binding re-reads. The
 * folder picker checks access to a folder before saving it as the path. The close command hands
 * control back to the main controller with the parent given at initialisation.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.Windows.Input;
using com.dormetro.windows.AppKit;
using com.dormetro.windows.FileKit;
using com.dormetro.windows.MVVMKit;
using com.dormetro.windows.ToolKit;
using com.dormetro.windows.VisualizerLTSE.MessageController;
using com.dormetro.windows.VisualizerLTSE.VLToolKit;

namespace com.dormetro.windows.VisualizerLTSE.SettingsKit
{
    /// <summary>
    /// Settings page view model: each change goes to the app settings and is saved at once.
    /// </summary>
    public class VLSettingsViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ICommand CustomDigitFileNameClick { get; set; }
        public ICommand FilePathClick { get; set; }
        public ICommand CloseClick { get; set; }

        /// <summary>
        /// The VLSettingsInterface that shows this model.
        /// </summary>
        public object owner;
        private object settingsParent;

        public VLSettingsViewModel()
        {
            // Only selects the Custom format, the same as setting IsCustomFileName to true.
            CustomDigitFileNameClick = new ICRelayCommand((parameter) => IsCustomFileName = true);
            FilePathClick = new ICRelayCommand(SelectFilePath);
            CloseClick = new ICRelayCommand(CloseAction);
        }

        /// <summary>
        /// Stores the parent that CloseAction passes back, and raises a change with a null name,
        /// which makes WPF re-read every bound property.
        /// </summary>
        public void InitializeSettingsViewModel(object sender, object parent)
        {
            settingsParent = parent;
            OnPropertyChanged(null);
        }

        private Hashtable Settings
        {
            get { return VLSettingsController.SharedSettings.AppSettingsHashtable; }
        }

        /// <summary>
        /// The order matters: the table is updated first because the save writes the whole table,
        /// and the null-name change comes last so bindings read the new value; this is also how the
        /// four file-name flags refresh one another.
        /// </summary>
        private void SaveSetting(VLSettingsController.SettingsItem item, object value)
        {
            Settings[item] = value;
            VLSettingsController.SharedSettings.RequestSaveAppSettings(this);
            OnPropertyChanged(null);
        }

        public string FilePath
        {
            get { return Settings[VLSettingsController.SettingsItem.FilePath].ToString(); }
            set { SaveSetting(VLSettingsController.SettingsItem.FilePath, value); }
        }

        /// <summary>
        /// True: a folder is asked for at each save; false: files go to FilePath.
        /// </summary>
        public bool FilePathAskStatus
        {
            // Convert.ToBoolean accepts both the bool default and the "True" or "False" text read
            // back from the registry.
            get { return Convert.ToBoolean(Settings[VLSettingsController.SettingsItem.FilePathAskStatus]); }
            set { SaveSetting(VLSettingsController.SettingsItem.FilePathAskStatus, value); }
        }

        public bool IsFilePathFixed
        {
            get { return !FilePathAskStatus; }
            // The inverse of FilePathAskStatus, for the other option of the pair; writing either
            // one saves the same item.
            set { FilePathAskStatus = !value; }
        }

        public VLSettingsController.FileNameFormat FileNameFormat
        {
            // Parsed by name, which works whether the table holds the enum default or a loaded
            // string such as "Date"; a name that is not a member throws.
            get { return (VLSettingsController.FileNameFormat)Enum.Parse(typeof(VLSettingsController.FileNameFormat), Settings[VLSettingsController.SettingsItem.FileNameFormat].ToString()); }
            set { SaveSetting(VLSettingsController.SettingsItem.FileNameFormat, value); }
        }

        public bool IsDefaultFileName
        {
            get { return FileNameFormat == VLSettingsController.FileNameFormat.Default; }
            // Only a true value acts: clearing an option does nothing, and choosing another option
            // sets the format, after which the null-name change clears this one.
            set { if (value) { FileNameFormat = VLSettingsController.FileNameFormat.Default; } }
        }

        public bool IsDateFileName
        {
            get { return FileNameFormat == VLSettingsController.FileNameFormat.Date; }
            set { if (value) { FileNameFormat = VLSettingsController.FileNameFormat.Date; } }
        }

        public bool IsCustomFileName
        {
            get { return FileNameFormat == VLSettingsController.FileNameFormat.Custom; }
            set { if (value) { FileNameFormat = VLSettingsController.FileNameFormat.Custom; } }
        }

        public bool IsAlwaysAskFileName
        {
            get { return FileNameFormat == VLSettingsController.FileNameFormat.AlwaysAsk; }
            set { if (value) { FileNameFormat = VLSettingsController.FileNameFormat.AlwaysAsk; } }
        }

        public string FileNameCustomed
        {
            // Empty by default; the name text is saved on every change of the bound value.
            get { return Settings[VLSettingsController.SettingsItem.FileNameCustomed].ToString(); }
            set { SaveSetting(VLSettingsController.SettingsItem.FileNameCustomed, value); }
        }

        public bool KeepCameraSettings
        {
            get { return Convert.ToBoolean(Settings[VLSettingsController.SettingsItem.KeepCameraSettings]); }
            set
            {
                SaveSetting(VLSettingsController.SettingsItem.KeepCameraSettings, value);
                // Only turning the option on posts the notification; turning it off just saves it.
                if (value) { NSNotificationCenter.defaultCenter.postNotification(VLMainController.Notification.KeepCameraSettingAction, this, null); }
            }
        }

        public bool SoundEffectFocus
        {
            get { return Convert.ToBoolean(Settings[VLSettingsController.SettingsItem.SoundEffectFocus]); }
            set { SaveSetting(VLSettingsController.SettingsItem.SoundEffectFocus, value); }
        }

        public bool SoundEffectSnapshot
        {
            get { return Convert.ToBoolean(Settings[VLSettingsController.SettingsItem.SoundEffectSnapshot]); }
            set { SaveSetting(VLSettingsController.SettingsItem.SoundEffectSnapshot, value); }
        }

        /// <summary>
        /// Takes a language tag of the page (en, zh-tw, ...), keeps it in the app's format and
        /// switches the interface culture to it.
        /// </summary>
        public string Language
        {
            get { return Settings[VLSettingsController.SettingsItem.Language].ToString(); }
            set
            {
                string language_format;
                // For example "zh_tw" becomes "zh-TW", "fr-CA" becomes "fr", and an unsupported
                // tag such as "pt" becomes "en"; the converted value, not the input, is saved and
                // used for the culture.
                ICLanguageFormatConversion.TransformLanguageFormat(value, ICLanguageFormatConversion.LanguageFormatType.App, out language_format);
                SaveSetting(VLSettingsController.SettingsItem.Language, language_format);
                VLCulturesController.SharedCultures.ChangeCulture(new CultureInfo(language_format));
            }
        }

        private void SelectFilePath(object parameter)
        {
            FolderBrowserDialog dialog = VLMainController.SharedController.FolderBrowserDialog;
            // The dialog object is shared through the main controller, so its start folder is
            // reset to the saved path before each show.
            dialog.SelectedPath = FilePath;
            // Cancel leaves the saved path unchanged.
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                bool isAccess;
                ICAccessPermission.CheckFilePathAccessPermission(dialog.SelectedPath, out isAccess);
                if (isAccess)
                {
                    // Goes through the property setter, so the new path is written to the registry
                    // at once.
                    FilePath = dialog.SelectedPath;
                }
                else
                {
                    // The title and the text are looked up by key in the first merged resource
                    // dictionary of the application.
                    Hashtable data = new Hashtable
                    {
                        { VLMainController.CommonString.MessageTitle, System.Windows.Application.Current.Resources.MergedDictionaries[0]["lang_Settings"].ToString() },
                        { VLMainController.CommonString.Message, System.Windows.Application.Current.Resources.MergedDictionaries[0]["lang_Folder_No_Access"].ToString() },
                        { VLMainController.CommonString.MessageMode, VLMessageBoxViewModel.MessageMode.Message }
                    };
                    VLMainController.SharedController.MessageAction(this, this, data);
                }
            }
        }

        private void CloseAction(object parameter)
        {
            // Passes false with the stored parent; if InitializeSettingsViewModel has not run,
            // that parent is null.
            VLMainController.SharedController.SettingsAction(this, settingsParent, false);
        }
    }
}
