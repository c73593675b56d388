/*
 * Code-behind for the zoom panel. It only loads the XAML and inherits the IsAction property from
 * VLActionMenuUserControl.
 */
using com.dormetro.windows.VisualizerLTSE.CustomControlKit;

namespace com.dormetro.windows.VisualizerLTSE.AdjustKit
{
    /// <summary>
    /// VLZoomController.xaml 的互動邏輯
    /// </summary>
    public partial class VLZoomController : VLActionMenuUserControl
    {
        public VLZoomController()
        {
            InitializeComponent();
        }
    }
}
