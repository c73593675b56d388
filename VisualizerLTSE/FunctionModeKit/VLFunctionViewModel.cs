/*
 * Drives a camera viewer's capture controls. Button commands become calls on a snapshot mode and a
 * record mode, and the record mode's feedback becomes bindable state. InitializeFunctionViewModel
 * must run with a camera before the commands do useful work: it builds both modes for that camera
 * and routes the record mode's status delegate to ReceiveRecordModeFeedback. Record, RecordPause
 * and the detach handler first change flags, then raise PropertyChanged (often with null, so every
 * binding refreshes), then relabel the owner's pause button. ActionCamera remembers the current
 * camera, so detach notices for other cameras are ignored.
 */
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.MVVMKit;
using com.dormetro.windows.ToolKit;
using com.dormetro.windows.VisualizerLTSE.VLToolKit;
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace com.dormetro.windows.VisualizerLTSE.FunctionModeKit
{
    public class VLFunctionViewModel : INotifyPropertyChanged
    {
        public delegate void RequestHideMenuListDelegate(object sender);

        /// <summary>
        /// Each command forwards to a private handler, and the constructor registers one
        /// "DeviceDetached" observer and the focus sound observers for this instance.
        /// </summary>
        public VLFunctionViewModel()
        {
            SnapshotClick = new ICRelayCommand(Snapshot);
            RecordClick = new ICRelayCommand(Record);
            RecordPauseClick = new ICRelayCommand(RecordPause);

            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceDetached", new NSNotificationCenter.NotificationObserver(deviceDatachHappens));
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceFocusBegin", new NSNotificationCenter.NotificationObserver(deviceFocusHappens));
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceFocusEnd", new NSNotificationCenter.NotificationObserver(deviceFocusHappens));
        }

        public object owner;
        public bool IsLockClose
        {
            get
            {
                // A null mode counts as unlocked, so before the first initialization with a camera
                // this is false.
                return (SnapshotMode != null && SnapshotMode.IsLockClose)
                    || (RecordMode != null && RecordMode.IsLockClose);
            }
        }

        public RequestHideMenuListDelegate RequestHideMenuList;
        private ICCamera ActionCamera
        {
            get;
            set;
        }

        public void InitializeFunctionViewModel(object sender, ICCamera camera)
        {
            // A non-null camera replaces both modes. A null camera keeps the previous modes, so
            // the block below still acts on the old recorder.
            if (camera != null)
            {
                SnapshotMode = new VLSnapshotMode(camera);
                RecordMode = new VLRecordMode(camera);
                RecordMode.PostFunctionaInfo = new VLFunctionModeController.PostFunctionStatusDelegate(ReceiveRecordModeFeedback);
                RecordMode.owner = this;
            }

            // If the current record mode is preparing and recording, recording is stopped. If it
            // is preparing only, a false action status is fed through ReceiveRecordModeFeedback,
            // which restores the Record label, re-enables the button and clears IsPreparingRecord.
            // A recording that is not preparing is also stopped.
            if (RecordMode != null)
            {
                if (RecordMode.IsPreparingPrimary)
                {
                    if (RecordMode.IsPrimaryAction)
                    {
                        RecordMode.PrimaryFunction(false);
                    }
                    else
                    {
                        ReceiveRecordModeFeedback("FunctionActionStatus", RecordMode, false);
                    }
                }
                else if(RecordMode.IsPrimaryAction)
                {
                    RecordMode.PrimaryFunction(false);
                }

            }

            // Only IsFunctionEnable is announced here, so other bound values stay as shown until
            // the next notification.
            IsFunctionEnable = camera != null;
            ActionCamera = camera;
            OnPropertyChanged("IsFunctionEnable");
        }

        #region property function

        public ICommand SnapshotClick { get; set; }
        public ICommand RecordClick { get; set; }

        public bool IsRecordAction { get; set; }

        /// <summary>
        /// The initial label is read from the first merged resource dictionary when the object is
        /// built, so application resources must already be loaded.
        /// </summary>
        private string m_RecordInfo = Application.Current.Resources.MergedDictionaries[0]["lang_Record"].ToString();
        public string RecordInfo
        {
            get
            {
                return this.m_RecordInfo;
            }
            set
            {
                this.m_RecordInfo = value;
                OnPropertyChanged("RecordInfo");
            }
        }

        public bool IsPreparingRecord { get; set; }

        public bool IsRecordEnable { get; set; } = true;

        public ICommand RecordPauseClick { get; set; }
        public bool IsRecordPauseAction { get; set; }

        public bool IsFunctionEnable { get; set; }
        #endregion property function

        #region function call method

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region snapshot

        public VLSnapshotMode SnapshotMode { get; set; }

        private void Snapshot(Object parameter)
        {
            if (ActionCamera != null)
            {
                SnapshotMode.PrimaryFunction(true);
            }
        }

        #endregion snapshot

        #region record

        public VLRecordMode RecordMode { get; set; }

        /// <summary>
        /// Handles every "DeviceDetached" notification. userInfo carries the detached camera and is
        /// compared by reference with ActionCamera.
        /// </summary>
        private void deviceDatachHappens(string notificationName, object sender, object userInfo)
        {
            try
            {
                if(userInfo != null && userInfo as ICCamera == ActionCamera)
                {
                    // While recording, PrimaryFunction receives the negated flag, which is false,
                    // and stops the recording.
                    if (RecordMode.IsPrimaryAction && RecordMode!=null)
                    {
                        RecordMode.PrimaryFunction(!RecordMode.IsPrimaryAction);
                    }
                    OnPropertyChanged(null);
                    refreshTooltip();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// When not recording, each click toggles preparation. The first click sets
        /// IsPreparingRecord, shows Preparing and calls PreparingPrimaryFunction. A second click
        /// before feedback arrives flips back to Record without calling the mode. Both paths
        /// disable the record button and clear any pause.
        /// </summary>
        private void Record(Object parameter)
        {
            if (!RecordMode.IsPrimaryAction)
            {
                IsPreparingRecord = !IsPreparingRecord;

                string lang_Preparing = Application.Current.Resources.MergedDictionaries[0]["lang_Preparing"].ToString();
                string lang_Record = Application.Current.Resources.MergedDictionaries[0]["lang_Record"].ToString();

                this.RecordInfo = IsPreparingRecord ? lang_Preparing : lang_Record;

                IsRecordEnable = false;

                if (IsRecordPauseAction)
                {
                    IsRecordPauseAction = false;
                }

                if (IsPreparingRecord)
                {
                    RecordMode.PreparingPrimaryFunction();
                }
            }
            else if (RecordMode != null)
            {
                // Recording is in progress, so the negated flag (false) stops it.
                RecordMode.PrimaryFunction(!RecordMode.IsPrimaryAction);
            }

            OnPropertyChanged(null);
            refreshTooltip();
        }

        /// <summary>
        /// This is the record mode's status callback. Every case ignores senders that are not a
        /// VLRecordMode.
        /// </summary>
        private void ReceiveRecordModeFeedback(string notificationName, object sender, object data)
        {
            switch (notificationName)
            {
                case "FunctionActionStatus":
                    if (sender is VLRecordMode)
                    {
                        // data is the new recording state. False restores the Record label and
                        // enables the button, and in either case preparation is over.
                        IsRecordAction = Convert.ToBoolean(data);

                        if (!IsRecordAction)
                        {
                            this.RecordInfo = Application.Current.Resources.MergedDictionaries[0]["lang_Record"].ToString();
                            this.IsRecordEnable = true;
                        }

                        if (IsPreparingRecord)
                        {
                            IsPreparingRecord = false;
                        }
                    }
                    break;
                case "FunctionEndPrepare":
                    if (sender is VLRecordMode)
                    {
                        // Preparation has ended. data tells whether recording actually started,
                        // and the button becomes clickable again.
                        IsRecordAction = Convert.ToBoolean(data);
                        IsPreparingRecord = false;

                        IsRecordEnable = true;
                    }
                    break;
                case "FunctionInfo":
                    if (sender is VLRecordMode)
                    {
                        // data is either a Hashtable with "Message" and "IsAction" entries, which
                        // set the label and the button's enabled state, or any other object whose
                        // text becomes the label.
                        var appendData = data as Hashtable;

                        if (appendData != null)
                        {
                            this.RecordInfo = appendData["Message"].ToString();
                            this.IsRecordEnable = Convert.ToBoolean(appendData["IsAction"]);
                        }
                        else
                        {
                            this.RecordInfo = data.ToString();
                        }
                    }
                    break;
                default:
                    break;
            }

            // Passing null refreshes every binding, which covers the several flags changed above.
            OnPropertyChanged(null);
        }

        /// <summary>
        /// Flips the pause flag and hands it to SecondFunction. For example, the first click passes
        /// true, and the next passes false.
        /// </summary>
        private void RecordPause(Object parameter)
        {
            this.IsRecordPauseAction = !this.IsRecordPauseAction;

            if (RecordMode != null)
            {
                RecordMode.SecondFunction(this.IsRecordPauseAction);
            }

            OnPropertyChanged("IsRecordPauseAction");
            refreshTooltip();
        }
        #endregion record

        /// <summary>
        /// Plays the focus sounds when the active camera starts and ends focusing.
        /// </summary>
        private void deviceFocusHappens(string notificationName, object sender, object userInfo)
        {
            Hashtable data = userInfo as Hashtable;
            if (data != null && ActionCamera != null && data["Camera"] as ICCamera == ActionCamera)
            {
                VLSoundController.PlaySoundEffect(notificationName == "DeviceFocusBegin" ? VLSoundController.SoundType.FocusBegin : VLSoundController.SoundType.FocusEnd);
            }
        }
        #endregion function call method
        /// <summary>
        /// The label follows the PauseButton's own IsAction rather than IsRecordPauseAction. It
        /// shows Resume while the button is active and Pause otherwise.
        /// </summary>
        private void refreshTooltip()
        {
            if ((owner as VLFunctionInterface).PauseButton.IsAction)
            {
                (owner as VLFunctionInterface).PauseButton.Content = Application.Current.Resources.MergedDictionaries[0]["lang_Resume"].ToString();
            }
            else
            {
                (owner as VLFunctionInterface).PauseButton.Content = Application.Current.Resources.MergedDictionaries[0]["lang_Pause"].ToString();
            }
        }
    }
}
