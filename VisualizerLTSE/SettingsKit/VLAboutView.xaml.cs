/*
 * Code-behind of the About view; the constructor only loads its XAML content, nothing else.
 */
using System.Windows.Controls;

namespace com.dormetro.windows.VisualizerLTSE.SettingsKit
{
    /// <summary>
    /// VLAboutView.xaml 的互動邏輯
    /// </summary>
    public partial class VLAboutView : UserControl
    {
        public VLAboutView()
        {
            InitializeComponent();
        }
    }
}
