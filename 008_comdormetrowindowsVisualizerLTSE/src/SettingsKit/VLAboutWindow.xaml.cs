using System.Windows;

namespace com.dormetro.windows.VisualizerLTSE.SettingsKit
{
    /// <summary>
    /// Interaction logic for VLAboutWindow.xaml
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
