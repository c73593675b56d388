/*
 * Code-behind of the white balance panel, which only loads its XAML layout through
 * InitializeComponent.
 */
using com.dormetro.windows.VisualizerLTSE.CustomControlKit;

namespace com.dormetro.windows.VisualizerLTSE.AdjustKit
{
    /// <summary>
    /// VLWhitebalanceController.xaml 的互動邏輯
    /// </summary>
    public partial class VLWhitebalanceController : VLActionMenuUserControl
    {
        public VLWhitebalanceController()
        {
            InitializeComponent();
        }
    }
}
