using com.dormetro.windows.VisualizerLTSE.CustomControlKit;

namespace com.dormetro.windows.VisualizerLTSE.AdjustKit
{
    /// <summary>
    /// Interaction logic for VLZoomController.xaml
    /// </summary>
    public partial class VLZoomController : VLActionMenuUserControl
    {
        public VLZoomController()
        {
            InitializeComponent();
        }
    }
}
