using com.dormetro.windows.CameraKit;
using com.dormetro.windows.CustomElementKit;
using com.dormetro.windows.ToolKit;
using com.dormetro.windows.VisualizerLTSE.AdjustKit;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace com.dormetro.windows.VisualizerLTSE.MainWindowController
{
    /// <summary>
    /// Main window: the title bar is the template part "titleBar", the content is the main interface.
    /// </summary>
    public partial class VLMainWindow : ICWindow
    {
        public static NLog.Logger myNLog;
        public static string app_name = ProjectInfo.prjName;

        /// <summary>
        /// Set by the title bar when it puts back the bounds from before full screen.
        /// </summary>
        public bool sizeChangeByClickFullScreen = false;

        /// <summary>
        /// Read by the main controller's timer thread; worked out in WindowActiveStatus.
        /// </summary>
        public bool IsPreventSystemSleep { get; private set; }

        /// <summary>
        /// View model of the title bar part, set once the template is applied.
        /// </summary>
        public VLTitleViewModel TitleViewModel { get; private set; }

        private ICCamera ActionCamera { get; set; }
        private bool isMinimized = false;

        public VLMainWindow()
        {
            InitializeComponent();
            // The single-instance handler activates Application.MainWindow, which would otherwise be the EULA window.
            Application.Current.MainWindow = this;
            Title = app_name;
            StateChanged += (sender, e) => { isMinimized = WindowState == WindowState.Minimized; };
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            VLTitleView titleBar = Template.FindName("titleBar", this) as VLTitleView;
            TitleViewModel = titleBar.TitleViewModel;
            TitleViewModel.currTitleView = titleBar;
            titleBar.FullScreenButton.CommandParameter = new List<object> { this, MainInterface };
            titleBar.MouseLeftButtonDown += TitleBar_MouseLeftButtonDown;
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ResizeMode != ResizeMode.NoResize)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Called by the main controller's timer, not on the UI thread.
        /// </summary>
        public void WindowActiveStatus(object sender)
        {
            IsPreventSystemSleep = ActionCamera != null && !isMinimized;
        }

        /// <summary>
        /// Hands the chosen camera (null when none is left) to the panels and the function bar.
        /// The device view model is the sender, because the panels refuse a null sender.
        /// </summary>
        public void InitializeInterface(VLDeviceViewModel deviceViewModel, ICCamera camera)
        {
            ActionCamera = camera;

            VLMenuView menuView = MainInterface.MenuView;
            menuView.MirrorController.MirrorViewModel.InitializeMirrorViewModel(deviceViewModel, camera);
            menuView.RotateController.RotateViewModel.InitializeRotateViewModel(deviceViewModel, camera);
            menuView.ZoomController.ZoomViewModel.InitializeZoomViewModel(deviceViewModel, camera);
            menuView.ExposureController.ExposureViewModel.InitializeExposureViewModel(deviceViewModel, camera);
            menuView.WhitebalanceController.WhitebalanceViewModel.InitializeWhitebalanceViewModel(deviceViewModel, camera);
            menuView.FocusController.FocusViewModel.InitializeManualFocusViewModel(camera);
            menuView.FilterController.FilterViewModel.InitializeFilterViewModel(deviceViewModel, camera);
            menuView.FilterController.makingFilterList(deviceViewModel, camera);

            MainInterface.FunctionInterface.FunctionViewModel.InitializeFunctionViewModel(deviceViewModel, camera);
            MainInterface.InitializeFunctionModes();

            if (camera != null)
            {
                NSNotificationCenter.defaultCenter.postNotification("initZoom", this, null);
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // No closing while a recording is being prepared or made.
            e.Cancel = MainInterface.FunctionInterface.FunctionViewModel.IsLockClose;
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            VLMainController.SharedController.UpdateActionWindowInfo(this);
        }
    }
}
