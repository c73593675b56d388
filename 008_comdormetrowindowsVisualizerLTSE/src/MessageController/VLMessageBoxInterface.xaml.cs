using System.Windows;
using System.Windows.Controls;

namespace com.dormetro.windows.VisualizerLTSE.MessageController
{
    /// <summary>
    /// Interaction logic for VLMessageBoxInterface.xaml
    /// </summary>
    public partial class VLMessageBoxInterface : UserControl
    {
        public VLMessageBoxInterface()
        {
            InitializeComponent();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.MessageBoxViewModel.Password = this.PasswordBox.Password;
        }
    }
}
