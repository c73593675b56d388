using com.dormetro.windows.VisualizerLTSE.CustomControlKit;

namespace com.dormetro.windows.VisualizerLTSE.AdjustKit
{
    /// <summary>
    /// Interaction logic for VLMirrorController.xaml
    /// </summary>
    public partial class VLMirrorController : VLActionMenuUserControl
    {
        public VLMirrorController()
        {
            InitializeComponent();
        }
    }
}
