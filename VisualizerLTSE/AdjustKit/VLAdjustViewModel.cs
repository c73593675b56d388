/*
 * Base of the view models of the Mirror, Rotate, Zoom, White balance and Resolution panels: the Back
 * command, which hands a non-null parameter (the panel's controller) to PostBackEvent, the camera
 * the panel was initialized with, and the change notice the bindings read.
 */
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.MVVMKit;
using System.ComponentModel;
using System.Windows.Input;

namespace com.dormetro.windows.VisualizerLTSE.AdjustKit
{
    public class VLAdjustViewModel : INotifyPropertyChanged
    {
        public ICommand BackClick { get; set; }

        public VLAdjustViewModel()
        {
            BackClick = new ICRelayCommand(BackAction);
        }

        protected ICCamera ActionCamera { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void BackAction(object parameter)
        {
            if (parameter != null)
            {
                if (PostBackEvent != null)
                {
                    PostBackEvent(parameter);
                }
            }
        }

        public delegate void PostBackEventDelegate(object sender);
        public PostBackEventDelegate PostBackEvent;
    }
}
