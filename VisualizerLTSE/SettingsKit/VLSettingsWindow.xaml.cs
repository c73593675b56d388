/*
 * Hosts the settings interface and wires its two callbacks: language changes go to SetLanguage,
 * and repositioning goes to the main controller.
 */
using System.Windows;
using com.dormetro.windows.VisualizerLTSE.MainWindowController;

namespace com.dormetro.windows.VisualizerLTSE.SettingsKit
{
    /// <summary>
    /// VLSettingsWindow.xaml 的互動邏輯
    /// </summary>
    public partial class VLSettingsWindow : Window
    {
        public VLSettingsWindow()
        {
            InitializeComponent();

            this.SettingsInterface.setLanguage = new VLSettingsInterface.deleSetLanguage(SetLanguage);
            this.SettingsInterface.reFreshPosition = new VLSettingsInterface.deleReFreshPosition(VLMainController.SharedController.rePositionSettingPage);
        }

        /// <summary>
        /// Relocalises every main window and keeps the choice.
        /// </summary>
        private void SetLanguage(string lang)
        {
            foreach (VLMainWindow window in VLMainController.SharedController.ActionWindows)
            {
                // Every open main window receives the tag as given, before any conversion.
                window.MainInterface.SetLanguageDictionary(lang);
            }
            // Runs after the windows are relocalised; the setter converts the tag, saves it and
            // switches the culture.
            this.SettingsInterface.SettingsViewModel.Language = lang;
        }
    }
}
