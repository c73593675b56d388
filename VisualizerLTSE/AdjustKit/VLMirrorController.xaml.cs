/*
 * Code-behind of the mirror panel, which only loads its XAML layout through InitializeComponent.
 */
using com.dormetro.windows.VisualizerLTSE.CustomControlKit;

namespace com.dormetro.windows.VisualizerLTSE.AdjustKit
{
    /// <summary>
    /// VLMirrorController.xaml 的互動邏輯
    /// </summary>
    public partial class VLMirrorController : VLActionMenuUserControl
    {
        public VLMirrorController()
        {
            InitializeComponent();
        }
    }
}
