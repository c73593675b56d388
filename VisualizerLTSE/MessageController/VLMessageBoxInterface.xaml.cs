/*
 * Code-behind for the message box. It copies the PasswordBox text into the view model on every
 * change, because PasswordBox.Password cannot be data-bound.
 */
using System.Windows;
using System.Windows.Controls;

namespace com.dormetro.windows.VisualizerLTSE.MessageController
{
    /// <summary>
    /// VLMessageBoxInterface.xaml 的互動邏輯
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
