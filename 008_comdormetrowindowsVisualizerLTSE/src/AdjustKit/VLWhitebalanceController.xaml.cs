using com.dormetro.windows.VisualizerLTSE.CustomControlKit;

namespace com.dormetro.windows.VisualizerLTSE.AdjustKit
{
    /// <summary>
    /// Interaction logic for VLWhitebalanceController.xaml
    /// </summary>
    public partial class VLWhitebalanceController : VLActionMenuUserControl
    {
        public VLWhitebalanceController()
        {
            InitializeComponent();
        }
    }
}
