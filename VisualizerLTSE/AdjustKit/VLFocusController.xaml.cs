/*
 * Code-behind for the focus panel; the constructor loads the markup, which sets a VLFocusViewModel
 * as data context and holds a back button.
 */
using System.Windows;
using System.Windows.Controls;

namespace com.dormetro.windows.VisualizerLTSE.AdjustKit
{
    /// <summary>
    /// VLFocusController.xaml 的互動邏輯
    /// </summary>
    public partial class VLFocusController : UserControl
    {
        public VLFocusController()
        {
            InitializeComponent();
        }
    }
}
