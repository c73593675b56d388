using System.Windows;

namespace com.dormetro.windows.VisualizerLTSE.MessageController
{
    /// <summary>
    /// Interaction logic for VLMessageBoxWindow.xaml
    /// </summary>
    public partial class VLMessageBoxWindow : Window
    {
        public VLMessageBoxWindow()
        {
            InitializeComponent();
        }
    }
}
