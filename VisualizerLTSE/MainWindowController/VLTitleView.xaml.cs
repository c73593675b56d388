/*
 * Pairs a XAML-declared view with a constructor that only loads its markup.
 */
namespace com.dormetro.windows.VisualizerLTSE.MainWindowController
{
    /// <summary>
    /// VLTitleView.xaml 的互動邏輯
    /// </summary>
    public partial class VLTitleView
    {
        public VLTitleView()
        {
            // Without this call, none of the markup-declared elements exist.
            InitializeComponent();
        }
    }
}
