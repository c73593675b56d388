/*
 * Title-bar view model that turns button clicks into relay commands: it opens settings or about
 * through the shared main controller, minimises or closes the window passed as the command
 * parameter, and toggles full screen. The full-screen toggle flips IsFullScreenAction, sets the
 * button tooltip from the first merged resource dictionary, and raises a change notice. It then
 * either saves the window bounds and stretches the window over its current monitor, or puts the
 * saved bounds back. The saved bounds and currTitleView carry over between calls.
 */
using com.dormetro.windows.CustomElementKit;
using com.dormetro.windows.MVVMKit;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;

namespace com.dormetro.windows.VisualizerLTSE.MainWindowController
{
    public class VLTitleViewModel : INotifyPropertyChanged
    {
        public delegate void RequestHideMenuListDelegate(object sender);
        public RequestHideMenuListDelegate RequestHideMenuList =  null;

        public ICommand SettingsClick { get; set; }
        public ICommand AboutClick { get; set; }
        public ICommand MinimizeClick { get; set; }
        public ICommand FullScreenClick { get; set; }
        public ICommand CloseClick { get; set; }
        /// <summary>
        /// True while the window fills its monitor. The setter raises no notice, so
        /// FullScreenWindow raises PropertyChanged itself after flipping it.
        /// </summary>
        public bool IsFullScreenAction { get; set; } = false;

        /// <summary>
        /// Taken from the window template's "titleBar" part: by the main window once its template
        /// is applied, and again on each toggle. refreshTooltip dereferences it.
        /// </summary>
        public VLTitleView currTitleView = null;
        /// <summary>
        /// Bounds from before full screen was entered, in device-independent units. They stay zero
        /// until the first entry, which the restore branch checks.
        /// </summary>
        private double _lastWindowLeft = 0;
        private double _lastWindowTop = 0;

        private double _lastWindowWidth = 0;
        private double _lastwindowHeight = 0;

        /// <summary>
        /// Each command wraps a private handler that receives the binding's command parameter.
        /// </summary>
        public VLTitleViewModel()
        {
            SettingsClick = new ICRelayCommand(SettingsAction);
            AboutClick = new ICRelayCommand(AboutAction);
            MinimizeClick = new ICRelayCommand(MinimizeWindow);
            FullScreenClick = new ICRelayCommand(FullScreenWindow);
            CloseClick = new ICRelayCommand(CloseWindow);
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// A null parameter does nothing. Otherwise this view model and the parameter go to the
        /// shared controller.
        /// </summary>
        private void SettingsAction(object parameter)
        {
            if (parameter != null)
            {
                VLMainController.SharedController.SettingsAction(this, parameter, true);
            }
        }

        private void AboutAction(object parameter)
        {
            if (parameter != null)
            {
                VLMainController.SharedController.AboutAction(this, parameter, true);
            }
        }

        /// <summary>
        /// The parameter is cast to ICWindow, so any other type throws.
        /// </summary>
        private void MinimizeWindow(object parameter)
        {
            if (parameter != null)
            {
                ICWindow window = (ICWindow)parameter;
                window.WindowState = WindowState.Minimized;
            }
        }

        /// <summary>
        /// IsFullScreenAction picks which localised key is read from the first merged dictionary.
        /// </summary>
        public void refreshTooltip()
        {
            if (IsFullScreenAction)
            {
                currTitleView.FullScreenButton.ToolTip = Application.Current.Resources.MergedDictionaries[0]["lang_Exit_Full_Screen"].ToString();
            }
            else
            {
                currTitleView.FullScreenButton.ToolTip = Application.Current.Resources.MergedDictionaries[0]["lang_Full_Screen"].ToString();
            }
        }

        /// <summary>
        /// Expects a List&lt;object&gt; holding the window first and the VLMainInterface second. If
        /// either is absent, no state changes.
        /// </summary>
        private void FullScreenWindow(object parameter)
        {
            ICWindow window = null;
            VLMainInterface mainInterface = null;
            if (parameter != null && ((List<object>)parameter).Count > 0)
            {
                window = (ICWindow)((List<object>)parameter)[0];
                mainInterface = (VLMainInterface)((List<object>)parameter)[1];
            }
            if (window != null && mainInterface != null)
            {
                // Flipped first so the rest of the method acts on the new state.
                IsFullScreenAction = !IsFullScreenAction;

                currTitleView = (VLTitleView)window.Template.FindName("titleBar", window);
                if (IsFullScreenAction)
                {
                    currTitleView.FullScreenButton.ToolTip = Application.Current.Resources.MergedDictionaries[0]["lang_Exit_Full_Screen"].ToString();
                }
                else
                {
                    currTitleView.FullScreenButton.ToolTip = Application.Current.Resources.MergedDictionaries[0]["lang_Full_Screen"].ToString();
                }
                this.OnPropertyChanged("IsFullScreenAction");
                // Manual sizing keeps content sizing from overriding the Width and Height set
                // below.
                window.SizeToContent = SizeToContent.Manual;
                if (IsFullScreenAction)
                {
                    // Actual sizes are saved so the restore returns to what was on screen.
                    _lastWindowTop = window.Top;
                    _lastWindowLeft = window.Left;
                    _lastWindowWidth = window.ActualWidth;
                    _lastwindowHeight = window.ActualHeight;

                    // A maximised window keeps its maximised bounds, so it is made Normal before
                    // Left, Top, Width and Height are set.
                    if (window.WindowState == WindowState.Maximized)
                    {
                        window.WindowState = WindowState.Normal;
                    }
                    // M11 is device pixels per unit, left at 1 until the main window has loaded.
                    // At 150% scaling it is 1.5, so a 1920×1080 monitor becomes 1280×720 units.
                    // The X factor divides all four values.
                    double dpiFactorX = 1;
                    if (Application.Current.MainWindow != null && Application.Current.MainWindow.IsLoaded)
                    {
                        dpiFactorX = PresentationSource.FromVisual(window).CompositionTarget.TransformToDevice.M11;
                    }
                    // Screen.FromHandle picks the monitor holding most of the window. Its Bounds
                    // are in device pixels and cover the whole monitor, taskbar area included.
                    var screenLeft = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(window).Handle).Bounds.X / dpiFactorX;
                    var screenTop = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(window).Handle).Bounds.Y / dpiFactorX;
                    var screenWidth = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(window).Handle).Bounds.Width / dpiFactorX;
                    var screenHeight = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(window).Handle).Bounds.Height / dpiFactorX;
                    window.Left = screenLeft;
                    window.Top = screenTop;
                    window.Width = screenWidth;
                    window.Height = screenHeight;

                    // Blocks edge dragging while full screen; the restore branch allows it again.
                    window.ResizeMode = ResizeMode.NoResize;
                }
                else
                {
                    window.ResizeMode = ResizeMode.CanResize;
                    // Skipped when full screen was never entered, since the saved sizes are still
                    // zero.
                    if (_lastWindowWidth > 0 && _lastwindowHeight > 0)
                    {
                        (window as VLMainWindow).sizeChangeByClickFullScreen = true;
                        window.Left = _lastWindowLeft;
                        window.Top = _lastWindowTop;
                        window.Width = _lastWindowWidth;
                        window.Height = _lastwindowHeight;
                    }
                }
            }
        }

        /// <summary>
        /// Closes the ICWindow given as the parameter; a null parameter does nothing.
        /// </summary>
        private void CloseWindow(object parameter)
        {
            if (parameter != null)
            {
                ICWindow window = (ICWindow)parameter;
                window.Close();
            }
        }
    }
}
