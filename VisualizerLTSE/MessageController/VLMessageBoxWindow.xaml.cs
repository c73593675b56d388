/*
 * Code-behind of the message box window; its constructor only loads the content defined in XAML.
 */
using System.Windows;

namespace com.dormetro.windows.VisualizerLTSE.MessageController
{
    /// <summary>
    /// VLMessageBoxWindow.xaml 的互動邏輯
    /// </summary>
    public partial class VLMessageBoxWindow : Window
    {
        public VLMessageBoxWindow()
        {
            InitializeComponent();
        }
    }
}
