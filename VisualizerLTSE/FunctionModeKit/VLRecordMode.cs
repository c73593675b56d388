/*
 * Records the active camera's live image into a video file through a Media Foundation video
 * generator. Pressing record runs the prepare step, then PrimaryFunction, which opens the
 * generator and starts two dispatcher timers: a 33 ms timer that pushes frames and a 1 s timer
 * that posts the elapsed time. Pause stops both timers and tells the generator the accumulated
 * paused ticks. Stopping, or detaching the recording camera, runs forceCloseRecording, which
 * closes the generator and calls the host's finish delegate. The host must supply the three
 * delegates before recording, because they are called without null checks.
 */
using MF_VideoRecording;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Windows.Threading;
using com.dormetro.windows.VisualizerLTSE.CustomControlKit;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.ToolKit;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing.Imaging;
namespace com.dormetro.windows.VisualizerLTSE.FunctionModeKit
{
    public class VLRecordMode : VLFunctionModeController
    {
        public Object owner;

        MF_VideoRecording.VideoGenerator videoGenerator;
        System.Windows.Threading.DispatcherTimer _timer;
        System.Windows.Threading.DispatcherTimer recordingTimer;
        /// <summary>
        /// Sum of all completed pause spans in ticks, given to the generator on every pause and
        /// resume.
        /// </summary>
        long totalPauseTime;
        /// <summary>
        /// Tick count taken when the current pause began; resume subtracts it from the current
        /// time.
        /// </summary>
        long startPauseTime;
        IntPtr captureFrameBuffer;
        public delegetImageForVideo getImageForVideo;
        public delegatePrepareRecordingVideo prepareRecordingVideo;
        public delegateFinishRecordingVideo finishRecordingVideo;
        /// <summary>
        /// Set while a frame is being written, so a timer tick that arrives meanwhile is dropped
        /// instead of writing a second frame.
        /// </summary>
        volatile bool isWritingFrame;
        System.Drawing.Imaging.BitmapData bitmapdata;
        double timerFPS = 30;
        readonly object _lockObject = new object();
        object lockObject = new object();
        public VLRecordMode(ICCamera device) : base(device) 
        {
            // Every recording mode receives all detach notifications; the handler filters for its
            // own camera.
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceDetached", deviceDatachHappens);
        }
        private void deviceDatachHappens(string notificationName, object sender, object userInfo)
        {
            try
            {   
                // The camera in the notification is compared by reference with ActionCamera, and
                // only an active recording is stopped; stopping goes through the normal stop path,
                // so the file is still closed and saved.
                if (userInfo != null && userInfo as ICCamera == ActionCamera && IsPrimaryAction)
                {
                    PrimaryFunction(!IsPrimaryAction);
                }
            }
            catch (System.Exception)
            {
                
            }
        }
        public override VLFunctionButton.FunctionIconType PrimaryFunctionType
        {
            get
            {
                return IsPrimaryAction ? VLFunctionButton.FunctionIconType.Stop : VLFunctionButton.FunctionIconType.Record;
            }
        }
        public override VLFunctionButton.FunctionIconType SecondFunctionType
        {
            get
            {
                return IsSecondAction ? VLFunctionButton.FunctionIconType.PauseOn : VLFunctionButton.FunctionIconType.Pause;
            }
        }
        public override List<VLMenuButton.MenuType> SupportedMenu
        {
            get
            {
                // While preparing or recording, Zoom, Magnify, ReadingAids, Device, Freeze and
                // Resolution are taken out of the base list; removing an absent entry leaves the
                // list unchanged.
                List<VLMenuButton.MenuType> support_menu = base.SupportedMenu;
                if (IsPreparingPrimary || IsPrimaryAction)
                {
                    if (support_menu.Contains(VLMenuButton.MenuType.Zoom))
                    {
                        support_menu.Remove(VLMenuButton.MenuType.Zoom);
                    }
                    if (support_menu.Contains(VLMenuButton.MenuType.Magnify))
                    {
                        support_menu.Remove(VLMenuButton.MenuType.Magnify);
                    }
                    if (support_menu.Contains(VLMenuButton.MenuType.ReadingAids))
                    {
                        support_menu.Remove(VLMenuButton.MenuType.ReadingAids);
                    }
                    support_menu.Remove(VLMenuButton.MenuType.Device);
                    support_menu.Remove(VLMenuButton.MenuType.Freeze);
                    support_menu.Remove(VLMenuButton.MenuType.Resolution);
                }
                return support_menu;
            }
        }
        public override bool IsLockClose
        {
            get
            {
                // The view cannot be closed from the moment preparation begins until recording
                // stops.
                return IsPreparingPrimary || IsPrimaryAction;
            }
        }
        public override void PreparingPrimaryFunction()
        {
            IsPreparingPrimary = true;
            Boolean isSupported;
            // If CheckFormat returns true, recording starts at once; otherwise this method leaves
            // IsPreparingPrimary set and starts nothing.
            CheckFormat(1920,1080, out isSupported);
            if (isSupported)
                PrimaryFunction(true);
        }
        public void actionAfterRecordResolutionAlert(object isOk)
        {
            if (Convert.ToBoolean(isOk))
            {
                // On confirmation the record command runs again, then the format is reset (its
                // ResolutionChanged may start the recording at once); owner must be a
                // VLFunctionViewModel here or the call fails.
                (owner as VLFunctionViewModel).RecordClick.Execute(null);
                this.ResetFormat();
            }
            else
            {
                // On refusal the failure status is posted and preparation ends, so the menu and
                // close lock are released.
                PostFunctionaInfo("FunctionActionStatus", this, isOk);
                this.IsPreparingPrimary = false;
            }
        }
        public delegate void delegatePrepareRecordingVideo();
        public delegate void delegateFinishRecordingVideo();
        public delegate BitmapSource delegetImageForVideo();
        bool isFirstFrame = true;
        private Int64 PostSecond { get; set; }
        private DateTime PostTime { get; set; }
        private DateTime CatchStreamTime { get; set; }
        public override void PrimaryFunction(bool isAction)
        {
            IsPrimaryAction = isAction;
            if (IsPrimaryAction)
            {
                // Recording starts only after the prepare step, and IsPreparingPrimary is cleared
                // below on every start path.
                if (IsPreparingPrimary)
                {
                    string outputString;
                    GetSaveFileName(FileType.Video, DateTime.Now,out outputString);
                    // A null or empty file name posts a failed status and clears the action flag,
                    // so nothing is opened.
                    if (string.IsNullOrEmpty(outputString))
                    {
                        PostFunctionaInfo("FunctionActionStatus", this, false);
                        this.IsPrimaryAction = false;
                    }
                    else
                    {
                        save_FileSN();
                        if (ActionCamera != null)
                        {
                            RequestRefreshMenu(this, IsPrimaryAction);
                            Dictionary<ICCamera.FormatKey, object> dic;
                            // Frame size comes from the camera's current format, so the video
                            // matches what is being captured.
                            ActionCamera.getFormat(out dic);
                            int Height = Convert.ToInt32(dic[ICCamera.FormatKey.Height]);
                            int Width = Convert.ToInt32(dic[ICCamera.FormatKey.Width]);
                            // This 30 matches the 33 ms frame timer in StartEncode.
                            int FPS = 30;
                            videoGenerator = new VideoGenerator(Height, Width, FPS, 5000);
                            videoGenerator.isLive = false;
                            videoGenerator.recordMsgDictionary = new Dictionary<VideoGenerator.image2videoSourceType, int>();
                            videoGenerator.recordMsgDictionary.Add(VideoGenerator.image2videoSourceType.SOURCE_TYPE_FRAME_BUFFER, FPS);
                            videoGenerator.InitializSinkWriter_thread(outputString);
                            videoGenerator.setAudioSource("input0");
                            // The pause total is reset so a new file does not inherit the offset
                            // from an earlier recording.
                            totalPauseTime = 0;
                            videoGenerator.setPause(false, totalPauseTime);
                            isWritingFrame = false;
                            StartEncode();
                        }
                    }
                    IsPreparingPrimary = false;
                }
            }
            else
            {
                forceCloseRecording();
            }
        }
        public void forceCloseRecording()
        {
            // Both timers are stopped first so that no frame tick or time update reaches the
            // generator while it closes.
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
            if (recordingTimer != null)
            {
                recordingTimer.Stop();
                recordingTimer = null;
            }
            Hashtable status_message = new Hashtable() {
                {"Message", System.Windows.Application.Current.Resources.MergedDictionaries[0]["lang_Saving"].ToString()},
                {"IsAction", false}
            };
            PostFunctionaInfo("FunctionInfo", this, status_message);
            if (videoGenerator != null)
            {
                videoGenerator.close_recording();
                SaveVideo();
            }
        }
        public override void SecondFunction(bool isAction)
        {
            // Pause and resume are ignored unless a recording is running; after a stop, _timer is
            // null.
            if (videoGenerator != null && _timer != null)
            {
                DateTime tmpTime = System.DateTime.Now;
                if (isAction)
                {
                    startPauseTime = DateTime.Now.Ticks;
                    if (_timer != null)
                    {
                        _timer.Stop();
                    }
                    PostTimer("Pause", this.PostSecond);

                    if (recordingTimer != null)
                    {
                        recordingTimer.Stop();
                    }
                    // While paused, no frames are written and the elapsed counter is frozen, so
                    // the posted time excludes the paused span.
                    videoGenerator.setPause(true, totalPauseTime);

                }
                else
                {
                    PostTimer("Recording", this.PostSecond);
                    // Paused length in ticks, e.g. a 2 s pause gives 20,000,000 ticks; a later 3 s
                    // pause brings totalPauseTime to 50,000,000.
                    tmpTime = new DateTime(DateTime.Now.Ticks - startPauseTime);
                    this.PostTime = this.PostTime + TimeSpan.FromTicks(tmpTime.Ticks);
                    totalPauseTime = totalPauseTime + tmpTime.Ticks;
                    // The generator gets the running total of paused ticks, not just the last
                    // pause.
                    videoGenerator.setPause(false, totalPauseTime);
                    if (_timer != null)
                    {
                        _timer.Start();
                    }
                    if (recordingTimer != null)
                    {
                        recordingTimer.Start();
                    }
                }
            }
        }
        private void StartEncode()
        {
            if (videoGenerator != null)
            {
                DateTime presenTime = System.DateTime.Now;
                this.PostSecond = 0;
                // The elapsed counter starts at zero; the 1 s timer advances it, so the first
                // update reads 00:01.
                this.PostTime = presenTime + TimeSpan.FromSeconds(1);
                if (_timer != null)
                {
                    _timer.Stop();
                    _timer = null;
                }
                isFirstFrame = true;
                // The host's prepare delegate runs before any frame tick so that getImageForVideo
                // has an image to return.
                prepareRecordingVideo();
                _timer = new System.Windows.Threading.DispatcherTimer();
                // 33 ms gives about 30 ticks a second, one frame per tick.
                _timer.Interval = new TimeSpan(0, 0, 0,0,33);
                _timer.Tick += new EventHandler(_timer_Tick);
                _timer.Start();
                if (recordingTimer != null)
                {
                    recordingTimer.Stop();
                }
                recordingTimer = new System.Windows.Threading.DispatcherTimer();
                recordingTimer.Interval = new TimeSpan(0, 0, 1);
                recordingTimer.Tick += new EventHandler(RecordingTimer_Tick);
                recordingTimer.Start();
                PostFunctionaInfo("FunctionEndPrepare", this, true);
                PostTimer("Recording", 0);
            }
        }
        private void RecordingTimer_Tick(object sender, EventArgs e)
        {
            // The counter counts whole seconds of recording only, because pause stops this timer.
            PostSecond += 1;
            PostTimer("Recording", PostSecond);
        }
        private void SaveVideo()
        {
            _timer = null;
            PostFunctionaInfo?.Invoke("FunctionActionStatus", this, false);
            this.RequestRefreshMenu(this, this.IsPrimaryAction);
            // The finish delegate is called after the generator is closed, so the host sees a
            // completed file.
            finishRecordingVideo();
        }      

