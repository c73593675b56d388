/*
 * Code-behind for the function interface. After the XAML loads, it points the FunctionViewModel
 * defined in that XAML back at this control through the view model's owner field.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.ImageKit;
using com.dormetro.windows.MVVMKit;
using com.dormetro.windows.ToolKit;
using System.Windows.Forms;
using com.dormetro.windows.VisualizerLTSE.CustomControlKit;
using com.dormetro.windows.VisualizerLTSE.SettingsKit;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Microsoft.Win32;
using System.Windows.Media.Animation;

namespace com.dormetro.windows.VisualizerLTSE.FunctionModeKit
{
    public partial class VLFunctionInterface : System.Windows.Controls.UserControl
    {
        public VLFunctionInterface()
        {
            InitializeComponent();
            // FunctionViewModel comes from the XAML loaded by InitializeComponent, so this
            // assignment must come after that call.
            FunctionViewModel.owner = this;
        }
    }
}
