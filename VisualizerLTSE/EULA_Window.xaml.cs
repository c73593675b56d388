using System.Windows;

namespace com.dormetro.windows.VisualizerLTSE
{
    /// <summary>
    /// Shows the license agreement; the answer goes to eula_result.
    /// </summary>
    public partial class EULA_Window : Window
    {
        public delegate void deleEULA_result(bool accept);
        public deleEULA_result eula_result;

        public EULA_Window()
        {
            InitializeComponent();
        }

        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            // The answer comes first, so the main window is open before this one closes.
            eula_result?.Invoke(true);
            Close();
        }

        private void DeclineButton_Click(object sender, RoutedEventArgs e)
        {
            eula_result?.Invoke(false);
        }
    }
}
