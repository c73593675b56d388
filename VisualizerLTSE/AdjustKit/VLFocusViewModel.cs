/*
 * The focus panel of the side menu: the focus range and the single or continuous autofocus of
 * CCManualFocusControllerViewModel, initialized through InitializeManualFocusViewModel, plus the
 * Back button that hands a non-null parameter (the panel's controller) to PostBackEvent.
 */
using com.dormetro.windows.CamControl;
using com.dormetro.windows.MVVMKit;
using System.Windows.Input;

namespace com.dormetro.windows.VisualizerLTSE.AdjustKit
{
    public class VLFocusViewModel : CCManualFocusControllerViewModel
    {
        public ICommand BackClick { get; set; }

        public VLFocusViewModel()
        {
            BackClick = new ICRelayCommand(parameter => { if (parameter != null) PostBackEvent?.Invoke(parameter); });
        }

        public delegate void PostBackEventDelegate(object sender);
        public PostBackEventDelegate PostBackEvent;
    }
}
