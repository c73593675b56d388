/*
 * Code-behind of the exposure panel. The constructor loads the XAML, then points the view model's
 * PostPropertyChanged callback at ReceivePropertyChanged and gives the view model this panel as
 * its owner. After that, the view model's IsAction changes reach the panel's own IsAction.
 */
using System.Windows.Controls;
using com.dormetro.windows.VisualizerLTSE.CustomControlKit;

namespace com.dormetro.windows.VisualizerLTSE.AdjustKit
{
    /// <summary>
    /// Interaction logic for VLExposureController.xaml
    /// </summary>
    public partial class VLExposureController : VLActionMenuUserControl
    {
        public VLExposureController()
        {
            InitializeComponent();

            ExposureViewModel.PostPropertyChanged = new VLExposureViewModel.PostParentPropertyChangedDelegate(ReceivePropertyChanged);
            ExposureViewModel.owner = this;
        }

        private void ReceivePropertyChanged(object sender, string propertyName, object data)
        {
            if (sender == ExposureViewModel)
            {
                // Only reports from this panel's own view model pass. Only the IsAction name is
                // acted on. The update is queued on the control's dispatcher, so IsAction is set
                // on its thread whichever thread raised the change.
                this.Dispatcher.InvokeAsync(() =>
                {
                    switch (propertyName)
                    {
                        case "IsAction":
                            IsAction = (bool)data;
                            break;
                    }
                });
            }

        }

    }
}
