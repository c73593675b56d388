/*
 * Drives a camera reached over HTTP at GatewayPath. The constructor picks one of two request
 * formats, apicgi or ipevoapicgi, from a reported API version. It then probes URLs to classify the
 * device as IZiggi, WS01 or None and sets its capability flags. setNetCamera must be called next:
 * after a ref login check it creates a polling timer and starts a BackgroundWorker watchdog, which
 * pauses the timer while the publicly settable FrameCount stays at zero, restarts it when frames
 * arrive and posts DETACH_NETCAMERA after eleven consecutive idle windows. Each IZiggi timer tick
 * turns exposure, focus and auto-exposure-lock changes into NotificationCenter posts, and the
 * Camera overrides send synchronous UrlRequest calls whose JSON Status means success when 1 for
 * apicgi and 0 for ipevoapicgi; setFormat instead sends asynchronously and commits the format,
 * fires its delegates and restarts polling in the response callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using System.IO;
using Newtonsoft.Json.Linq; 

namespace com.dormetro.Presenter.CameraKit
{
    /// <summary>
    /// Camera implementation for a network device; m_NetCameraType, chosen in the constructor and
    /// possibly reset to None by setNetCamera, gates many overrides, with WS01 answering
    /// Unsupported or false to focus, exposure and device-value calls.
    /// </summary>
    public class NetCamera : Camera 
    {
        #region used variable
        /// <summary>
        /// net camera type.
        /// </summary>
        public CameraManager.NetCameraType NetCameraType
        {
            // Read-only view of m_NetCameraType; it is None when neither constructor probe matched
            // or when setNetCamera found no login.
            get { return m_NetCameraType; }
        }
        /// <summary>
        /// A single Hashtable reused for every WIFILOGIN_MANAGER post: it is cleared and refilled
        /// with this camera under the key Camera, so a receiver that keeps the reference sees it
        /// change on the next post.
        /// </summary>
        Hashtable setWifiLoginInformation = new Hashtable();
        /// <summary>
        /// Runs the frame-count watchdog; its handlers are attached in setNetCamera, and each
        /// completed pass starts the next one from fpsBackgroundWork_RunWorkerCompleted.
        /// </summary>
        System.ComponentModel.BackgroundWorker fpsBackgroundWork = new System.ComponentModel.BackgroundWorker();
        /// <summary>
        /// Start of the current frame-counting window; as a default DateTime it lies far in the
        /// past, so the very first watchdog pass already sees a window of at least one second.
        /// </summary>
        DateTime lastDateTime = new DateTime();
        /// <summary>
        /// Time captured at the start of each watchdog pass, later copied into lastDateTime so the
        /// next window begins when this pass began.
        /// </summary>
        DateTime nextCheckTime = new DateTime();     

        bool CheckWS01()
        {
            string request;
            if (GatewayPath != null && isSupportCommand)
            {
                request = String.Format("http://{0}/api.cgi", GatewayPath);
                // A using block over a null reference is legal in C# and simply skips Dispose, so
                // the null check inside still decides the result.
                using (var responesResult = UrlRequest(request))
                {
                    if (responesResult != null)
                    {
                      if(responesResult.StatusCode == HttpStatusCode.OK)
                       {
                           // The image probe is made only after api.cgi answered 200, so a host
                           // serving just one of the two URLs is not classed as WS01.
                           request = String.Format("http://{0}/images/cmenu10.png", GatewayPath);
                           using (var responesResult1 = UrlRequest(request))
                           {
                               if (responesResult1 != null)
                               {
                                   if (responesResult1.StatusCode == HttpStatusCode.OK)
                                   {
                                       return true;
                                   }
                                   else
                                   {
                                       return false;
                                   }
                               }
                               else
                               {
                                   return false;
                               }
                           }
                     
                        }
                        else
                        {
                            return false;
                        }

                    }
                    else
                    {
                        return false;
                    }
                }

            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// IZiggi probe: which URL it checks depends on APIFormat, so it is only meaningful after
        /// the constructor has chosen the format. Any status other than 200 OK, a null response,
        /// APIFormat None or a missing gateway gives false.
        /// </summary>
        bool CheckIZiggi()
        {
            string request;
            if (GatewayPath != null && isSupportCommand)
            {
                switch (APIFormat)
                { 
                    // The apicgi format is recognised by the host serving images/info.png with 200
                    // OK.
                    case APIFormatType.apicgi:
                        request = String.Format("http://{0}/images/info.png", GatewayPath);
                        using (var responesResult = UrlRequest(request))
                        {
                            if (responesResult != null)
                            {
                                if (responesResult.StatusCode == HttpStatusCode.OK)
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                    // The ipevoapicgi format is recognised by its ipevoapi.cgi endpoint answering
                    // 200 OK to a request without parameters.
                    case APIFormatType.ipevoapicgi:
                        request = String.Format("http://{0}/ipevoapi.cgi", GatewayPath);
                        using (var responesResult1 = UrlRequest(request))
                        {
                            if (responesResult1 != null)
                            {
                                if (responesResult1.StatusCode == HttpStatusCode.OK)
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                    // APIFormat None, or any other value, never counts as an IZiggi.
                    default:
                        return false;
                }

            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// net camera setting url.
        /// </summary>
        public string SettingUrl
        {
            get { return "http://" + GatewayPath; }
        }


        /// <summary>
        /// Shared resolution cache filled by getAllResolution; supportedFormats hands out this same
        /// list instance, so a later refresh clears and refills what earlier callers hold.
        /// setFormat treats an empty list as not yet fetched.
        /// </summary>
        public List<VideoResolutionFormat> allResolutionList = new List<VideoResolutionFormat>();

        /// <summary>
        /// Stores the identity, then makes blocking HTTP calls: one to learn the API version and up
        /// to four probes, so construction lasts as long as those requests. No timer or worker is
        /// started here; setNetCamera does that.
        /// </summary>
        public NetCamera(string routerName, String gatewayPath, IPEndPoint deviceIPEndPoint)      
        {
            cameraName = routerName;
            GatewayPath = gatewayPath;
            DeviceIPEndPoint = deviceIPEndPoint;
            string request;
            // Without a gateway or command support the version query is skipped and APIFormat
            // keeps its current value, which then alone decides whether the probes below run.
            if (GatewayPath != null && isSupportCommand)
            {
                // Asks the device for its API version; the JSON reply carries Status and API
                // Version fields.
                request = String.Format("http://{0}/set_hid.cgi?command=12", GatewayPath);
                var responesResult1 = UrlRequest(request);
                // Version assumed when the device gives no answer, a non-200 status or a Status
                // other than 1; 1.0 selects the apicgi format below.
                double APIVersion = 1.0;
                if (responesResult1 != null)
                {
                    if (responesResult1.StatusCode == HttpStatusCode.OK)
                    {
                        using (var res = responesResult1)
                        {
                            if (res.StatusCode == HttpStatusCode.OK)
                            {

                                using (var responesReader = new StreamReader(res.GetResponseStream()))
                                {

                                    String responesData = responesReader.ReadToEnd();
                                    var responseObj = JObject.Parse(responesData);

                                    // Only a Status of 1 makes the reported version count. A body
                                    // that is not JSON, or a missing field, throws out of the
                                    // constructor, since nothing here catches it.
                                    if (int.Parse(responseObj["Status"].ToString()) == 1)
                                    {
                                        APIVersion = (double)responseObj["API Version"];
                                    }
                                }
                            }

                        }

                    }
                }
              
                // Strictly greater than 1.4: a device reporting 1.5 uses ipevoapi.cgi with account
                // and password in the query string, while 1.4 or the 1.0 default stays on api.cgi
                // and set_hid.cgi.
                if (APIVersion > 1.4)
                {
                    APIFormat = APIFormatType.ipevoapicgi;
                }
                else
                {
                    APIFormat = APIFormatType.apicgi;
                }
            }
            // IZiggi is tried before WS01, so a device that would pass both probes is treated as
            // IZiggi.
            if (APIFormat != APIFormatType.None)
            {
                if (CheckIZiggi())
                {
                    m_NetCameraType = CameraManager.NetCameraType.IZiggi;
                    // IZiggi gets resolution, exposure and auto-exposure enabled; other capability
                    // entries keep whatever values m_Capability already held.
                    m_Capability[Capability.Resolution] = true;
                    m_Capability[Capability.Exposure] = true;
                    m_Capability[Capability.AutoExposure] = true;
                }
                else if (CheckWS01())
                {
                    m_NetCameraType =CameraManager.NetCameraType.WS01;
                    // WS01 has resolution, manual focus, white balance and both exposure flags
                    // switched off, matching the Unsupported answers the focus and exposure
                    // overrides give for this type.
                    m_Capability[Capability.Resolution] = false;
                    m_Capability[Capability.ManualFocus] = false;
                    m_Capability[Capability.WhiteBalance] = false;
                    m_Capability[Capability.Exposure] = false;
                    m_Capability[Capability.AutoExposure] = false;

                }
                else
                {
                    // Neither probe matched, so setNetCamera will start no timer and no watchdog.
                    m_NetCameraType = CameraManager.NetCameraType.None;
                }             
            }
         }

        /// <summary>
        /// Second step after construction: returns the login result and, only when logged in and
        /// the type is not None, creates the polling timer and starts the frame watchdog. The timer
        /// is created stopped; it is first started by the watchdog once frames are counted, or by a
        /// completed format change. Each call attaches the event handlers again, so the handlers
        /// run once per call made.
        /// </summary>
        public bool setNetCamera()
        {
            bool isLgogin = false;
            // checkLoginStatus fills isLgogin through the ref argument; it starts false, so
            // anything that leaves it unset counts as not logged in.
            checkLoginStatus(ref isLgogin);
         
            // A failed login demotes the camera to None, which also makes later setFormat calls
            // answer Unsupported.
            if (isLgogin == false)
            {
                m_NetCameraType = CameraManager.NetCameraType.None;
            }
            if (m_NetCameraType != CameraManager.NetCameraType.None)
            {
                if (m_NetCameraType == CameraManager.NetCameraType.IZiggi)
                {

                    // IZiggi cameras are polled every 1500 ms for exposure, focus and lock state.
                    pollingTimers = new System.Timers.Timer(1500);

                }
                else if(m_NetCameraType == CameraManager.NetCameraType.WS01)
                {
                    // WS01 cameras are polled every 3000 ms, each tick re-running the reachability
                    // probe.
                    pollingTimers = new System.Timers.Timer(3000);
                }
                // Only the IZiggi and WS01 branches above assign pollingTimers before the handler
                // is attached.
                pollingTimers.Elapsed += new System.Timers.ElapsedEventHandler(pollingTimers_Elapsed);
                fpsBackgroundWork.DoWork += new System.ComponentModel.DoWorkEventHandler(fpsBackgroundWork_DoWork);
                fpsBackgroundWork.WorkerSupportsCancellation = true;
                fpsBackgroundWork.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(fpsBackgroundWork_RunWorkerCompleted);

                // With isSupportCommand false no watchdog pass is started here, and the completed
                // handler would not reschedule one either.
                if (!fpsBackgroundWork.IsBusy && isSupportCommand)
                {
                    fpsBackgroundWork.RunWorkerAsync();
                }
            }
            return  isLgogin;
        }

        #endregion

        #region also known as device removed
        /// <summary>
        /// lost connect device and call destory.
        /// </summary>
        public override void prepareToDetach()
        {
            // All teardown lives in DeviceDisconnected; the finalizer repeats only the timer part.
            DeviceDisconnected();
        }

         /// <summary>
         /// Stops and disposes the polling timer, then requests cancellation of the watchdog.
         /// Cancellation is requested only while the worker is busy; a pass that then checks
         /// CancellationPending ends as cancelled, and a cancelled pass is not restarted by
         /// fpsBackgroundWork_RunWorkerCompleted.
         /// </summary>
         private void DeviceDisconnected()
        {
            if (pollingTimers != null)
            {
                pollingTimers.Stop();
                pollingTimers.Dispose();
            }

            if (fpsBackgroundWork != null && fpsBackgroundWork.IsBusy)
            {
                fpsBackgroundWork.CancelAsync();
                fpsBackgroundWork.Dispose();
            }

        }

        #endregion 

        #region fpsChange

        /// <summary>
        /// get or set fps count. (frame count)
        /// </summary>
        private int m_frameCount=0;
      
        /// <summary>
        /// count fps,get or set fps count
        /// </summary>
        public int FrameCount
        {
            // The watchdog reads this once a window has lasted a second or more and then sets it
            // back to 0, so it acts as a per-window frame count for whoever updates it.
            get { return m_frameCount; }
            set { m_frameCount = value; }
        }
        /// <summary>
        /// Consecutive windows that ended with no frames; reset to 0 by any window with frames and
        /// after a detach post.
        /// </summary>
        int checkFrameCount=0;
        /// <summary>
        /// Set when the watchdog posts DETACH_NETCAMERA so the completed handler stops
        /// rescheduling; that handler clears it again.
        /// </summary>
        bool isStopCheckFrame = false;
        /// <summary>
        /// One watchdog pass on the BackgroundWorker's thread. It does work only once a second or
        /// more has passed since lastDateTime; otherwise it returns at once and
        /// fpsBackgroundWork_RunWorkerCompleted starts another pass, so checks repeat continuously.
        /// Example: eleven consecutive windows with FrameCount 0 take checkFrameCount from 1 to 11,
        /// and the eleventh, being over 10, posts DETACH_NETCAMERA; windows one to ten only stop
        /// the polling timer.
        /// </summary>
        private void fpsBackgroundWork_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {   
            // Setting e.Cancel makes RunWorkerCompleted report Cancelled, which ends the
            // reschedule loop.
            if (fpsBackgroundWork.CancellationPending)
            {
                e.Cancel = true;
                return;
            }
            // Taken before the measurement so the next window begins at the start of this pass
            // rather than after the work below.
            nextCheckTime = DateTime.Now;
            TimeSpan ts= DateTime.Now - lastDateTime;
            if (ts.TotalSeconds >= 1)
            {
                // Zero or a negative count both mean no frames arrived in this window.
                if (FrameCount <= 0)
                {
                    checkFrameCount++;
                    if (checkFrameCount > 10)
                    {
                        // The camera is only reported for detaching through the notification
                        // center; nothing is torn down here, and checkFrameCount restarts at 0.
                        ToolKit.NotificationCenter.defaultCenter.postNotification("DETACH_NETCAMERA", this, null);
                        isStopCheckFrame = true;
                        checkFrameCount = 0;
                      
                    }
                    else
                    {
                        // While frames are missing the polling timer is paused, so no status
                        // requests are sent until frames are counted again.
                        if (pollingTimers != null)
                        {
                            if (pollingTimers.Enabled) { 
                           pollingTimers.Stop(); }
                        }
                    }
                }
                else
                {
                     // Frames arrived: the idle streak resets and the polling timer is started if
                     // stopped, which is also how the timer created by setNetCamera first starts.
                     checkFrameCount = 0;
                     if (pollingTimers != null)
                     {
                         if (!pollingTimers.Enabled) { pollingTimers.Start(); }
                     }
                }
                double nowFrameTime = (DateTime.Now - lastDateTime).TotalSeconds;
                // The next window starts at nextCheckTime, the moment this pass began.
                lastDateTime = nextCheckTime;
                double fps = FrameCount / nowFrameTime;
                // Clears the count so the next window counts from zero.
                FrameCount = 0;
            }
        }

        /// <summary>
        /// Keeps the watchdog looping: unless a detach was just posted, it starts another pass when
        /// the worker is idle, commands are supported and the pass was not cancelled. After a
        /// detach the loop stops and isStopCheckFrame is reset, so the flag is ready for a later
        /// start.
        /// </summary>
        private void fpsBackgroundWork_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (isStopCheckFrame == false)
            {
                if (!fpsBackgroundWork.IsBusy && isSupportCommand && !e.Cancelled)
                {
                    fpsBackgroundWork.RunWorkerAsync();
                }
            }
            else
            {
                isStopCheckFrame = false;
            }
        }

        #endregion
        /// <summary>
        /// Created in setNetCamera with an interval chosen by camera type; started and stopped by
        /// the watchdog and by setFormat, disposed in DeviceDisconnected and the finalizer.
        /// </summary>
        private System.Timers.Timer pollingTimers;
        /// <summary>
        /// Device classification set by the constructor; None stops setNetCamera from starting
        /// anything and makes setFormat answer Unsupported.
        /// </summary>
        private CameraManager.NetCameraType m_NetCameraType;
       
        /// <summary>
        /// Timer tick on a pool thread. For WS01 it re-runs the reachability probe. For IZiggi it
        /// reads the status reply and posts CAMERA_EXPOSURE_CHANGE when exposure or the lock state
        /// changes, HID_S_AF or HID_C_AF from Focus Mode on every successful poll, and
        /// HID_FOCUS_BEGIN or HID_FOCUS_FINISH as Focus Status goes to 1 and back to 0. The empty
        /// catch swallows every exception in the tick, including network and JSON errors.
        /// </summary>
        private void pollingTimers_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // WS01 ticks only repeat the probe; no notification comes from them.
                if (m_NetCameraType == CameraManager.NetCameraType.WS01)
                {
                    CheckWS01();

                }
                else if (m_NetCameraType == CameraManager.NetCameraType.IZiggi)
                {
                    // Same preconditions as the direct device calls; without them an IZiggi tick
                    // does nothing.
                    if (GatewayPath != null && isSupportCommand)
                    {
                        string request = "";

                        // apicgi sends the command without credentials; ipevoapicgi puts account
                        // and password in the query string and writes the command as 0x0A.
                        switch (APIFormat)
                        {
                            case APIFormatType.apicgi:
                                request = String.Format("http://{0}/set_hid.cgi?command=10", GatewayPath);                               
                                break;
                            case APIFormatType.ipevoapicgi:
                                request = String.Format("http://{0}/ipevoapi.cgi?id={1}&pwd={2}&command=0x0A", GatewayPath, NetDeviceAccount, NetDevicePassword);                               
                                break;
                        }
  
                        var responesResult = UrlRequest(request);
                        if (responesResult != null)
                        {
                            if (responesResult.StatusCode == HttpStatusCode.OK)
                            {
                                using (var res = responesResult)
                                {
                                    if (res.StatusCode == HttpStatusCode.OK)
                                    {                      
                                    using (var responesReader = new StreamReader(res.GetResponseStream()))
                                    {

                                        String responesData = responesReader.ReadToEnd();
                                        var responseObj = JObject.Parse(responesData);
                                        int exposureValue = int.Parse(responseObj["Status"].ToString());                                         
                                        // Success codes differ by format: Status 1 for apicgi,
                                        // Status 0 for ipevoapicgi.
                                        bool isNetWorkSuccess = false;
                                        switch (APIFormat)
                                        {
                                            case APIFormatType.apicgi:
                                                isNetWorkSuccess = (int.Parse(responseObj["Status"].ToString()) == 1);
                                                break;
                                            case APIFormatType.ipevoapicgi:
                                                isNetWorkSuccess = (int.Parse(responseObj["Status"].ToString()) == 0);
                                                // An ipevoapicgi Status above 1 ends the tick with
                                                // no notification; Status 1 falls through with
                                                // isNetWorkSuccess false, which skips all the state
                                                // handling below.
                                                if(int.Parse(responseObj["Status"].ToString())>1)
                                                {
                                                    return;
                                                }
                                                break;
                                        }
                                        // Snapshot of the lock before it is refreshed below, so a
                                        // change is detected and posted once.
                                        bool oldExpoLock = netCamera_auto_exposure_isLock;
                                        if (isNetWorkSuccess)
                                        {
                                            // lastExposureValue starts at -1, so the first
                                            // successful poll posts the current exposure unless
                                            // the device reports -1; after that only a different
                                            // value posts again.
                                            if (lastExposureValue != int.Parse(responseObj["Exposure"].ToString()))
                                            {
                                                lastExposureValue = int.Parse(responseObj["Exposure"].ToString());
                                                Hashtable hashTable = new Hashtable();
                                                hashTable.Add("Camera", this);
                                                hashTable.Add("ExposureValue", lastExposureValue);
                                                hashTable.Add("Lock", netCamera_auto_exposure_isLock);
                                                ToolKit.NotificationCenter.defaultCenter.postNotification("CAMERA_EXPOSURE_CHANGE", this, hashTable);                                                
   
                                            }
                                            // Posted on every successful tick, not only on change:
                                            // 0 sends HID_S_AF and 1 sends HID_C_AF, and other
                                            // values post nothing.
                                            switch (int.Parse(responseObj["Focus Mode"].ToString()))
                                            {
                                                case 0:
                                                    Hashtable hashtable3 = new Hashtable();
                                                    hashtable3.Add("Camera", this);
                                                    hashtable3.Add("FocusMode", 0);
                                                    ToolKit.NotificationCenter.defaultCenter.postNotification("HID_S_AF", this, hashtable3);
                                                    break;
                                                case 1: 
                                                    Hashtable hashtable2 = new Hashtable();
                                                    hashtable2.Add("Camera", this);
                                                    hashtable2.Add("FocusMode", 1);
                                                    ToolKit.NotificationCenter.defaultCenter.postNotification("HID_C_AF", this, hashtable2);
                                                    break;
                                            }
                                            // oldFocusStatus follows the device only while no
                                            // focus run is being tracked; once isFocusButtonPress
                                            // is set it is held until the run finishes.
                                            if (isFocusButtonPress == false)
                                            {
                                                oldFocusStatus = int.Parse(responseObj["Focus Status"].ToString());
                                            }
                                            // Trace: tick 1 reports Focus Status 1, so
                                            // oldFocusStatus becomes 1, tracking starts and
                                            // HID_FOCUS_BEGIN is posted, setting oldFocusStatus to
                                            // 0; tick 2 still reports 1 but oldFocusStatus is 0,
                                            // so nothing is posted; tick 3 reports 0, so
                                            // HID_FOCUS_FINISH is posted and tracking ends.
                                            if (oldFocusStatus == 1) { isFocusButtonPress = true; }
                                            if (isFocusButtonPress == true)
                                            {
                                                switch (int.Parse(responseObj["Focus Status"].ToString()))
                                                {
                                                    case 0:
                                                        isFocusButtonPress = false;
                                                        Hashtable hashtable = new Hashtable();
                                                        hashtable.Add("Camera", this);
                                                        hashtable.Add("FocusStatus", 1);
                                                        ToolKit.NotificationCenter.defaultCenter.postNotification("HID_FOCUS_FINISH", this, hashtable);
                                                      break;
                                                    case 1:
                                                        if ( oldFocusStatus == 1)
                                                        {
                                                            oldFocusStatus = 0;
                                                           Hashtable hashtable1 = new Hashtable();
                                                           hashtable1.Add("Camera", this);
                                                           hashtable1.Add("FocusStatus", 0);
                                                           ToolKit.NotificationCenter.defaultCenter.postNotification("HID_FOCUS_BEGIN", this, hashtable1);
                                                        }
                                                     break;
                                                }
                                            }
                                            // Refreshes netCamera_auto_exposure_isLock: apicgi
                                            // needs a second request, while ipevoapicgi already
                                            // returned Auto Exposure in the status reply. Only the
                                            // values 0 and 1 change the field.
                                            if (isSupportCommand)
                                            {
                                                switch (APIFormat)
                                                {
                                                    case APIFormatType.apicgi:
                                                        // This second reply is parsed on its own, and its
                                                        // own Status must be 1 for the lock state to be
                                                        // updated.
                                                        request = String.Format("http://{0}/set_hid.cgi?command=11", GatewayPath);                                                      
                                                        var responesResult1 = UrlRequest(request);
                                                        if (responesResult1 != null)
                                                        {
                                                            if (responesResult1.StatusCode == HttpStatusCode.OK)
                                                            {
                                                                using (var res1 = responesResult1)
                                                                {
                                                                    if (res1.StatusCode == HttpStatusCode.OK)
                                                                    {

                                                                        using (var responesReader1 = new StreamReader(res1.GetResponseStream()))
                                                                        {

                                                                            String responesData1 = responesReader1.ReadToEnd();
                                                                            var responseObj1 = JObject.Parse(responesData1);

                                                                            if (int.Parse(responseObj1["Status"].ToString()) == 1)
                                                                            {
                                                                                if (int.Parse(responseObj1["Auto Exposure"].ToString()) == 0)
                                                                                {
                                                                                    netCamera_auto_exposure_isLock = false;
                                                                                }
                                                                                else if (int.Parse(responseObj1["Auto Exposure"].ToString()) == 1)
                                                                                {
                                                                                    netCamera_auto_exposure_isLock = true;
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }

                                                            }
                                                        }
                                                        break;
                                                    case APIFormatType.ipevoapicgi:
                                                        if (int.Parse(responseObj["Auto Exposure"].ToString()) == 0)
                                                        {
                                                            netCamera_auto_exposure_isLock = false;
                                                        }
                                                        else if (int.Parse(responseObj["Auto Exposure"].ToString()) == 1)
                                                        {
                                                            netCamera_auto_exposure_isLock = true;
                                                        }
                                                        break;
                                                }
                         
                                                // Posts the same CAMERA_EXPOSURE_CHANGE notification
                                                // as an exposure change, carrying the last known
                                                // exposure together with the new lock state.
                                                if (oldExpoLock != netCamera_auto_exposure_isLock)
                                                {
                                                    Hashtable hashTable2 = new Hashtable();
                                                    hashTable2.Add("Camera", this);
                                                    hashTable2.Add("ExposureValue", lastExposureValue);
                                                    hashTable2.Add("Lock", netCamera_auto_exposure_isLock);
                                                    ToolKit.NotificationCenter.defaultCenter.postNotification("CAMERA_EXPOSURE_CHANGE", this, hashTable2);                                                   
                                                }
                                            }

                                        }
                                    }
                                }
                                }

                            }
                            
                        }
                    }
                }

            }
            catch
            {
            }
        }
        /// <summary>
        /// Last exposure posted by the polling tick; -1 means none posted yet.
        /// </summary>
        int lastExposureValue = -1;
        /// <summary>
        /// Focus Status captured when a focus run is first seen; -1 until the first successful
        /// IZiggi poll.
        /// </summary>
        int oldFocusStatus = -1;
        /// <summary>
        /// True while a focus run reported by the device is tracked between its begin and finish
        /// notifications.
        /// </summary>
        bool isFocusButtonPress = false;
     
       #region -  destory the net camera timer 

        /// <summary>
        /// dispose the net camera timer.
        /// </summary>
        ~NetCamera()
        {
            // Only the timer is released here; the watchdog worker is handled by
            // DeviceDisconnected.
            if (pollingTimers != null)
            {
                pollingTimers.Stop();
                pollingTimers.Dispose();
            }
        }

        #endregion destory the net camera timer

        #region - override property 


        #endregion - override property

        /// <summary>
        /// net camera setting.
        /// </summary>
        public enum deviceSetItem
        {
            /// <summary>
            /// Each member's numeric value is sent as the command parameter by SetDeviceValue, in
            /// decimal for both API formats.
            /// </summary>
            Power = 1,
            ExposureLock = 2,
            Exposure = 3,
            Focus = 4
        }

        /// <summary>
        /// camera setting item.
        /// </summary>
        /// <param name="item">items</param>
        /// <param name="value">item value</param>
        /// <returns>true: success, false: failed</returns>
        private bool SetDeviceValue(deviceSetItem item, int value)
        {
            // WS01 never accepts device values, so callers get false without any request.
            if (m_NetCameraType == CameraManager.NetCameraType.WS01)
            {

                return false;
            }
            // Builds the command URL, appends value when it is non-negative, and reports whether
            // the JSON Status signals success for the current format.
            if (GatewayPath != null && isSupportCommand)
            {
                string request = "";

                switch (APIFormat)
                {
                    case APIFormatType.apicgi:
                        request = String.Format("http://{0}/set_hid.cgi?command={1}", GatewayPath, ((int)item).ToString());
                        break;
                    case APIFormatType.ipevoapicgi:
                        request = String.Format("http://{0}/ipevoapi.cgi?id={1}&pwd={2}&command={3}", GatewayPath, NetDeviceAccount, NetDevicePassword, ((int)item).ToString());
                        break;
                }
                // A negative value is how callers send a command without a value: setFocus passes
                // -1, so its request ends at command=4. Example: Exposure with value 5 on apicgi
                // gives set_hid.cgi?command=3&value=5.
                if ((value >= 0) && (value.ToString() != null))
                {
                    request += String.Format("&value={0}", value.ToString());
                }
                // A null response, a non-200 status or an unrecognised APIFormat all end in false;
                // a body that cannot be parsed throws to the caller.
                var responesResult = UrlRequest(request);
                if (responesResult == null)
                {
                    return false;
                }
                if (responesResult.StatusCode == HttpStatusCode.OK)
                {
                    using (var res = responesResult)
                    {
                        if (res.StatusCode == HttpStatusCode.OK)
                        {

                            using (var responesReader = new StreamReader(res.GetResponseStream()))
                            {

                                String responesData = responesReader.ReadToEnd();
                                var responseObj = JObject.Parse(responesData);

                                // Status 1 means success for apicgi and 0 for ipevoapicgi, the
                                // same convention as the polling tick.
                                switch (APIFormat)
                                {
                                    case APIFormatType.apicgi:
                                        return int.Parse(responseObj["Status"].ToString()) == 1;
                                    case APIFormatType.ipevoapicgi:
                                        int getStatus = int.Parse(responseObj["Status"].ToString());

                                        return int.Parse(responseObj["Status"].ToString()) == 0;
                                    default:
                                        return false;

                                }
                            }
                        }
                    }
                }
            }
            return false;
    
        }
        #region -  get all Resolution
        /// <summary>
        /// get all the resolution.
        /// </summary>
        /// <returns>return allResolution List</returns>
        public List<VideoResolutionFormat> getAllResolution(String gatewayPath, ref bool isLogin)
        {
            // Needs gateway, account and password to be non-null; otherwise isLogin is set false
            // and the cache is returned as it was. On a 200 reply the cache is cleared and
            // rebuilt, and the same list instance is returned in every case.
            if (gatewayPath != null && NetDeviceAccount != null && NetDevicePassword != null && isSupportCommand)
            {
                string request = "";

                switch(APIFormat)
                {
                    case APIFormatType.apicgi:
                        request = String.Format("http://{0}/api.cgi?id={1}&pwd={2}&camlist=1", GatewayPath, NetDeviceAccount, NetDevicePassword); 
                        break;
                    case APIFormatType.ipevoapicgi:
                        request = String.Format("http://{0}/ipevoapi.cgi?id={1}&pwd={2}&command=0x2B", GatewayPath, NetDeviceAccount, NetDevicePassword);
                        break;
                }        

                // A null response returns the cache without touching isLogin, so the caller's
                // initial value stands.
                var responesResult = UrlRequest(request);
                if (responesResult == null)
                {
                    return allResolutionList;
                }                
                if (responesResult.StatusCode == HttpStatusCode.OK)
                {
                    using (var res = responesResult)
                    {
                        if (res.StatusCode == HttpStatusCode.OK)
                        {
                            using (var responesReader = new StreamReader(res.GetResponseStream()))
                            {
                                String responesData = responesReader.ReadToEnd();
                                var responseObj = JObject.Parse(responesData);
                                VideoResolutionFormat format;
                                JArray cameraParameters;
                                // Cleared before parsing, so a failed login leaves the list empty
                                // rather than stale.
                                if (allResolutionList.Count != 0)
                                {
                                    allResolutionList.Clear();
                                }
                                    switch (APIFormat)
                                    {
                                        case APIFormatType.apicgi:
                                            // apicgi reports login success as login 0 and lists
                                            // resolutions in the CAM array.
                                            if (int.Parse(responseObj["login"].ToString()) == 0)
                                            {
                                                isLogin = true;
                                                cameraParameters = (JArray)responseObj["CAM"];
                                                for (int i = 0; i < cameraParameters.Count; i++)
                                                {
                                                    // Example entry: resolution 1280x720 and fps 30.0
                                                    // become width 1280, height 720 and fps 30; any
                                                    // fractional part of fps is dropped.
                                                    String[] resolution = cameraParameters[i]["resolution"].ToString().Split('x');
                                                    String[] fps = cameraParameters[i]["fps"].ToString().Split('.');
                                                    // format is a struct local, so each Add stores a
                                                    // copy and refilling it for the next entry leaves
                                                    // earlier items unchanged. Every entry is tagged
                                                    // MJPG.
                                                    format.width = int.Parse(resolution[0]);
                                                    format.height = int.Parse(resolution[1]);
                                                    format.fps = int.Parse(fps[0]);
                                                    format.mediaType = DirectShowLib.MediaSubType.MJPG;
                                                    allResolutionList.Add(format);

                                                }
                                                // Moves only the first entry into place by width,
                                                // then reverses. Example: widths 1024, 640, 1280,
                                                // 1920 leave 640, 1280, 1920 after removal; 1024
                                                // goes before 1280, the first wider entry, and
                                                // reversing gives 1920, 1280, 1024, 640. The result
                                                // is descending only if the device lists the
                                                // remaining entries in ascending width.
                                                if (allResolutionList.Count > 0)
                                                {
                                                    VideoResolutionFormat firstFormat = allResolutionList[0];
                                                    allResolutionList.RemoveAt(0);
                                                    // i runs up to Count inclusive so the entry is
                                                    // appended when nothing is wider.
                                                    for (int i = 0; i <= allResolutionList.Count; i++)
                                                    {
                                                        if (i == allResolutionList.Count || allResolutionList[i].width > firstFormat.width)
                                                        {
                                                            allResolutionList.Insert(i, firstFormat);
                                                            break;
                                                        }

                                                    }
                                                    allResolutionList.Reverse();
                                                }
                                            }
                                            else
                                            {
                                                // A non-zero login posts WIFILOGIN_MANAGER carrying
                                                // this camera, and the list stays empty.
                                                isLogin = false;
                                                setWifiLoginInformation.Clear();
                                                setWifiLoginInformation.Add("Camera", this);
                                                ToolKit.NotificationCenter.defaultCenter.postNotification("WIFILOGIN_MANAGER", this, setWifiLoginInformation);
                                            }
                                            break;
                                        case APIFormatType.ipevoapicgi:
                                            // ipevoapicgi uses Status 0 for success and Status 1
                                            // for a login failure; any other Status leaves the
                                            // list empty and isLogin as the caller set it.
                                            if (int.Parse(responseObj["Status"].ToString()) == 0)
                                            {
                                                isLogin = true;
                                                cameraParameters = (JArray)responseObj["resolutions"];
                                                for (int i = 0; i < cameraParameters.Count; i++)
                                                {
                                                    String[] resolution = cameraParameters[i]["resolution"].ToString().Split('x');
                                                    String[] fps = cameraParameters[i]["fps"].ToString().Split('.');
                                                    format.width = int.Parse(resolution[0]);
                                                    format.height = int.Parse(resolution[1]);
                                                    format.fps = int.Parse(fps[0]);
                                                    format.mediaType = DirectShowLib.MediaSubType.MJPG;
                                                    allResolutionList.Add(format);

                                                }
                                                if (allResolutionList.Count > 0)
                                                {
                                                    VideoResolutionFormat firstFormat = allResolutionList[0];
                                                    allResolutionList.RemoveAt(0);
                                                    for (int i = 0; i <= allResolutionList.Count; i++)
                                                    {
                                                        if (i == allResolutionList.Count || allResolutionList[i].width > firstFormat.width)
                                                        {
                                                            allResolutionList.Insert(i, firstFormat);
                                                            break;
                                                        }

                                                    }
                                                    allResolutionList.Reverse();
                                                }
                                            }
                                            else if (int.Parse(responseObj["Status"].ToString()) == 1)
                                            {
                                                isLogin = false;
                                                setWifiLoginInformation.Clear();
                                                setWifiLoginInformation.Add("Camera", this);
                                                ToolKit.NotificationCenter.defaultCenter.postNotification("WIFILOGIN_MANAGER", this, setWifiLoginInformation);
                                            }
                                            break;
                                    }

                                }
                                // Reached for every 200 reply whatever the login outcome, so
                                // callers must check isLogin.
                                return allResolutionList;
                        }
                        
                    }

                }
                else 
                {
                    // A reply other than 200 counts as not logged in.
                    isLogin = false;
                    return allResolutionList;                
                }
            }
            isLogin = false;
            return allResolutionList;
        }
        #endregion

        /// <summary>
        /// Asks the device for its current resolution as a Size. A null response falls back to
        /// m_videoFormat's size, as does an ipevoapicgi Status other than 0 or 1. A login failure
        /// posts WIFILOGIN_MANAGER and returns an empty 0 by 0 Size, which is also returned for a
        /// missing gateway or a non-200 reply.
        /// </summary>
        private System.Drawing.Size getCurrentResolution(ref bool isLogin)
        {
            System.Drawing.Size returnMothodValue = new System.Drawing.Size();

            if (GatewayPath != null && isSupportCommand)
            {
                string request = "";

                switch (APIFormat)
                {
                    case APIFormatType.apicgi:
                        request = String.Format("http://{0}/api.cgi?id={1}&pwd={2}&get_resolution=1", GatewayPath, NetDeviceAccount, NetDevicePassword);
                        break;
                    case APIFormatType.ipevoapicgi:
                        request = String.Format("http://{0}/ipevoapi.cgi?id={1}&pwd={2}&command=0x2A", GatewayPath, NetDeviceAccount, NetDevicePassword);
                        break;
                }        

                var responesResult = UrlRequest(request);
                if (responesResult == null)
                {
                    returnMothodValue = new System.Drawing.Size(m_videoFormat.width, m_videoFormat.height);
                    return returnMothodValue;
                }
                if (responesResult.StatusCode == HttpStatusCode.OK)
                {
                    using (var res = responesResult)
                    {
                        if (res.StatusCode == HttpStatusCode.OK)
                        {

                            using (var responesReader = new StreamReader(res.GetResponseStream()))
                            {

                                String responesData = responesReader.ReadToEnd();
                                var responseObj = JObject.Parse(responesData);
                                JArray cameraParameters;
                                String responseResolution;
                                String[] getResolution;
                                String Resolution;
                                String[] AjResolution;
                                switch (APIFormat)
                                {
                                    case APIFormatType.apicgi:
                                        if (int.Parse(responseObj["login"].ToString()) == 0)
                                        {
                                            // apicgi nests the answer in the first element of
                                            // GET_RESOLUTION as text such as 1920x1080.
                                            cameraParameters = (JArray)responseObj["GET_RESOLUTION"];
                                            responseResolution = cameraParameters[0]["resolution"].ToString();
                                            getResolution = responseResolution.Split('x');
                                            returnMothodValue = new System.Drawing.Size(int.Parse(getResolution[0].ToString()), int.Parse(getResolution[1].ToString()));

                                        }
                                        else
                                        {
                                            setWifiLoginInformation.Clear();
                                            setWifiLoginInformation.Add("Camera", this);
                                            ToolKit.NotificationCenter.defaultCenter.postNotification("WIFILOGIN_MANAGER", this, setWifiLoginInformation);
                                        }
                                        break;
                                    case APIFormatType.ipevoapicgi:
                                        if (int.Parse(responseObj["Status"].ToString()) == 0)
                                        {
                                            // ipevoapicgi returns the resolution directly as a
                                            // top-level Resolution string in the same WxH form.
                                            Resolution = responseObj["Resolution"].ToString();

                                            AjResolution = Resolution.Split('x');
                                            returnMothodValue = new System.Drawing.Size(int.Parse(AjResolution[0].ToString()), int.Parse(AjResolution[1].ToString()));

                                        }
                                        else if (int.Parse(responseObj["Status"].ToString()) == 1)
                                        {
                                            setWifiLoginInformation.Clear();
                                            setWifiLoginInformation.Add("Camera", this);
                                            ToolKit.NotificationCenter.defaultCenter.postNotification("WIFILOGIN_MANAGER", this, setWifiLoginInformation);
                                        }
                                        else
                                        {
                                            // Any other ipevoapicgi Status reports the cached
                                            // format instead of an empty size.
                                            returnMothodValue = new System.Drawing.Size(m_videoFormat.width, m_videoFormat.height);
                                        }
                                        break;
                                }
                            }

                        }
                    }

                }

            }
            return returnMothodValue;
        }

        #region -  override supportedFormats

        /// <summary>
        /// return amount of supported video formats.
        /// </summary>
        /// <returns>amount of supported video formats</returns>
        public override List<VideoResolutionFormat> supportedFormats()
        {
           // The cache is cleared first, so if the query below fails before rebuilding it, the
           // cache is left empty too.
           List<VideoResolutionFormat> returnMothodValue = new List<VideoResolutionFormat>();
           bool isLogin = false;
            if (allResolutionList.Count != 0)
            {
                allResolutionList.Clear();
            }         
              // getAllResolution returns the field itself, so this assignment keeps the same
              // instance.
              allResolutionList = getAllResolution(this.GatewayPath,ref isLogin);
            // Without a confirmed login a fresh empty list is returned; with one, callers receive
            // the shared cache, which later refreshes clear and refill.
            if (isLogin)
            {
                returnMothodValue = allResolutionList;
            }
            return returnMothodValue;
        }

        #endregion - override supportedFormats

        #region -  override setFormat
        /// <summary>
        /// set net camera video format (resolution, frame rate, media type
        /// and video frame size).
        /// </summary>
        /// <param name="format">camera supported format(width, height, mediaType)</param>
        /// <returns>succeed or failed</returns>
        public reloadStream reloadStreamDelegate;
        /// <summary>
        /// Invoked with no arguments after a set-format reply has been handled, right after
        /// refreshNetCameraResolutionDelegate.
        /// </summary>
        public delegate void reloadStream();
        public refreshNetCameraResolution refreshNetCameraResolutionDelegate;
        /// <summary>
        /// Receives m_videoFormat after a set-format reply: the new format if the device accepted
        /// it, otherwise the last accepted one.
        /// </summary>
        public delegate void refreshNetCameraResolution(VideoResolutionFormat videoFormat);
        /// <summary>
        /// Last format the device confirmed; seeded with the first requested format while its fps
        /// is still 0.
        /// </summary>
        private VideoResolutionFormat current_Format=new VideoResolutionFormat();
        private VideoResolutionFormat new_Format = new VideoResolutionFormat();
        /// <summary>
        /// Format of the most recent set request, committed to current_Format only when the reply
        /// signals success.
        /// </summary>
        private VideoResolutionFormat now_setFormat = new VideoResolutionFormat();
        /// <summary>
        /// Format reported by getFormat. setFormat sets it to the requested format at once, and the
        /// response callback overwrites it with current_Format, so a rejected request reverts it.
        /// </summary>
        protected VideoResolutionFormat m_videoFormat;
        /// <summary>
        /// Called by ResetResolution with the index in allResolutionList that matches the device's
        /// current resolution.
        /// </summary>
        public delegate void NetCamera_ResetResolution(int formatIndex);
        public NetCamera_ResetResolution NetCamera_ResetResolutionCallBack;
        /// <summary>
        /// False from the start of each setFormat call until its request is about to be sent; it
        /// does not wait for the device's reply.
        /// </summary>
        public bool videoIsReady = false;
        /// <summary>
        /// Cleared by the login response callback.
        /// </summary>
        bool isCheck = true;
        /// <summary>
        /// Only IZiggi and WS01 are handled; other types answer Unsupported. Succeeded is returned
        /// as soon as the asynchronous request is handed off, and the device's answer is processed
        /// later in ResponesCallback_SetFormat.
        /// </summary>
        public override Camera.CommandReturnValue setFormat(VideoResolutionFormat format)
        {
            
            videoIsReady = false;          
            if (m_NetCameraType == CameraManager.NetCameraType.IZiggi || m_NetCameraType == CameraManager.NetCameraType.WS01)
            {
                bool write = false;

                // An empty cache means resolutions were never fetched: the branch below fetches
                // them and answers Unsupported if the device offers none, or Failed otherwise,
                // leaving the cache filled for the next call.
                if (allResolutionList.Count > 0)
                {
                    // Recorded before any reply so getFormat reports the requested format until
                    // the callback confirms or reverts it.
                    m_videoFormat = format;

                    if (GatewayPath != null)
                    {                
                        videoIsReady = true;
                        // Polling pauses while the resolution changes; the callback's finally
                        // block starts it again.
                        if (pollingTimers != null)
                        {
                            if (pollingTimers.Enabled) { 
                            pollingTimers.Stop(); }
                        }

                        String request = "";

                        // The format goes into the URL as width x height, for example 1280x720;
                        // apicgi uses the resolution parameter of api.cgi, ipevoapicgi passes it
                        // as value with command 0x29.
                        switch (APIFormat)
                        {
                            case APIFormatType.apicgi:
                                    request = String.Format("http://{0}/api.cgi?id={1}&pwd={2}&resolution={3}x{4}",
                                         GatewayPath, NetDeviceAccount, NetDevicePassword, format.width, format.height);
                                break;
                            case APIFormatType.ipevoapicgi:
                                request = String.Format("http://{0}/ipevoapi.cgi?id={1}&pwd={2}&command=0x29&value={3}x{4}",
                                         GatewayPath, NetDeviceAccount, NetDevicePassword, format.width, format.height);
                                break;                                                                                                          
                          }
                        setFormat_WebResponse(request, format);
                        return CommandReturnValue.Succeeded;
                    }
                    return CommandReturnValue.Failed;
                }
                // This fetch also refills allResolutionList and may set write from the login
                // result, but the answer here depends only on the count.
                if (getAllResolution(this.GatewayPath, ref write).Count <= 0)
                {
                    return CommandReturnValue.Unsupported;
                }
                return CommandReturnValue.Failed;
           
            }
            return CommandReturnValue.Unsupported;
        }

        /// <summary>
        /// Records the pending format and starts the asynchronous request. current_Format has fps 0
        /// while it still holds its default value, so the first requested format becomes the
        /// fallback that a rejected request reverts to.
        /// </summary>
        private void setFormat_WebResponse(String command, VideoResolutionFormat format)
        {
            if (current_Format.fps == 0)
            {
                current_Format = format;
            }
            now_setFormat = format;      
            if (isSupportCommand)
            {
                setAsyncRequest(command, AsyncMode.resolution);
                                          
            }               
        }
        /// <summary>
        /// Selects which response callback setAsyncRequest attaches.
        /// </summary>
        enum AsyncMode
        { 
        login,
        resolution    
        }

        /// <summary>
        /// Creates a GET request with a 30-second Timeout and starts it with BeginGetResponse,
        /// passing the request as the async state for the callback; an empty or null url sends
        /// nothing. Exceptions raised while starting are caught and, if the type is not None and
        /// CameraManager.isSupportLog is true, posted to LOGKIT with the url after HidePassword,
        /// this frame's file, line and method, the caller's method name, the message and the
        /// exception's stack trace.
        /// </summary>
        void setAsyncRequest(string url, AsyncMode mode)
        {
            try
            {
                if (!String.IsNullOrEmpty(url))
                {
                    
                    // HttpWebRequest.Create returns an HttpWebRequest for http URLs; another
                    // scheme makes the cast throw into the catch below.
                    HttpWebRequest _Request = (HttpWebRequest)HttpWebRequest.Create(url);
                    _Request.Method = "GET";
                    _Request.Timeout = 30000;

                    switch (mode)
                    {
                        case AsyncMode.login:
                            _Request.BeginGetResponse(new AsyncCallback(ResponesCallback_Login), _Request);
                            break;
                        case AsyncMode.resolution:
                            _Request.BeginGetResponse(new AsyncCallback(ResponesCallback_SetFormat), _Request);
                            break;                            
                          
                    }
                }
            }
            catch(Exception ex)
            {
                if (m_NetCameraType != CameraManager.NetCameraType.None)
                {
                    if (CameraManager.isSupportLog == true)
                    {
                        Hashtable TPpack = new Hashtable();
                        TPpack.Add("0", "NetCamera.cs; url cmd: " + HidePassword(url));
                        TPpack.Add("1", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileName());
                        TPpack.Add("2", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber());
                        TPpack.Add("3", new System.Diagnostics.StackTrace(true).GetFrame(0).GetMethod().Name);
                        TPpack.Add("4", new System.Diagnostics.StackTrace(true).GetFrame(1).GetMethod().Name);
                        TPpack.Add("5", ex.Message);
                        TPpack.Add("6", new System.Diagnostics.StackTrace(ex));
                        ToolKit.NotificationCenter.defaultCenter.postNotification("LOGKIT", this, TPpack);
                    
                    }
                }
            }
        }
        /// <summary>
        /// Login result from ResponesCallback_Login; true when the reply's login field is 0.
        /// </summary>
        bool m_login = false;
        /// <summary>
        /// Completion callback for AsyncMode.login: on a 200 reply it sets m_login from a login
        /// value of 0 and clears isCheck. A WebException, including a failed request, is ignored
        /// and leaves both fields unchanged.
        /// </summary>
        void ResponesCallback_Login(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebRequest _httpRequester = asynchronousResult.AsyncState as HttpWebRequest;

                using (HttpWebResponse _Response = _httpRequester.EndGetResponse(asynchronousResult) as HttpWebResponse)
                {
                    if (_Response.StatusCode == HttpStatusCode.OK)
                    {
                        Stream val = _Response.GetResponseStream();
                        StreamReader value = new StreamReader(val);

                        String valueString = value.ReadToEnd();
                        var responseObj = JObject.Parse(valueString);
                        m_login = int.Parse(responseObj["login"].ToString()) == 0;
                        isCheck = false;
                    }
                }
            }
            catch (WebException)
            {
            }
        }

        /// <summary>
        /// Completion callback for the set-format request on a pool thread. On a 200 reply it
        /// commits now_setFormat if the device accepted it, copies current_Format into
        /// m_videoFormat and calls the refresh and reload delegates. The finally block restarts the
        /// polling timer that setFormat stopped, provided isSupportCommand is true.
        /// </summary>
        void ResponesCallback_SetFormat(IAsyncResult asynchronousResult)
        {
            if (isSupportCommand)
            {
                try
                {
                    HttpWebRequest _httpRequester = asynchronousResult.AsyncState as HttpWebRequest;

                    using (HttpWebResponse _Response = _httpRequester.EndGetResponse(asynchronousResult) as HttpWebResponse)
                    {
                        if (_Response.StatusCode == HttpStatusCode.OK)
                        {
                            Stream val = _Response.GetResponseStream();
                            StreamReader value = new StreamReader(val);

                            String valueString = value.ReadToEnd();
                            var responseObj = JObject.Parse(valueString);

                            // The set-format reply has a different shape per format, so acceptance
                            // is judged separately for each.
                            switch (APIFormat)
                            {
                                case APIFormatType.apicgi:
                                    int getlogin = int.Parse(responseObj["login"].ToString());
                                    JArray responseParameters = (JArray)responseObj["RESOLUTION"];
                                    // apicgi signals rejection by returning -1 as the first
                                    // RESOLUTION entry's resolution; any other text counts as
                                    // accepted.
                                    if (responseParameters[0]["resolution"].ToString().CompareTo("-1") != 0)
                                    {
                                        current_Format = now_setFormat;
                                    }
                                    break;
                                case APIFormatType.ipevoapicgi:
                                    // ipevoapicgi accepts with Status 0.
                                    if (int.Parse(responseObj["Status"].ToString()) == 0)
                                    {
                                        current_Format = now_setFormat;

                                    }
                                    break;
                            }

                            // If the device rejected the change, this puts back the last confirmed
                            // format that setFormat had overwritten.
                            m_videoFormat = current_Format;
                            // The delegates run on this callback's pool thread, so subscribers
                            // that touch UI state have to marshal themselves.
                            if (refreshNetCameraResolutionDelegate != null)
                            {
                                refreshNetCameraResolutionDelegate(m_videoFormat);
                            }


                            if (reloadStreamDelegate != null)
                            {
                                reloadStreamDelegate();
                            }
                        }
                    }
                }
                catch (WebException)
                {
                }
                finally
                {
                    // Runs after a WebException or a non-200 reply too, so polling resumes even
                    // when the change failed.
                    if (pollingTimers != null) { if (!pollingTimers.Enabled) { pollingTimers.Start(); } }
                }
            }
        }
       /// <summary>
       /// Finds the device's current resolution in allResolutionList and reports its index through
       /// NetCamera_ResetResolutionCallBack. Example: list 1920x1080, 1280x720 with the device at
       /// 1280x720 calls back with 1. No match, including the empty 0 by 0 Size from a failed
       /// query, calls nothing.
       /// </summary>
       public void ResetResolution()
        {
            bool write = true;
            getCurrentResolution(ref write);
            if (isSupportCommand)
            {

            System.Drawing.Size currentResolution = getCurrentResolution(ref write);
            for (int i = 0; i < allResolutionList.Count; i++)
            {

                // Width and height must both match; the first matching index wins.
                if (allResolutionList[i].width == currentResolution.Width && allResolutionList[i].height == currentResolution.Height)
                {
                    if (NetCamera_ResetResolutionCallBack != null)
                        NetCamera_ResetResolutionCallBack(i);
                    break;
                }
             }
            }
          
        }

        #endregion - override setFormat

        #region - override getFormat

        /// <summary>
        /// return current used video format.
        /// </summary>
        /// <param name="format">return current format</param>
        /// <returns>succeeded or failed</returns>
        public override Camera.CommandReturnValue getFormat(out VideoResolutionFormat format)
        {
            // Both branches return the cached m_videoFormat without contacting the device and
            // report Succeeded.
            if (m_NetCameraType == CameraManager.NetCameraType.WS01)
            {
                format = m_videoFormat;
                return Camera.CommandReturnValue.Succeeded;
            }
            else
            {
                    format = m_videoFormat;
                    return Camera.CommandReturnValue.Succeeded;
            }
           
        }

        /// <summary>
        /// return default video format in camera.
        /// </summary>
        /// <param name="format">default video format</param>
        /// <returns>succeeded or failed</returns>
        public override Camera.CommandReturnValue getDefaultFormat(out VideoResolutionFormat format)
        {
            // Scans supportedFormats, which queries the device and refreshes the cache. The last
            // 1024x768 entry found is returned; if none exists, format is the default struct with
            // zero fields, still with Succeeded.
            VideoResolutionFormat defaultFormat = new VideoResolutionFormat();
            foreach (var item in supportedFormats())
            {
                if (item.width == 1024 && item.height == 768)
                {
                    defaultFormat = item;
                }

            }
            format = defaultFormat;
            return Camera.CommandReturnValue.Succeeded;
        }

        #endregion - override getFormat

        #region - override getFocus
        /// <summary>
        /// get net camera focus value.
        /// </summary>
        /// <param name="value">focus value</param>
        /// <param name="type">defatlt, current, minimum, maximum, size of item</param>
        /// <returns>device return succeeded, not return failed, not support unsupported </returns>
        public override Camera.CommandReturnValue getFocus(out short value, PropertyValueType type)
        {
            // Value reported when the query fails or is unsupported.
            value = 1;

            // Without command support, and for WS01, the answer is Unsupported; a null response
            // gives Failed, and a non-200 reply falls through to Unsupported.
            if (isSupportCommand)
            {
                if (m_NetCameraType == CameraManager.NetCameraType.WS01)
                {
                    return CommandReturnValue.Unsupported;
                }
                if (GatewayPath != null)
                {
                    String request = "";

                    switch (APIFormat)
                    {
                        case APIFormatType.apicgi:
                            request = String.Format("http://{0}/set_hid.cgi?command=5", GatewayPath);                 
                            break;
                        case APIFormatType.ipevoapicgi:
                            request = String.Format("http://{0}/ipevoapi.cgi?id={1}&pwd={2}&command=0x05", GatewayPath, NetDeviceAccount, NetDevicePassword);                 
                            break;                                                                                                                       
                    }
                    var responesResult = UrlRequest(request);

                    if (responesResult == null)
                    {
                        return Camera.CommandReturnValue.Failed;
                    }
                    if (responesResult.StatusCode == HttpStatusCode.OK)
                    {
                        using (var res = responesResult)
                        {
                            if (res.StatusCode == HttpStatusCode.OK)
                            {

                                using (var responesReader = new StreamReader(res.GetResponseStream()))
                                {

                                    String responesData = responesReader.ReadToEnd();
                                    var responseObj = JObject.Parse(responesData);
                                    switch (APIFormat)
                                    {
                                        case APIFormatType.apicgi:
                                            if (int.Parse(responseObj["Status"].ToString()) == 1)
                                            {
                                                // The value returned is the Focus Mode field, the
                                                // same field the polling tick maps to HID_S_AF and
                                                // HID_C_AF; short.Parse throws on a value outside
                                                // the short range.
                                                value = short.Parse(responseObj["Focus Mode"].ToString());
                                                return Camera.CommandReturnValue.Succeeded;
                                            }
                                            else
                                            {
                                                return Camera.CommandReturnValue.Failed;
                                            }
                                        case APIFormatType.ipevoapicgi:
                                            if (int.Parse(responseObj["Status"].ToString()) == 0)
                                            {
                                                value = short.Parse(responseObj["Focus Mode"].ToString());
                                                return Camera.CommandReturnValue.Succeeded;
                                            }
                                            else
                                            {
                                                return Camera.CommandReturnValue.Failed;
                                            }

                                    }

                                }

                            }
                        }
                    }                
                }
            }
            return Camera.CommandReturnValue.Unsupported;
        }
       

        #endregion - override getFocus

        #region - override startFocus

        /// <summary>
        /// start camera auto focus.
        /// </summary>
        public override void startFocus()
        {     
            // Delegates to setFocus with focus distance 0.
            setFocus(true, 0);
        }

        #endregion - override startFocus
        #region - override setFocus

        /// <summary>
        /// start camera focus with manual mode focus distance value.
        /// </summary>
        /// <param name="isFocus">focus mode</param>
        /// <param name="focusDistance">focus value</param>
        /// <returns>succeeded or failed</returns>
        public override Camera.CommandReturnValue setFocus(bool isFocus, short focusDistance)
        {
            if (m_NetCameraType == CameraManager.NetCameraType.WS01)
            {
                return Camera.CommandReturnValue.Unsupported;
            }
            // SetDeviceValue gets -1, so the Focus command goes out without a value; a failed
            // first attempt is retried once.
            if (!SetDeviceValue(deviceSetItem.Focus, -1))
            {
                SetDeviceValue(deviceSetItem.Focus, -1);
            }
            return Camera.CommandReturnValue.Unsupported;
        }
         #endregion - override setFocus

        #region - override setAutoExposureLock

        /// <summary>
        /// Cached auto-exposure lock state, written by setAutoExposureLock, getAutoExposureLock and
        /// the polling tick; setExposure reads it to decide whether to unlock temporarily.
        /// </summary>
        private bool netCamera_auto_exposure_isLock = false;      
        /// <summary>
        /// to lock and unlock net camera auto exposure.
        /// </summary>
        /// <param name="value">lock/unlock auto exposure</param>
        /// <returns>succeeded or failed</returns>
        public override Camera.CommandReturnValue setAutoExposureLock(bool value)
        {
            if (m_NetCameraType == CameraManager.NetCameraType.WS01)
            {
                return Camera.CommandReturnValue.Unsupported;
            }
            // The cached flag changes before the device is asked, so it holds the requested state
            // even if both attempts fail.
            netCamera_auto_exposure_isLock = value;
                // true is sent as 1 and false as 0 with the ExposureLock command; a failed attempt
                // is retried once.
                int lockCmd =0;

                if (value) 
                {
                    lockCmd =1;
                }

                if (!SetDeviceValue(deviceSetItem.ExposureLock, lockCmd))
                {
                    SetDeviceValue(deviceSetItem.ExposureLock, lockCmd);
                }
           
            return Camera.CommandReturnValue.Succeeded;        
        }

        #endregion - override setAutoExposureLock

        #region - override getAutoExposureLock

        /// <summary>
        /// get net camera auto exposure lock/unlock.
        /// </summary>
        /// <param name="value">get camera auto exposure lock/unlock</param>
        /// <returns>succeeded or failed</returns>
        /// 
        public override Camera.CommandReturnValue getAutoExposureLock(out bool value)
        {
            // Also updates the cached lock flag, so the next polling tick compares against this
            // fresh value. Auto Exposure values other than 0 or 1 return false and leave the cache
            // as it was; a bad Status or a null response gives Failed, a non-200 reply
            // Unsupported.
            value = false;
            if (isSupportCommand)
            {
                if (m_NetCameraType == CameraManager.NetCameraType.WS01)
                {
                    return Camera.CommandReturnValue.Unsupported;
                }

                if (GatewayPath != null)
                {
                    String request = "";

                    switch (APIFormat)
                    {
                        case APIFormatType.apicgi:
                            request = String.Format("http://{0}/set_hid.cgi?command=11", GatewayPath);
                            break;
                        case APIFormatType.ipevoapicgi:
                            request = String.Format("http://{0}/ipevoapi.cgi?id={1}&pwd={2}&command=0x0B", GatewayPath, NetDeviceAccount, NetDevicePassword);
                            break;
                    }
                    var responesResult = UrlRequest(request);
                    if (responesResult == null)
                    {
                        return Camera.CommandReturnValue.Failed;
                    }
                    if (responesResult.StatusCode == HttpStatusCode.OK)
                    {
                        using (var res = responesResult)
                        {
                            if (res.StatusCode == HttpStatusCode.OK)
                            {

                                using (var responesReader = new StreamReader(res.GetResponseStream()))
                                {

                                    String responesData = responesReader.ReadToEnd();
                                    var responseObj = JObject.Parse(responesData);
                                    switch (APIFormat)
                                    {
                                        case APIFormatType.apicgi:
                                            if (int.Parse(responseObj["Status"].ToString()) == 1)
                                            {
                                                if (int.Parse(responseObj["Auto Exposure"].ToString()) == 0)
                                                {
                                                    // The chained assignment updates the out value and
                                                    // the cache together.
                                                    value = netCamera_auto_exposure_isLock = false;
                                                }
                                                else if (int.Parse(responseObj["Auto Exposure"].ToString()) == 1)
                                                {
                                                    value = netCamera_auto_exposure_isLock = true;
                                                }
                                                return Camera.CommandReturnValue.Succeeded;
                                            }
                                            else
                                            {
                                                return Camera.CommandReturnValue.Failed;
                                            }
                                        case APIFormatType.ipevoapicgi:
                                            if (int.Parse(responseObj["Status"].ToString()) == 0)
                                            {

                                                if (int.Parse(responseObj["Auto Exposure"].ToString()) == 0)
                                                {
                                                    value = netCamera_auto_exposure_isLock = false;
                                                }
                                                else if (int.Parse(responseObj["Auto Exposure"].ToString()) == 1)
                                                {
                                                    value = netCamera_auto_exposure_isLock = true;
                                                }


                                                return Camera.CommandReturnValue.Succeeded;
                                            }
                                            else
                                            {
                                                return Camera.CommandReturnValue.Failed;
                                            }
                                    }
                                }

                            }
                        }
                    }


                }
            }
            return Camera.CommandReturnValue.Unsupported;
        }

        #endregion - override getAutoExposureLock

        #region - override setExposure

        /// <summary>
        /// set net camera exposure value.
        /// </summary>
        /// <param name="value">exposure value</param>
        /// <returns>succeeded or failed</returns>
        public override Camera.CommandReturnValue setExposure(short value)
        {
            if (m_NetCameraType == CameraManager.NetCameraType.WS01)
            {
                value = 8;
                return Camera.CommandReturnValue.Unsupported;
            }

            // Exposure is written with the lock released: a locked camera is unlocked first and
            // locked again afterwards, each through setAutoExposureLock, so up to six requests go
            // out. Example: a locked camera and value 5 send ExposureLock 0, Exposure 5, then
            // ExposureLock 1, with retries only after failures.
            bool oldExposureLock = netCamera_auto_exposure_isLock;
            if (oldExposureLock)
            {
                setAutoExposureLock(false);
            }
            if (!SetDeviceValue(deviceSetItem.Exposure, value))
            {
                SetDeviceValue(deviceSetItem.Exposure, value);
            }
            // Relocks only when the lock was set on entry.
            if (oldExposureLock) { setAutoExposureLock(true); }
            return Camera.CommandReturnValue.Succeeded;
        }


        #endregion - override setExposure

        #region - override getExposure

        /// <summary>
        /// get net camera exposure value.
        /// </summary>
        /// <param name="value">exposure value</param>
        /// <param name="type">defatlt, current, minimum, maximum, size of item</param>
        /// <returns>succeeded or failed</returns>
        public override Camera.CommandReturnValue getExposure(out short value, PropertyValueType type)
        {
            // Value reported when the device is not asked or does not confirm.
            value = 8;
            if (isSupportCommand)
            {
                if (m_NetCameraType == CameraManager.NetCameraType.WS01)
                {
                    return Camera.CommandReturnValue.Unsupported;
                }
                if (GatewayPath != null)
                {
                    String request = "";

                    switch (APIFormat)
                    {
                        case APIFormatType.apicgi:
                            request = String.Format("http://{0}/set_hid.cgi?command=6", GatewayPath);
                            break;
                        case APIFormatType.ipevoapicgi:
                            request = String.Format("http://{0}/ipevoapi.cgi?id={1}&pwd={2}&command=0x06", GatewayPath, NetDeviceAccount, NetDevicePassword);
                            break;
                    }
                    var responesResult = UrlRequest(request);
                    if (responesResult == null)
                    {
                        return Camera.CommandReturnValue.Failed;
                    }
                    if (responesResult.StatusCode == HttpStatusCode.OK)
                    {
                        using (var res = responesResult)
                        {
                            if (res.StatusCode == HttpStatusCode.OK)
                            {

                                using (var responesReader = new StreamReader(res.GetResponseStream()))
                                {

                                    String responesData = responesReader.ReadToEnd();
                                    var responseObj = JObject.Parse(responesData);

                                    switch (APIFormat)
                                    {
                                        case APIFormatType.apicgi:
                                            if (int.Parse(responseObj["Status"].ToString()) == 1)
                                            {
                                                // Parsed as short, so an Exposure outside -32768 to
                                                // 32767 throws to the caller.
                                                value = short.Parse(responseObj["Exposure"].ToString());
                                                return Camera.CommandReturnValue.Succeeded;
                                            }
                                            else
                                            {
                                                return Camera.CommandReturnValue.Failed;
                                            }
                                        case APIFormatType.ipevoapicgi:
                                            if (int.Parse(responseObj["Status"].ToString()) == 0)
                                            {
                                                value = short.Parse(responseObj["Exposure"].ToString());
                                                return Camera.CommandReturnValue.Succeeded;
                                            }
                                            else
                                            {
                                                return Camera.CommandReturnValue.Failed;
                                            }
                                    }
                                }

                            }
                        }
                    }
                }
            }
            return Camera.CommandReturnValue.Unsupported;
        }

        #endregion - override getExposure

        #region - override getDefaultExposure

        /// <summary>
        /// get net camera default exposure value.
        /// </summary>
        /// <param name="value">camera default exposure value</param>
        /// <returns>succeeded or failed</returns>
          public override Camera.CommandReturnValue getDefaultExposure(out short value)
        {
            // Answers from a constant without contacting the device; it is the same value
            // getExposure reports when its query does not succeed.
            value = 8;
            return Camera.CommandReturnValue.Succeeded;  
        }

        #endregion - override getDefaultExposure




    }
}