        void _timer_Tick(object sender, EventArgs e)
        {
            try
            {
                // The icon type is Pause only when not paused, so this check also stops frames
                // from being written while paused.
                if (this.ActionCamera != null && this.SecondFunctionType == VLFunctionButton.FunctionIconType.Pause)
                {
                    if (this.isWritingFrame == false)
                    {
                        this.isWritingFrame = true;
                    }
                    else
                    {
                        return;
                    }

                    if (CaptureWriteableBitmap != null)
                    {
                        // The supplied image is cloned and wrapped in a WriteableBitmap, and its
                        // back buffer pointer is passed to the generator.
                        WriteableBitmap wb = new WriteableBitmap(getImageForVideo().Clone());
                        videoGenerator.WriteFrame(wb.BackBuffer);
                    }
                    this.isWritingFrame = false;
                }
            }
            catch (System.Exception)
            {
                // Clearing the flag after a failure lets later ticks keep writing; otherwise one
                // exception would stop all frames.
                this.isWritingFrame = false;
            }
        }
        #region PostTimer
        private void PostTimer(string statusInfo, Int64 second)
        {
            string timerString = string.Empty;
            if ((second / 60 / 60) > 0)
            {
                // With an hour or more the string is HH:MM:SS, e.g. 3725 s gives 1 hour, 62 − 60 =
                // 2 minutes, 5 s, shown as "01:02:05".
                timerString = string.Format("{0:00}:{1:00}:{2:00}", (second / 60 / 60), ((second / 60) - 60 * (second / 60 / 60)), (second % 60));
            }
            else
            {
                // Under an hour only MM:SS is shown, e.g. 125 s gives "02:05".
                timerString = string.Format("{0:00}:{1:00}", ((second / 60) - 60 * (second / 60 / 60)), (second % 60));
            }
            PostFunctionaInfo?.Invoke("FunctionInfo", this, string.Format("{1}",statusInfo, timerString));
        }
        ~VLRecordMode()
        {

        }
        #endregion
    }

}
