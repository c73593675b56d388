/*
 * Window hosting the About view; once its XAML has loaded, it hands itself to the view model as
 * owner.
 */
using System.Windows;

namespace com.dormetro.windows.VisualizerLTSE.SettingsKit
{
    /// <summary>
    /// VLAboutWindow.xaml 的互動邏輯
    /// </summary>
    public partial class VLAboutWindow : Window
    {
        public VLAboutWindow()
        {
            InitializeComponent();

            this.aboutView.AboutViewModel.owner = this;
        }
    }
}
