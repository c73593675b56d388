/*
 * Code-behind of the rotate panel, which only loads its XAML layout through InitializeComponent.
 */
using com.dormetro.windows.VisualizerLTSE.CustomControlKit;

namespace com.dormetro.windows.VisualizerLTSE.AdjustKit
{
    /// <summary>
    /// VLRotateController.xaml 的互動邏輯
    /// </summary>
    public partial class VLRotateController : VLActionMenuUserControl
    {
        public VLRotateController()
        {
            InitializeComponent();
        }
    }
}
