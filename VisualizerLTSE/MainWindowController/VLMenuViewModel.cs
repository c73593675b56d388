/*
 * Keeps the side menu's state for one active camera and exposes it as properties that a WPF view
 * binds to: which entries are visible, which settings panel is open, and whether freeze, the LED
 * light, the magnifier and reading aids are on. Callers pass in the camera through
 * InitializeMenuViewModel. refreshVisibleItemOfMenu then combines the camera's capabilities, an
 * optional function-mode lock and the freeze state into the visibility flags. Commands built in
 * the constructor send clicks to DisplayMenu, SwitchMenu and the action handlers, and results go
 * out through delegate fields that other objects assign. The auto-properties raise no change
 * notice themselves, so handlers end with OnPropertyChanged, often with null to refresh every
 * binding.
 */
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.MVVMKit;
using com.dormetro.windows.VisualizerLTSE.AdjustKit;
using com.dormetro.windows.VisualizerLTSE.CustomControlKit;
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using com.dormetro.windows.VisualizerLTSE.StreamView;
using com.dormetro.windows.ToolKit;
namespace com.dormetro.windows.VisualizerLTSE.MainWindowController
{
    public class VLMenuViewModel : INotifyPropertyChanged
    {
        #region MenuList Action
        /// <summary>
        /// Decides which branch DisplayMenu takes. It is true while no settings panel is open, so a
        /// click toggles the entry list. SwitchMenu sets it false, so the next menu click closes
        /// the open panel and sets it back to true.
        /// </summary>
        public bool IsDisplayMenuPanel { get; set; } = true;
        public ICommand MenuClick { get; set; }
        /// <summary>
        /// Whether the entries are expanded. refreshVisibleItemOfMenu calls RefreshMenuList only
        /// while this is true, and collapsing the list clears every IsSupportedDisplay flag.
        /// </summary>
        public bool IsDisplayMenuList { get; set; } = false;
        /// <summary>
        /// The IsSupportedDisplay flags are recomputed by refreshVisibleItemOfMenu and all set
        /// false when the list collapses. They change silently, so a bound view sees new values
        /// only after an OnPropertyChanged call.
        /// </summary>
        public bool IsSupportedDisplayDevice { get; set; }
        public bool IsSupportedDisplayMirror { get; set; }
        public bool IsSupportedDisplayRotate { get; set; }
        public bool IsSupportedDisplayZoom { get; set; }
        public bool IsSupportedDisplayExposure { get; set; }
        public bool IsSupportedDisplayWhitebalance { get; set; }
        public bool IsSupportedDisplayResolution { get; set; }
        public bool IsSupportedDisplayFocus { get; set; }
        public bool IsSupportedDisplayFilter { get; set; }
        public bool IsSupportedDisplayFreeze { get; set; }
        public bool IsSupportedDisplayLight { get; set; }
        public bool IsSupportedDisplayMagnify { get; set; }
        public bool IsSupportedDisplayReadingAids { get; set; }
        #endregion
        #region Sub Action
        #region Device
        public ICommand DeviceClick { get; set; }
        public bool IsDisplayDevicePanel { get; set; } = false;
        #endregion
        #region Mirror
        public ICommand MirrorClick { get; set; }
        public bool IsDisplayMirrorPanel { get; set; } = false;
        #endregion
        #region Rotate
        public ICommand RotateClick { get; set; }
        public bool IsDisplayRotatePanel { get; set; } = false;
        #endregion
        #region Zoom
        public ICommand ZoomClick { get; set; }
        public bool IsDisplayZoomPanel { get; set; } = false;
        #endregion
        #region Exposure
        public ICommand ExposureClick { get; set; }
        public bool IsDisplayExposurePanel { get; set; } = false;
        #endregion
        #region WhiteBalance
        public ICommand WhitebalanceClick { get; set; }
        public bool IsDisplayWhitebalancePanel { get; set; } = false;
        #endregion
        #region Resolution
        public ICommand ResolutionClick { get; set; }
        public bool IsDisplayResolutionPanel { get; set; } = false;
        #endregion
        #region Focus
        public ICommand FocusClick { get; set; }
        public bool IsDisplayFocusPanel { get; set; } = false;
        #endregion
        #region Filter
        public ICommand FilterClick { get; set; }
        public bool IsDisplayFilterPanel { get; set; } = false;
        #endregion
        #region Freeze
        public ICommand FreezeClick { get; set; }
        /// <summary>
        /// While true, refreshVisibleItemOfMenu hides most entries and keeps Freeze visible so the
        /// image can be resumed. It is forced back to false when the stream view controller
        /// reinitializes the menu.
        /// </summary>
        public bool IsFreezeAction { get; set; } = false;
        #endregion
        #region Light
        public ICommand LightClick { get; set; }
        /// <summary>
        /// Follows the camera's LED. It is updated when LightAction toggles it, when
        /// refreshVisibleItemOfMenu reads it back from the camera, and when a LightStatusChanged
        /// notice arrives for the same camera.
        /// </summary>
        public bool IsLightAction { get; set; } = false;
        #endregion
        #region Magnify
        public ICommand MagnifyClick { get; set; }
        /// <summary>
        /// The magnifier and reading aids never stay on together. Each handler first turns the
        /// other one off.
        /// </summary>
        public bool IsMagnifyAction { get; set; } = false;
        #endregion
        #region ReadingAids
        public ICommand ReadingAidsClick { get; set; }
        public bool IsReadingAidsAction { get; set; } = false;
        #endregion
        #region Reset
        public ICommand ResetClick { get; set; }
        #endregion
        #endregion
        #region Action
        private bool _initializeDevice = false;
        private bool _haveToRefreshMenu = false;
        public delegate void RefreshMenuListDelegate(object sender);
        /// <summary>
        /// Called only at the end of refreshVisibleItemOfMenu, and only while the list is expanded.
        /// </summary>
        public RefreshMenuListDelegate RefreshMenuList;
        public delegate void deleSetMenuBtnVisibility(bool isVisible);
        /// <summary>
        /// SwitchMenu calls this without a null check, so it must be assigned before any sub-menu
        /// command runs.
        /// </summary>
        public deleSetMenuBtnVisibility SetMenuBtnVisibility;
        private ICCamera ActionCamera { get; set; }
        /// <summary>
        /// Set only when a VLFunctionModeController passes itself to InitializeMenuViewModel. Once
        /// set, its SupportedMenu list narrows the visible entries on every refresh, and nothing
        /// here resets it to null.
        /// </summary>
        public FunctionModeKit.VLFunctionModeController LockMenuFunction { get; set; }
        public delegate void SetFirstFocusButtonDelegate(object sender, object data);
        public SetFirstFocusButtonDelegate SetFirstFocusButton;
        public delegate void PostFreezeStatusDelegate(object sender, ICCamera camera, bool isFreezed);
        /// <summary>
        /// FreezeAction calls PostFreezeStatus, PostFreezeStatusToSchematic and
        /// PostFreezeStatusToMagnify in that order. Each is called only if it has been assigned.
        /// </summary>
        public PostFreezeStatusDelegate PostFreezeStatus;
        public PostFreezeStatusDelegate PostFreezeStatusToSchematic;
        public PostFreezeStatusDelegate PostFreezeStatusToMagnify;
        public delegate void PostMessageDelegate(object sender, bool isAction, object data);
        public PostMessageDelegate PostFlashMessage;
        public delegate void PostFunctionActionStatusDelegate(object sender, bool isAction);
        public PostFunctionActionStatusDelegate PostMagnifyStatus;
        public PostFunctionActionStatusDelegate PostReadingAidsStatus;
        public delegate void PostResetEffectDelegate(object sender);
        /// <summary>
        /// Raised after ResetAction has put the camera settings back to their defaults.
        /// </summary>
        public PostResetEffectDelegate RequestResetEffect;
        #endregion
        #region Initialize
        public VLMenuViewModel()
        {
            #region MenuList
            // The nine sub-menu commands below share SwitchMenu, which reads the Menu value of the
            // VLMenuButton passed as the parameter to pick the panel.
            MenuClick = new ICRelayCommand(DisplayMenu);
            #endregion
            #region Sub Menu
            DeviceClick = new ICRelayCommand(SwitchMenu);
            MirrorClick = new ICRelayCommand(SwitchMenu);
            RotateClick = new ICRelayCommand(SwitchMenu);
            ZoomClick = new ICRelayCommand(SwitchMenu);
            ExposureClick = new ICRelayCommand(SwitchMenu);
            WhitebalanceClick = new ICRelayCommand(SwitchMenu);
            ResolutionClick = new ICRelayCommand(SwitchMenu);
            FocusClick = new ICRelayCommand(SwitchMenu);
            FilterClick = new ICRelayCommand(SwitchMenu);
            #endregion
            #region Media Action
            FreezeClick = new ICRelayCommand(FreezeAction);
            LightClick = new ICRelayCommand(LightAction);
            MagnifyClick = new ICRelayCommand(MagnifyAction);
            ReadingAidsClick = new ICRelayCommand(ReadingAidsAction);
            #endregion
            #region Reset
            ResetClick = new ICRelayCommand(ResetAction);
            #endregion
            // Keeps IsLightAction in step when the LED is switched elsewhere. The matching removal
            // is in the finalizer.
            NSNotificationCenter.defaultCenter.addNotificationObserver("LightStatusChanged", ReceiveDeviceValueChanged);
        }
        #region protocol members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Passing null as the name makes WPF re-read every bound property, and most handlers here
        /// rely on that.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #endregion
        /// <summary>
        /// Closes every settings panel, optionally turns off the magnifier and reading aids, reacts
        /// to the kind of sender, and only then stores the camera. Because the camera is stored
        /// last, the toggles at the start still see the previous camera. If that camera was null,
        /// they force the flags to false instead of toggling, so both flags end false either way.
        /// The panel flags change without a notice, so callers follow this with OnPropertyChanged.
        /// FreezeAction does this through DisplayMenu.
        /// </summary>
        public void InitializeMenuViewModel(object sender, ICCamera camera, bool isStopSubStream)
        {
///<summary>
/// 關閉所有展開的選單
///</summary
            IsDisplayDevicePanel = false;
            IsDisplayMirrorPanel = false;
            IsDisplayRotatePanel = false;
            IsDisplayZoomPanel = false;
            IsDisplayExposurePanel = false;
            IsDisplayWhitebalancePanel = false;
            IsDisplayResolutionPanel = false;
            IsDisplayFocusPanel = false;
            IsDisplayFilterPanel = false;
            // Calling the toggles with this as the parameter passes the check in
            // ReadingAidsAction, so PostReadingAidsStatus fires with false and any listener closes
            // its view too.
            if (isStopSubStream)
            {
///<summary>
/// 當Resolution有重整需求，將關閉開啟中的放大鏡與學習輔助
///</summary
                if (IsMagnifyAction)
                    MagnifyAction(this);
                if(IsReadingAidsAction)
                    ReadingAidsAction(this);
            }
            // FreezeAction passes a VLMenuButton here, which matches none of the type checks
            // below, so only the panels are closed and the camera is stored again.
            if (sender != null)
            {
                if(sender is VLDeviceViewModel)
                {
                    _initializeDevice = true;
                }
                if(sender is VLStreamViewController)
                {
                    if (IsFreezeAction)
                    {
                        //將解凍鍵狀態替換成凍結
                        IsFreezeAction = false;
                        OnPropertyChanged("IsFreezeAction");
                    }
                    // Clearing the freeze flag here stops the next refresh from hiding entries for
                    // an image that is no longer frozen.
                    _haveToRefreshMenu = true;
                    _initializeDevice = false;
                }
                if (sender is FunctionModeKit.VLFunctionModeController)
                {
                    LockMenuFunction = sender as FunctionModeKit.VLFunctionModeController;
                    _haveToRefreshMenu = true;
                }
            }            
            ActionCamera = camera;
        }
        /// <summary>
        /// Expects userInfo to be a Hashtable with a "Camera" entry and a "LightStatus" entry.
        /// Notices for any camera other than ActionCamera are ignored, as are all notices while no
        /// camera is set.
        /// </summary>
        private void ReceiveDeviceValueChanged(string notificationName, object sender, object userInfo)
        {
            if (ActionCamera != null)
            {
                if (userInfo != null)
                {
                    Hashtable data = userInfo as Hashtable;
                    if ((data["Camera"] as ICCamera) == ActionCamera)
                    {
                        switch (notificationName)
                        {
                            //當NotificationCenter拿到LightChange的訊息時，判斷ActionCamera是否為訊息中的裝置，並將紀錄在本地的指令接收。
                            case "LightStatusChanged":
                                {
                                    // Convert.ToBoolean returns false for a null entry and parses
                                    // the strings "True" and "False".
                                    IsLightAction = Convert.ToBoolean(data["LightStatus"]);
                                    OnPropertyChanged("IsLightAction");
                                }
                                break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds the visibility flags in three passes, and each later pass overrides the earlier
        /// ones: camera capabilities, then the function-mode lock, then freeze. Example: a camera
        /// with Mirror and Exposure, a lock listing only Mirror and Freeze, and no freeze. The
        /// result is Mirror true, Exposure true because the lock pass leaves it alone, Device
        /// false, Magnify false, Resolution false and Freeze true. The method raises no change
        /// notice itself, so DisplayMenu follows it with OnPropertyChanged(null).
        /// </summary>
        public void refreshVisibleItemOfMenu()
        {
            #region Support All Action of Device
            IsSupportedDisplayDevice = true;
            IsSupportedDisplayMirror = ActionCamera != null && ActionCamera.hasCapability(ICCamera.Capability.Mirror);
            IsSupportedDisplayRotate = ActionCamera != null && ActionCamera.hasCapability(ICCamera.Capability.Rotate);
            IsSupportedDisplayZoom = ActionCamera != null && ActionCamera.hasCapability(ICCamera.Capability.Zoom);
            IsSupportedDisplayExposure = ActionCamera != null && ActionCamera.hasCapability(ICCamera.Capability.Exposure) && !IsFreezeAction;
            IsSupportedDisplayWhitebalance = ActionCamera != null && ActionCamera.hasCapability(ICCamera.Capability.WhiteBalance) && !IsFreezeAction;
            IsSupportedDisplayResolution = ActionCamera != null && ActionCamera.hasCapability(ICCamera.Capability.Resolution) && !IsFreezeAction;
            IsSupportedDisplayFocus = ActionCamera != null && ActionCamera.hasCapability(ICCamera.Capability.Focus) && !IsFreezeAction;
            IsSupportedDisplayFilter = ActionCamera != null && ActionCamera.hasCapability(ICCamera.Capability.Filter) && !IsFreezeAction;
            IsSupportedDisplayFreeze = ActionCamera != null;
            IsSupportedDisplayLight = ActionCamera != null && ActionCamera.hasCapability(ICCamera.Capability.Light);
            // Reads the LED state back from the camera on each refresh, so a change made elsewhere
            // shows up when the list is next opened.
            if (ActionCamera != null && ActionCamera.hasCapability(ICCamera.Capability.Light))
            {
                bool light;
                ActionCamera.getLight(out light);
                IsLightAction = light;
            }

            IsSupportedDisplayMagnify = ActionCamera != null;
            IsSupportedDisplayReadingAids = ActionCamera != null;
            #endregion

            #region Check Lock Function Mode
            if (LockMenuFunction != null)
            {
                // Mirror, Rotate and Zoom still require the camera capability. Magnify,
                // ReadingAids, Device, Freeze and Resolution depend only on a camera being present
                // and on the lock list. Exposure, WhiteBalance, Focus, Filter and Light are not
                // touched by this pass.
                IsSupportedDisplayMirror = ActionCamera != null && ActionCamera.hasCapability(ICCamera.Capability.Mirror) && LockMenuFunction.SupportedMenu.Contains(VLMenuButton.MenuType.Mirror);
                IsSupportedDisplayRotate = ActionCamera != null && ActionCamera.hasCapability(ICCamera.Capability.Rotate) && LockMenuFunction.SupportedMenu.Contains(VLMenuButton.MenuType.Rotate);
                IsSupportedDisplayZoom = ActionCamera != null && ActionCamera.hasCapability(ICCamera.Capability.Zoom) && LockMenuFunction.SupportedMenu.Contains(VLMenuButton.MenuType.Zoom);
                IsSupportedDisplayMagnify = ActionCamera != null && LockMenuFunction.SupportedMenu.Contains(VLMenuButton.MenuType.Magnify);
                IsSupportedDisplayReadingAids = ActionCamera != null && LockMenuFunction.SupportedMenu.Contains(VLMenuButton.MenuType.ReadingAids);
                IsSupportedDisplayDevice = ActionCamera != null && LockMenuFunction.SupportedMenu.Contains(VLMenuButton.MenuType.Device);
                IsSupportedDisplayFreeze = ActionCamera != null && LockMenuFunction.SupportedMenu.Contains(VLMenuButton.MenuType.Freeze);
                IsSupportedDisplayResolution = ActionCamera != null && LockMenuFunction.SupportedMenu.Contains(VLMenuButton.MenuType.Resolution);
            }
            #endregion

            #region When App Settings Freeze Action = True
            // Freeze wins over both earlier passes. Mirror and Rotate are set true here even if
            // the camera or the lock would hide them.
            if (IsFreezeAction)
            {
                IsSupportedDisplayDevice = false;
                IsSupportedDisplayMirror = true;
                IsSupportedDisplayRotate = true;
                IsSupportedDisplayZoom = false;
                IsSupportedDisplayExposure = false;
                IsSupportedDisplayWhitebalance = false;
                IsSupportedDisplayResolution = false;
                IsSupportedDisplayFocus = false;
                IsSupportedDisplayFilter = false;
                IsSupportedDisplayFreeze = true;
                IsSupportedDisplayLight = false;
                IsSupportedDisplayMagnify = false;
                IsSupportedDisplayReadingAids = false;
            }
            #endregion

            if (IsDisplayMenuList)
                RefreshMenuList?.Invoke(this);
        }
        /// <summary>
        /// Has two modes, chosen by IsDisplayMenuPanel. With the menu panel showing, it toggles the
        /// entry list, either rebuilding the flags or clearing them all. With a settings panel
        /// open, it closes every panel and brings the menu panel back, leaving IsDisplayMenuList as
        /// it was.
        /// </summary>
        public void DisplayMenu(object parameter)
        {
            if (IsDisplayMenuPanel)
            {
                IsDisplayMenuList = !IsDisplayMenuList;
                if (IsDisplayMenuList)
                    refreshVisibleItemOfMenu();
                else
                {
                    IsSupportedDisplayDevice = false;
                    IsSupportedDisplayMirror = false;
                    IsSupportedDisplayRotate = false;
                    IsSupportedDisplayZoom = false;
                    IsSupportedDisplayExposure = false;
                    IsSupportedDisplayWhitebalance = false;
                    IsSupportedDisplayResolution = false;
                    IsSupportedDisplayFocus = false;
                    IsSupportedDisplayFilter = false;
                    IsSupportedDisplayFreeze = false;
                    IsSupportedDisplayLight = false;
                    IsSupportedDisplayMagnify = false;
                    IsSupportedDisplayReadingAids = false;
                }
                OnPropertyChanged(null);
                // Gives keyboard focus back to the menu button, but only when the list has just
                // been expanded.
                if(IsDisplayMenuList && parameter!=null&& parameter is VLMenuButton)
                    (parameter as VLMenuButton).Focus();
            }
            else
            {
                IsDisplayDevicePanel = false;
                IsDisplayMirrorPanel = false;
                IsDisplayRotatePanel = false;
                IsDisplayZoomPanel = false;
                IsDisplayExposurePanel = false;
                IsDisplayWhitebalancePanel = false;
                IsDisplayResolutionPanel = false;
                IsDisplayFocusPanel = false;
                IsDisplayFilterPanel = false;
                IsDisplayMenuPanel = !IsDisplayMenuPanel;
                OnPropertyChanged(null);
            }
        }
        /// <summary>
        /// Hides the menu button and the menu panel, then opens only the panel matching the clicked
        /// button's Menu value. An unknown value or a missing button leaves every panel closed.
        /// SetFirstFocusButton then receives the same parameter so the view can focus inside the
        /// panel.
        /// </summary>
        public void SwitchMenu(object parameter)
        {
            SetMenuBtnVisibility(false);
            IsDisplayMenuPanel = false;
            if (parameter != null && parameter is VLMenuButton)
            {
                switch ((parameter as VLMenuButton).Menu)
                {
                    case VLMenuButton.MenuType.Device:
                        IsDisplayDevicePanel = true; break;
                    case VLMenuButton.MenuType.Mirror:
                        IsDisplayMirrorPanel = true; break;
                    case VLMenuButton.MenuType.Rotate:
                        IsDisplayRotatePanel = true; break;
                    case VLMenuButton.MenuType.Zoom:
                        IsDisplayZoomPanel = true; break;
                    case VLMenuButton.MenuType.Exposure:
                        IsDisplayExposurePanel = true; break;
                    case VLMenuButton.MenuType.WhiteBalance:
                        IsDisplayWhitebalancePanel = true; break;
                    case VLMenuButton.MenuType.Resolution:
                        IsDisplayResolutionPanel = true; break;
                    case VLMenuButton.MenuType.Focus:
                        IsDisplayFocusPanel = true; break;
                    case VLMenuButton.MenuType.Filter:
                        IsDisplayFilterPanel = true; break;
                    default:
                        break;
                }
            }
            OnPropertyChanged(null);
            if (SetFirstFocusButton != null)
                SetFirstFocusButton(this, parameter);
        }
        /// <summary>
        /// Needs both a parameter and a camera. The tooltip is read from the application's first
        /// merged resource dictionary and names the action the next click will take: resume while
        /// frozen, freeze otherwise.
        /// </summary>
        private void FreezeAction(object parameter)
        {
            if (parameter != null && ActionCamera != null)
            {
                IsFreezeAction = !IsFreezeAction;
                if (IsFreezeAction)
                    (parameter as VLMenuButton).ToolTip = Application.Current.Resources.MergedDictionaries[0]["lang_Resume_Live_Image"].ToString();
                else
                    (parameter as VLMenuButton).ToolTip = Application.Current.Resources.MergedDictionaries[0]["lang_Freeze_Live_Image"].ToString();
                OnPropertyChanged("IsFreezeAction");
                // Setting IsDisplayMenuList to false before calling DisplayMenu makes DisplayMenu
                // toggle it back to true. The list is then rebuilt for the new freeze state and
                // stays expanded. If a settings panel was open, DisplayMenu takes its other branch
                // and restores the menu panel instead.
                InitializeMenuViewModel(parameter, ActionCamera, false);
                IsDisplayMenuList = false;
                DisplayMenu(parameter);
                if (PostFreezeStatus != null)
                    PostFreezeStatus(this, ActionCamera, IsFreezeAction);
                if (PostFreezeStatusToSchematic != null)
                    PostFreezeStatusToSchematic(this, ActionCamera, IsFreezeAction);
                if (PostFreezeStatusToMagnify != null)
                    PostFreezeStatusToMagnify(this, ActionCamera, IsFreezeAction);
            }
        }
        /// <summary>
        /// Does nothing unless the camera has the Light capability. The flag is flipped first and
        /// then written to the camera, and the tooltip comes from the first merged resource
        /// dictionary.
        /// </summary>
        private void LightAction(object parameter)
        {
            if (ActionCamera != null && ActionCamera.hasCapability(ICCamera.Capability.Light))
            {
                IsLightAction = !IsLightAction;
                ActionCamera.setLight(IsLightAction);
                OnPropertyChanged("IsLightAction");
                if (IsLightAction)
                    (parameter as VLMenuButton).ToolTip = Application.Current.Resources.MergedDictionaries[0]["lang_LED_light_on"].ToString();
                else
                    (parameter as VLMenuButton).ToolTip = Application.Current.Resources.MergedDictionaries[0]["lang_LED_light_off"].ToString();
            }
        }
        /// <summary>
        /// Example: reading aids on and magnifier off. ReadingAidsAction(this) skips its own
        /// magnifier check, turns reading aids off and posts false. Then the magnifier turns on and
        /// posts true. Since the two flags are never both on, the two handlers do not call each
        /// other in a loop. Without a camera the flag is forced to false. PostMagnifyStatus fires
        /// whatever the parameter is.
        /// </summary>
        private void MagnifyAction(object parameter)
        {
            if (IsReadingAidsAction)
                ReadingAidsAction(this);
            if (ActionCamera != null)
            {
                IsMagnifyAction = !IsMagnifyAction;
            }
            else
            {
                IsMagnifyAction = false;
            }
            OnPropertyChanged("IsMagnifyAction");
            if (PostMagnifyStatus != null)
                PostMagnifyStatus(this, IsMagnifyAction);
        }
        private void ReadingAidsAction(object parameter)
        {
            if (IsMagnifyAction)
                MagnifyAction(this);
            if (ActionCamera != null)
            {
                // A menu click steps the aid's cycle (highlight, dark mask, off), whose state comes
                // back through ReceiveReadingAidsStatus; this view model's own calls turn it off.
                IsReadingAidsAction = parameter is VLMenuButton || !IsReadingAidsAction;
            }
            else
            {
                IsReadingAidsAction = false;
            }
            OnPropertyChanged("IsReadingAidsAction");
            // The status is posted only when the call comes from a menu button or from this view
            // model. Any other parameter, null included, updates the flag without telling the
            // listener.
            if (parameter != null && (parameter is VLMenuButton || parameter is VLMenuViewModel))
                if (PostReadingAidsStatus != null)
                    PostReadingAidsStatus(this, IsReadingAidsAction);
        }
        /// <summary>
        /// The reading aid's own state: the button stays on while an aid is shown.
        /// </summary>
        public void ReceiveReadingAidsStatus(object sender, bool isAction)
        {
            IsReadingAidsAction = isAction;
            OnPropertyChanged("IsReadingAidsAction");
        }
        /// <summary>
        /// Runs only for a VLMenuButton click with a camera set. For each supported capability it
        /// reads the current value and writes the default only when the two differ, so settings
        /// already at their defaults cause no camera write. Mirror, zoom and resolution are not
        /// reset here.
        /// </summary>
        private void ResetAction(object parameter)
        {
            if (parameter != null && parameter is VLMenuButton && ActionCamera != null)
            {
                if (ActionCamera.hasCapability(ICCamera.Capability.ROTATE_180))
                { bool rotate; ActionCamera.getRotate(out rotate); if (rotate) ActionCamera.setRotate(false); }
                if (ActionCamera.hasCapability(ICCamera.Capability.AutoExposure))
                { bool auto; ActionCamera.getAutoExposure(out auto); if (!auto) ActionCamera.setAutoExposure(true); }
                // Exposure is compared with the value read with PropertyValueType.Default, which is
                // also the value written back when they differ.
                if (ActionCamera.hasCapability(ICCamera.Capability.Exposure))
                { short value, defValue; ActionCamera.getExposure(out value); ActionCamera.getExposure(out defValue, ICCamera.PropertyValueType.Default); if (value != defValue) ActionCamera.setExposure(defValue); }
                if (ActionCamera.hasCapability(ICCamera.Capability.WhiteBalance))
                { bool auto; ActionCamera.getAutoWhiteBalance(out auto); if (!auto) ActionCamera.setAutoWhiteBalance(true); }
                if (ActionCamera.hasCapability(ICCamera.Capability.AUTO_FOCUS))
                { ICCamera.AutoFocusMode mode; ActionCamera.getAutoFocusMode(out mode);if (mode != ICCamera.AutoFocusMode.CAM_AutoFoucs) ActionCamera.setAutoFocusMode(ICCamera.AutoFocusMode.CAM_AutoFoucs); }
                if (ActionCamera.hasCapability(ICCamera.Capability.Filter))
                { ICCamera.FilterType filter; ActionCamera.getFilter(out filter); if (filter != ICCamera.FilterType.None) ActionCamera.setFilter(ICCamera.FilterType.None); }
                if (ActionCamera.hasCapability(ICCamera.Capability.Light))
                { bool light; ActionCamera.getLight(out light);if (light) ActionCamera.setLight(false); }
                if (RequestResetEffect != null)
                    RequestResetEffect(this);
            }
        }
        /// <summary>
        /// The observer is removed only when the garbage collector finalizes this instance, not at
        /// a point the program controls.
        /// </summary>
        ~VLMenuViewModel()
        {
            NSNotificationCenter.defaultCenter.removeNotificationObserver("LightStatusChanged", ReceiveDeviceValueChanged);
        }
    }
}
