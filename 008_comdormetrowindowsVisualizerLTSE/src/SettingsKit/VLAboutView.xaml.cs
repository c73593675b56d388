using System.Windows.Controls;

namespace com.dormetro.windows.VisualizerLTSE.SettingsKit
{
    /// <summary>
    /// Interaction logic for VLAboutView.xaml
    /// </summary>
    public partial class VLAboutView : UserControl
    {
        public VLAboutView()
        {
            InitializeComponent();
        }
    }
}
