/*
 * Code-behind for a settings user control. It builds a file-name preview from two strings in the
 * first merged resource dictionary. It passes language choices to two callbacks that the host
 * assigns, and it shows the stored file sequence number padded to five digits. The constructor
 * gives the view model a back-reference to this control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using com.dormetro.windows.CustomElementKit;

namespace com.dormetro.windows.VisualizerLTSE.SettingsKit
{
    /// <summary>
    /// Interaction logic for VLSettingsInterface.xaml
    /// </summary>
    public partial class VLSettingsInterface : UserControl
    {
        public delegate void deleSetLanguage(string lang);
        public deleSetLanguage setLanguage;
        public delegate void deleReFreshPosition();
        public deleReFreshPosition reFreshPosition;
        public VLSettingsInterface()
        {
            InitializeComponent();

            // The strings come from MergedDictionaries[0], so the language strings must be the
            // first merged dictionary.
            this.pre_filename.Content = Application.Current.Resources.MergedDictionaries[0]["lang_YYYY-MM-DD"].ToString()
                       + "_" + Application.Current.Resources.MergedDictionaries[0]["lang_5digit"].ToString();

            this.SettingsViewModel.owner = this;


        }

        private void CustomFileNameTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.SettingsViewModel.CustomDigitFileNameClick.CanExecute(null))
            {
                this.SettingsViewModel.CustomDigitFileNameClick.Execute(null);
            }
        }

        private void LanguageSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string lang = ((ComboBoxItem)this.languageSelection.SelectedItem).Tag.ToString();

            if (null != setLanguage)
            {
                // Both callbacks run only when setLanguage is set, with the selected item's Tag as
                // the language code.
                setLanguage(lang);
                reFreshPosition();
            }
            // The preview is rebuilt after setLanguage has run, so it shows the newly loaded
            // language's strings.
            this.pre_filename.Content = Application.Current.Resources.MergedDictionaries[0]["lang_YYYY-MM-DD"].ToString()
                       + "_" + Application.Current.Resources.MergedDictionaries[0]["lang_5digit"].ToString();
        }

        /// <summary>
        /// Selects the first item whose Tag matches lang; if nothing matches, the selection is left
        /// unchanged.
        /// </summary>
        public void languageSetCur(string lang)
        {
            for (int i = 0; i < this.languageSelection.Items.Count; i++)
            {
                if (((ComboBoxItem)this.languageSelection.Items[i]).Tag.ToString() == lang)
                {
                    ((ComboBoxItem)this.languageSelection.Items[i]).IsSelected = true;
                    return;
                }
            }
        }

        public void refreshFileSequenceNum()
        {
            int fileSN = 1;
            try
            {
                fileSN = Convert.ToInt32(VLSettingsController.SharedSettings.AppSettingsHashtable[VLSettingsController.SettingsItem.FileSN]);
            }
            catch (Exception)
            {
                // A stored value that Convert.ToInt32 cannot parse is reset to 0 in the shared
                // settings, so the box shows 00000.
                VLSettingsController.SharedSettings.AppSettingsHashtable[VLSettingsController.SettingsItem.FileSN] = 0;
                fileSN = Convert.ToInt32(VLSettingsController.SharedSettings.AppSettingsHashtable[VLSettingsController.SettingsItem.FileSN]);
            }
            // For example, 42 becomes "00042"; numbers with more than five digits are shown
            // without padding.
            this.CustomFileNameSequenceNum.Text = string.Format("{0}", fileSN).PadLeft(5, '0');
        }
    }
}
