/*
 * Runs the Visualizer's windows from one shared controller, created on first access. It opens the
 * main window, starts camera monitoring and tracks the open main, settings and about windows. It
 * also shows message boxes centred over a parent window. An InitializeInterface notification loads
 * the reported camera's settings and refreshes the first main window, then starts a two-second
 * timer that restores the auto-exposure toggle; an "initZoom" notification applies the saved zoom.
 * A timer running about sixty times a second polls each main window and, every ten seconds, tells
 * ICSystemObserver whether any window asks to keep the system awake. Settings, about and message
 * windows disable their parent while open, and UpdateActionWindowInfo stops the timer and camera
 * monitoring and shuts the application down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;

using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Forms;

using Drawing = System.Drawing;

using com.dormetro.windows.CameraKit;
using com.dormetro.windows.ToolKit;
using com.dormetro.windows.SystemKit;
using com.dormetro.windows.CustomElementKit;
using com.dormetro.windows.VICameraProxyKit;
using com.dormetro.windows.VisualizerLTSE.MessageController;
using com.dormetro.windows.VisualizerLTSE;
using com.dormetro.windows.VisualizerLTSE.MainWindowController;
using com.dormetro.windows.VisualizerLTSE.AdjustKit;
using com.dormetro.windows.VisualizerLTSE.VLCameraKit;
using com.dormetro.windows.VisualizerLTSE.SettingsKit;

namespace com.dormetro.windows.VisualizerLTSE
{
    /// <summary>
    /// ViewController for the Visualizer, which controls all the UI and functions. 
    /// </summary>
    public class VLMainController
    {
        /// <summary>
        /// Backing field for SharedController; it is set once on first access and never cleared.
        /// </summary>
        private static VLMainController _controller = null;
        /// <summary>
        /// Receives the reported camera's auto-exposure state from getAutoExposure in
        /// InitializeInterface.
        /// </summary>
        private bool m_device_autoEV;
        /// <summary>
        /// Camera from the latest InitializeInterface notification that carried user info;
        /// RollBackEV_lockStatus_Tick looks up its kept settings, and it is null when that
        /// notification had no usable camera.
        /// </summary>
        private ICCamera nowUsingCamera = null;
        /// <summary>
        /// Main window the settings window was centred over; RePosiTimer_Tick casts it back to
        /// VLMainWindow to recentre the settings window.
        /// </summary>
        private object settingPageParent = null;
        /// <summary>
        /// Replaced on each rePositionSettingPage call; its tick handler stops it after the first
        /// run.
        /// </summary>
        private DispatcherTimer rePosiTimer;
        /// <summary>
        /// Latest message box; each MessageAction call replaces it with a new window.
        /// </summary>
        private VLMessageBoxWindow messageWindow;
        private FolderBrowserDialog dialog;

        /// <summary>
        /// Main Controller of Visualizer
        /// </summary>
        public static VLMainController SharedController
        {
            get
            {
                // The first access runs the constructor, which registers the notification
                // observers and starts the observer timer; every later access returns that same
                // instance.
                if (_controller == null)
                {
                    _controller = new VLMainController();
                }
                return _controller;
            }
        }

        /// <summary>
        /// Minimum resolution of width that Visualizer need.
        /// </summary>
        public int MinimumFormatWidth { get { return 1024; } }

        /// <summary>
        /// Minimum resolution of height that Visualizer need.
        /// </summary>
        public int MinimumFormatHeight { get { return 768; } }

        /// <summary>
        /// Open main windows. Index 0 supplies the dispatcher, owner and menu views used throughout
        /// this class, so most handlers need at least one entry.
        /// </summary>
        public List<VLMainWindow> ActionWindows { get; private set; } = new List<VLMainWindow>();
        /// <summary>
        /// Holds at most one settings window: SettingsAction creates one only when the list is
        /// empty and always works on index 0.
        /// </summary>
        public List<VLSettingsWindow> ActionSettingsWindow { get; private set; } = new List<VLSettingsWindow>();
        /// <summary>
        /// Holds at most one About window, kept the same way as the settings window.
        /// </summary>
        public List<VLAboutWindow> ActionAboutWindow { get; private set; } = new List<VLAboutWindow>();

        /// <summary>
        /// An interval of 1000/60 ms (about 16.7 ms) gives roughly sixty Elapsed events a second,
        /// raised on thread-pool threads because no SynchronizingObject is set.
        /// </summary>
        private readonly System.Timers.Timer _systemObserverTimer = new System.Timers.Timer(1000.0 / 60);

        /// <summary>
        /// Next moment at which sleep prevention is re-evaluated: one second after construction,
        /// then ten seconds after each evaluation.
        /// </summary>
        private DateTime SetThreadExecutionTime { get; set; }

        /// <summary>
        /// Set-up the main controller resource.
        /// </summary>
        public VLMainController()
        {
            // The finalizer removes this same registration.
            NSNotificationCenter.defaultCenter.addNotificationObserver(Notification.InitializeInterface, InitializeInterface);

            _systemObserverTimer.Elapsed += SystemObserverTimer_Elapsed;
            _systemObserverTimer.Start();

            // Delays the first sleep-prevention update by one second after start-up.
            SetThreadExecutionTime = DateTime.Now + TimeSpan.FromSeconds(1);

            // The "initZoom" handler applies the zoom ratio stored in the app settings to the
            // first main window.
            NSNotificationCenter.defaultCenter.addNotificationObserver("initZoom", initZoom);
        }

        /// <summary>
        /// To Check the device activity.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SystemObserverTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // With no main window the tick does nothing, including the sleep update.
            if (ActionWindows.Count > 0)
            {
                bool isPreventSleep = false;
                for (int i = 0; i < ActionWindows.Count; i++)
                {
                    // Every window is polled on every tick, independent of the ten-second sleep
                    // schedule.
                    ActionWindows[i].WindowActiveStatus(this);

                    // Once the flag turns true it is never re-tested, so the result is true if any
                    // window asks; windows reporting false, true, false give true.
                    if (DateTime.Now >= SetThreadExecutionTime && !isPreventSleep)
                    {
                        isPreventSleep = ActionWindows.Count > 0 && ActionWindows[i].IsPreventSystemSleep;
                    }
                }
                
                // With the start value of one second, updates happen at about 1 s, 11 s, 21 s and
                // so on after construction.
                if (DateTime.Now >= SetThreadExecutionTime)
                {
                    ICSystemObserver.PreventSystemSleep(isPreventSleep);
                    SetThreadExecutionTime = DateTime.Now + TimeSpan.FromSeconds(10);
                }
            }
        }

        /// <summary>
        /// MessageType to identify the action among visualizers module.
        /// </summary>
        public enum MessageType
        {
            /// <summary>
            /// Empty action.
            /// </summary>
            None = 0,

            /// <summary>
            /// Display message for save file.
            /// </summary>
            SaveFile = 1,

            /// <summary>
            /// Display message for display all motion.
            /// </summary>
            MessageBox = 2
        }

        /// <summary>
        /// Notification  among visualizers module provided inside.
        /// </summary>
        public abstract class Notification
        {
            /// <summary>
            /// A notification about initialize interface.
            /// </summary>
            public const string InitializeInterface = "InitializeInterface";

            /// <summary>
            /// A notification about keeping camera setting.
            /// </summary>
            public const string KeepCameraSettingAction = "KeepCameraSettingAction";

            /// <summary>
            /// A notification about recording information.
            /// </summary>
            public const string RecordMessageFeedback = "RecordMessageFeedback";

            /// <summary>
            /// A notification about reporting current function status.
            /// </summary>
            public const string FunctionActionStatus = "FunctionActionStatus";

            /// <summary>
            /// A notification about calling reset action.
            /// </summary>
            public const string FunctionEndPrepare = "FunctionEndPrepare";

            /// <summary>
            /// A notification about function flush action.
            /// </summary>
            public const string FunctionInfo = "FunctionInfo";

            /// <summary>
            /// A notification about account action.
            /// </summary>
            public const string UserAccountAccess = "UserAccountAccess";
        }

        /// <summary>
        /// CommonString identifies common string for users who needs to call among visualizers module.
        /// </summary>
        public abstract class CommonString
        {
            /// <summary>
            /// Message Mode
            /// </summary>
            public const string MessageMode = "MessageMode";

            /// <summary>
            /// Message Title
            /// </summary>
            public const string MessageTitle = "MessageTitle";
            
            /// <summary>
            /// Display Message
            /// </summary>
            public const string Message = "Message";

            /// <summary>
            /// IsAction
            /// </summary>
            public const string IsAction = "IsAction";

            /// <summary>
            /// Device
            /// </summary>
            public const string Device = "Device";
        }

        #region --- StartApplication ---

        /// <summary>
        /// Start Visualizer. Display main interface and control procedures.
        /// </summary>
        public void StartApplication()
        {
            VLMainWindow window = new VLMainWindow();
            window.Show();
            // The window is added after Show; InitializeInterface ignores notifications while
            // ActionWindows is empty.
            ActionWindows.Add(window);

            // Monitoring begins only after the main window is registered.
            VICameraProxy.SharedProxy.StartMonitor(false, true, true);
        }

        /// <summary>
        /// Update UI with new main interface and reset.
        /// </summary>
        /// <param name="sender"></param>
        public void UpdateActionWindowInfo(object sender)
        {
            // sender must be a VLMainWindow: with any open windows, the cast inside the loop
            // throws for another type.
            if (ActionWindows.Count > 0)
            {
                for (int i = 0; i < ActionWindows.Count; ++i)
                {
                    if (ActionWindows[i] == (VLMainWindow)sender)
                    {
                        // The window's stream observer is detached before the entry leaves the
                        // list.
                        ActionWindows[i].MainInterface.StreamController.RemoveStreamObserver(sender, null);
                        ActionWindows.RemoveAt(i);
                        // Stops at the first match, so at most one entry is removed.
                        break;
                    }
                }
            }

            // Stopping and disposing the timer ends Elapsed ticks that would otherwise keep
            // touching windows during shutdown.
            if (_systemObserverTimer != null)
            {
                if (_systemObserverTimer.Enabled) { _systemObserverTimer.Stop(); }
                _systemObserverTimer?.Dispose();
            }

            ICCamerasManager.sharedManager.stopMonitor();

            // The application shuts down even when other main windows remain in the list;
            // Environment.Exit then ends the process with the current ExitCode.
            System.Windows.Application.Current.Shutdown();
            Environment.Exit(Environment.ExitCode);
        }
        
        /// <summary>
        /// The static reference held by SharedController keeps the shared instance reachable, so
        /// its finalizer cannot run while that reference stands.
        /// </summary>
        ~VLMainController()
        {   // Remove GC default observers.
            NSNotificationCenter.defaultCenter.removeNotificationObserver(Notification.InitializeInterface, InitializeInterface);
        }

        /// <summary>
        /// Extra simple method for UI updated. Receiving event from VisualizerIT when there are camera registered event.
        /// </summary>
        /// <param name="notificationName">Name of event.</param>
        /// <param name="sender">Who send the event.</param>
        /// <param name="userInfo"></param>
        private void InitializeInterface(string notificationName, object sender, object userInfo)
        {
            // Notifications without user info, or arriving before any main window exists, are
            // ignored; the user info is read as a Hashtable with a "Camera" entry.
            if (userInfo != null && ActionWindows.Count > 0)
            {
                Hashtable data = userInfo as Hashtable;


                // A missing or non-ICCamera entry gives null, which still overwrites
                // nowUsingCamera.
                ICCamera camera = data["Camera"] as ICCamera;
                nowUsingCamera = camera;

                if (camera != null)
                {
                    // The camera's kept settings and auto-exposure state are read before the UI
                    // refresh below.
                    VLCameraSettingsController.SharedCameraSettings.LoadCameraSettings(sender, camera);
                    camera.getAutoExposure(out m_device_autoEV);
                }

                // Refreshed UI
                ActionWindows[0].Dispatcher.Invoke(new Action(() =>
                {
                    // Every path through the body ends in break, so only ActionWindows[0] is
                    // refreshed even when several main windows are open.
                    for (int i = 0; i < ActionWindows.Count; ++i)
                    {
                        ActionWindows[i].InitializeInterface(ActionWindows[i].MainInterface.MenuView.DeviceController.DeviceViewModel, camera);
                        ActionWindows[i].MainInterface.MenuView.ResolutionController.InitializeResolution(sender, camera);
                        if (camera != null) { ActionWindows[i].MainInterface.MenuView.MenuViewModel.InitializeMenuViewModel(sender, camera, true); }
                        // A network camera gets a stream observer only while it reports a
                        // logged-in status; any other camera always gets one.
                        if (camera is ICNetCamera) { if ((camera as ICNetCamera).isLoginStatus) { ActionWindows[i].MainInterface.StreamController.addStreamObserver(ActionWindows[i], camera); } }
                        else { ActionWindows[i].MainInterface.StreamController.addStreamObserver(ActionWindows[i], camera); }
                        ActionWindows[i].MainInterface.MenuView.MenuViewModel.refreshVisibleItemOfMenu();

                        // When the device view model sent the notification with a camera, the menu
                        // switches to the device button and the sort-panel check is skipped.
                        if (sender is VLDeviceViewModel && camera != null)
                        {
                            ActionWindows[i].MainInterface.MenuView.MenuViewModel.SwitchMenu(ActionWindows[i].MainInterface.MenuView.DeviceButton);
                            break;
                        }
                        // A collapsed sort panel triggers ReceiveBackEvent with a null argument
                        // before the menu items are refreshed again.
                        if (ActionWindows[i].MainInterface.MenuView.mySortPanel.Visibility == Visibility.Collapsed)
                        {
                            ActionWindows[i].MainInterface.MenuView.ReceiveBackEvent(null);
                        }
                        ActionWindows[i].MainInterface.MenuView.MenuViewModel.refreshVisibleItemOfMenu();
                        break;
                    }
                    // Created inside the dispatcher call, so the timer ticks on the UI thread two
                    // seconds later; each notification creates its own timer.
                    DispatcherTimer rollBackEVtimer = new DispatcherTimer();
                    rollBackEVtimer.Tick += RollBackEV_lockStatus_Tick;
                    rollBackEVtimer.Interval = new TimeSpan(0, 0, 0, 2);
                    rollBackEVtimer.Start();
                }));
            }
        }

        private void RollBackEV_lockStatus_Tick(object sender, EventArgs e)
        {
            try
            {
                DispatcherTimer rollBackEVtimer = (sender as DispatcherTimer);
                // Stopping at once makes each timer fire a single time.
                rollBackEVtimer.Stop();
                ActionWindows[0].Dispatcher.Invoke(new Action(() =>
                {
                    // If auto-exposure is kept for the current camera, the stored value is
                    // converted with Convert.ToBoolean and shown; otherwise the toggle is set to
                    // auto.
                    if (VLCameraSettingsController.SharedCameraSettings.IsKeepedCameraItem(nowUsingCamera, VLCameraSettingsController.CameraSettingsItem.AutoExposure))
                    {
                        bool result = Convert.ToBoolean(VLCameraSettingsController.SharedCameraSettings.CameraSettingsGroup[nowUsingCamera][VLCameraSettingsController.CameraSettingsItem.AutoExposure]);
                        ActionWindows[0].MainInterface.MenuView.ExposureController.ExposureViewModel.IsAutoExposure = result;
                        ActionWindows[0].MainInterface.MenuView.ExposureController.ExposureViewModel.refreshTooltip();
                    }
                    else
                    {
                        ActionWindows[0].MainInterface.MenuView.ExposureController.ExposureViewModel.IsAutoExposure = true;
                        ActionWindows[0].MainInterface.MenuView.ExposureController.ExposureViewModel.refreshTooltip();
                    }
                }));
            }
            catch (Exception)
            {
            }

        }

        private void initZoom(string notificationName, object sender, object userInfo)
        {
            try
            {
                // A missing or non-numeric zoom setting, or no main window, throws into the empty
                // catch below and leaves the zoom unchanged.
                double d_zoom = Convert.ToDouble(VLSettingsController.SharedSettings.AppSettingsHashtable[VLSettingsController.SettingsItem.Zoom]);
                ActionWindows[0].MainInterface.MenuView.ZoomController.ZoomViewModel.setZoomRatio(d_zoom);
            }
            catch (Exception)
            {
            }
        }
        #endregion



        #region --- Settings ---


        /// <summary>
        /// Open/Close Settings page, while user click on it.
        /// </summary>
        /// <param name="sender">who invoke the method.</param>
        /// <param name="parent">parent object for motion.</param>
        /// <param name="data">show/hide settings page.</param>
        public void SettingsAction(object sender, object parent, object data)
        {
            // A settings window is created only when none is open, so repeated calls reuse the
            // existing one.
            if (ActionSettingsWindow.Count <= 0)
            {
                VLSettingsWindow settingWindow = new VLSettingsWindow();

                //set up file order for output bmp
                settingWindow.SettingsInterface.refreshFileSequenceNum();

                // Show runs before positioning because ActualWidth is only set once WPF has laid
                // the window out.
                settingWindow.Show();
                if (parent != null && parent is VLMainWindow)
                {
                    VLMainWindow window = parent as VLMainWindow;
                    // Kept so RePosiTimer_Tick can recentre against the same window later.
                    settingPageParent = window;
                    // Centres horizontally over the parent: with the parent at Left 100 and 1200
                    // wide and the settings window 800 wide, Left = 100 + (1200 - 800) / 2 = 300.
                    settingWindow.Left = window.Left + ((window.ActualWidth - settingWindow.ActualWidth) / 2);
                    settingWindow.Top = window.Top;
                    settingWindow.Topmost = true;
                }
                // The current language dictionary is applied to the new settings page.
                string langDic = VLMainInterface.GetLanguageDictionary();
                settingWindow.SettingsInterface.languageSetCur(langDic);
                ActionSettingsWindow.Add(settingWindow);
            }
            // When parent is set, data must be a bool: true shows the page and disables the
            // parent, false closes it and re-enables the parent. A false call with no window open
            // creates one and closes it straight away.
            if(ActionSettingsWindow.Count > 0 && parent != null)
            {
                ActionSettingsWindow[0].SettingsInterface.SettingsViewModel.InitializeSettingsViewModel(this, parent);
                (parent as UIElement).IsEnabled = !(bool)data;
                if (!(bool)data) 
                {
                    ActionSettingsWindow[0].Close();
                    ActionSettingsWindow.RemoveAt(0);
                }
            }
        }
        public void rePositionSettingPage()
        {
            // Blocks the calling thread for one second before the recentre timer starts.
            Thread.Sleep(1000);
            rePosiTimer = new DispatcherTimer();
            rePosiTimer.Tick += RePosiTimer_Tick;
            // The 200 ms timer belongs to the calling thread's dispatcher and is stopped after its
            // first tick.
            rePosiTimer.Interval = new TimeSpan(0, 0, 0, 0, 200); 
            rePosiTimer.Start();
        }

        private void RePosiTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Recentres the settings window over settingPageParent the same way SettingsAction
                // first placed it.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => {
                    if (ActionSettingsWindow.Count > 0)
                    {
                        ActionSettingsWindow[0].Left = (settingPageParent as VLMainWindow).Left + (((settingPageParent as VLMainWindow).ActualWidth - ActionSettingsWindow[0].ActualWidth) / 2);
                        ActionSettingsWindow[0].Top = (settingPageParent as VLMainWindow).Top;
                    }
                }));
            }
            catch (Exception)
            {
            }
            // The timer stops after one attempt, whether or not recentring threw.
            rePosiTimer.Stop(); 
        }

        #endregion

        #region --- About ---

        /// <summary>
        /// Open/Close About page.
        /// </summary>
        /// <param name="sender">who invoke the method.</param>
        /// <param name="parent">parent object for motion.</param>
        /// <param name="data">show/hide settings page.</param>
        public void AboutAction(object sender, object parent, object data)
        {
            // A null sender throws before any window is touched.
            if (sender == null) { throw new ArgumentNullException("sender"); }

            if (ActionAboutWindow.Count <= 0)
            {
                VLAboutWindow aboutWindow = new VLAboutWindow();

                aboutWindow.Show();
                // The About window is centred horizontally over the parent window and aligned to
                // its top, but unlike the settings window it is not made topmost.
                if (parent != null && parent is VLMainWindow)
                {
                    VLMainWindow window = parent as VLMainWindow;
                    aboutWindow.Left = window.Left + ((window.ActualWidth - aboutWindow.ActualWidth) / 2);
                    aboutWindow.Top = window.Top;
                }
                ActionAboutWindow.Add(aboutWindow);
            }
            // Same bool protocol as SettingsAction: true shows the page and disables the parent,
            // false closes it and re-enables the parent.
            if (ActionAboutWindow.Count > 0 && parent != null)
            {
                ActionAboutWindow[0].aboutView.AboutViewModel.InitializeAboutViewModel(this, parent);
                (parent as UIElement).IsEnabled = !(bool)data;
                if (!(bool)data) 
                {
                    ActionAboutWindow[0].Close();
                    ActionAboutWindow.RemoveAt(0);
                }
            }
        }


        #endregion

        #region --- MessageBox ---

        /// <summary>
        /// Parent recorded by the latest MessageAction call; MessageWindow_Closed re-enables it.
        /// </summary>
        public object MessageParent { get; private set; }

        /// <summary>
        /// Working toghether with VisualizerIT, display the pop-up message.
        /// </summary>
        /// <param name="sender">who invoke the method.</param>
        /// <param name="parent">parent object for motion.</param>
        /// <param name="data">show/hide settings page.</param>
        public void MessageAction(object sender, object parent, object data)
        {
            if (sender == null) { throw new ArgumentNullException("sender"); }

            // Each call opens a new message box owned by the first main window, so ActionWindows
            // must not be empty.
            messageWindow = new VLMessageBoxWindow();
            messageWindow.Owner = ActionWindows[0];
            if (data != null)
            {
                Hashtable dictData = data as Hashtable;
                // The title is optional; without the MessageTitle key the window keeps its default
                // title.
                if (dictData.Contains(CommonString.MessageTitle))
                {
                    messageWindow.Title = dictData[CommonString.MessageTitle].ToString();
                }
                messageWindow.MessageInterface.MessageBoxViewModel.InstallMessageViewModel(messageWindow, data);

                // A message raised from the settings view model uses the open settings window as
                // the element to disable and centre on.
                if (parent is VLSettingsViewModel)
                {
                    parent = ActionSettingsWindow[0];
                }
                // The parent is disabled only when data is given, yet it is recorded and
                // re-enabled on close in either case.
                if (parent != null)
                {
                    (parent as UIElement).IsEnabled = false;
                }
            }

            messageWindow.Closed += MessageWindow_Closed;
            // Show runs before placement because CaculateMessageLocation uses the message box's
            // ActualWidth and ActualHeight.
            messageWindow.Show();
            MessageParent = parent;
            if (parent != null)
            {
                double left = 0;
                double top = 0;

                CaculateMessageLocation(parent, messageWindow, out left, out top);

                messageWindow.Left = left;
                messageWindow.Top = top;
                messageWindow.Topmost = true;
            }

        }

        /// <summary>
        /// Centres the box over a main, settings or About window and clears that window's Topmost;
        /// with parent at 100,50 sized 1200x800 and a 400x200 box, left = 500 and top = 350. Any
        /// other parent type yields 0,0.
        /// </summary>
        private void CaculateMessageLocation(object parent, VLMessageBoxWindow messageWindow, out double left, out double top)
        {
            left = 0;
            top = 0;
            if (parent != null)
            {
                if (parent is VLMainWindow)
                {
                    VLMainWindow winParent = parent as VLMainWindow;
                    left = winParent.Left + ((winParent.ActualWidth - messageWindow.ActualWidth) / 2);
                    top = winParent.Top + ((winParent.ActualHeight - messageWindow.ActualHeight) / 2);
                    winParent.Topmost = false;
                }

                if (parent is VLSettingsWindow)
                {
                    VLSettingsWindow settingsParent = parent as VLSettingsWindow;
                    left = settingsParent.Left + ((settingsParent.ActualWidth - messageWindow.ActualWidth) / 2);
                    top = settingsParent.Top + ((settingsParent.ActualHeight - messageWindow.ActualHeight) / 2);
                    settingsParent.Topmost = false;
                }
                if (parent is VLAboutWindow)
                {
                    VLAboutWindow infoParent = parent as VLAboutWindow;
                    left = infoParent.Left + ((infoParent.ActualWidth - messageWindow.ActualWidth) / 2);
                    top = infoParent.Top + ((infoParent.ActualHeight - messageWindow.ActualHeight) / 2);
                    infoParent.Topmost = false;
                }
            }
        }

        /// <summary>
        /// Created on first access; later accesses return the same dialog instance.
        /// </summary>
        public FolderBrowserDialog FolderBrowserDialog
        {
            get
            {
                if (dialog == null)
                {
                    dialog = new FolderBrowserDialog();
                }
                return dialog;
            }
        }

        /// <summary>
        /// Re-enables only the parent recorded by the most recent MessageAction call.
        /// </summary>
        private void MessageWindow_Closed(object sender, EventArgs e)
        {
            if (MessageParent != null)
            {
                (MessageParent as UIElement).IsEnabled = true;
            }
        }

        #endregion
    }
}
