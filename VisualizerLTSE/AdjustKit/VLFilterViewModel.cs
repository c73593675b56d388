/*
 * Applies image filters to the camera the panel was initialized with. InitializeFilterViewModel
 * records that camera and resets its filter to none only when a different non-null camera arrives,
 * so re-initializing with the same camera keeps its filter. FilterClick carries a target camera
 * and filter, while BackClick forwards a non-null parameter to PostBackEvent.
 */
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.MVVMKit;
using com.dormetro.windows.VisualizerLTSE.VLCameraKit;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace com.dormetro.windows.VisualizerLTSE.AdjustKit
{
    public class VLFilterViewModel : INotifyPropertyChanged
    {
        public ICommand BackClick { get; set; }
        public ICommand FilterClick { get; set; }

        public VLFilterViewModel()
        {
            BackClick = new ICRelayCommand(BackAction);
            FilterClick = new ICRelayCommand(SwitchFilter);
        }

        private ICCamera ActionCamera { get; set; }
        public void InitializeFilterViewModel(object sender, ICCamera camera)
        {
            if (sender == null)
            {
                throw new ArgumentNullException("sender");
            }

            if(ActionCamera != camera && camera != null)
            {
                camera.setFilter(ICCamera.FilterType.None);
            }

            ActionCamera = camera;
        }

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

        /// <summary>
        /// The parameter must be a List&lt;object&gt; with the camera at index 0 and a FilterType
        /// at index 1. The filter is set only when that camera is ActionCamera, so clicks meant for
        /// another camera do nothing.
        /// </summary>
        private void SwitchFilter(object parameter)
        {
            if (parameter != null)
            {
                var values = parameter as List<object>;
                var camera = values[0] as ICCamera;
                var filterType = (ICCamera.FilterType)values[1];
                if(ActionCamera == camera)
                     ActionCamera.setFilter(filterType);
            }
        }

        public delegate void PostBackEventDelegate(object sender);
        public PostBackEventDelegate PostBackEvent; 
    }
}
