using com.dormetro.windows.VisualizerLTSE.CustomControlKit;

namespace com.dormetro.windows.VisualizerLTSE.AdjustKit
{
    /// <summary>
    /// Interaction logic for VLRotateController.xaml
    /// </summary>
    public partial class VLRotateController : VLActionMenuUserControl
    {
        public VLRotateController()
        {
            InitializeComponent();
        }
    }
}
