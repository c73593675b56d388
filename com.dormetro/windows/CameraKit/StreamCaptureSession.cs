/*
 * Captures video frames from one camera and hands each frame to registered FrameReceiverEX
 * callbacks as a raw pixel pointer with its size and dimensions. start launches a worker thread.
 * For a UVC camera the thread builds and runs a DirectShow graph whose sample grabber calls
 * SampleCB once per frame. For a network camera it runs a BackgroundWorker that reads an HTTP
 * stream, cuts images out between start and end markers, decodes them with GDI+ and passes their
 * locked pixels on. The thread polls stopSignal, which StopMe sets before Release frees the COM
 * objects and clears worker under lockObject.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Security.Authentication;
using System.Net.Security;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Diagnostics;
using DirectShowLib;
using System.Collections.Generic;
using System.Collections;
using com.dormetro.windows.ToolKit;
using System.Drawing;
using System.Reflection;
using System.ComponentModel;

namespace com.dormetro.windows.CameraKit
{
	/// <summary>
	/// The instance itself is registered with the sample grabber through SetCallback, so DirectShow
	/// calls the ISampleGrabberCB methods on its streaming thread, not on the thread that called
	/// start.
	/// </summary>
	public sealed class StreamCaptureSession : DependencyObject, ISampleGrabberCB
	{
		/// <summary>
		/// Receivers get the session, a pointer to pixel rows, the byte count, width and height;
		/// the pointer is only valid for the duration of the call, so a receiver that needs the
		/// pixels later must copy them before returning.
		/// </summary>
		public delegate void FrameReceiverEX(StreamCaptureSession captureSession, IntPtr pbitmap, int size, int width, int height);
		[DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
		private static extern void CopyMemory(IntPtr Destination, IntPtr Source, int Length);
		[DllImport("gdi32.dll")]
		public static extern bool DeleteObject(IntPtr hObject);
		// The IamPin object
		private IPin pRaw;
		// The hr that we should be using.
		// NOTE: We use a hr so we can see what the HRESULT failure was in the debug window.
		// Changing the value (hr =) doesn't show up.
		private int hr;
		/// <summary>
		/// Filled by SetConfigParms from the requested format, and only when the requested value is
		/// positive; otherwise it keeps its previous value (0 on a new session), and that is what
		/// SampleCB reports to receivers.
		/// </summary>
		private int m_videoWidth;
		private int m_videoHeight;
		/// <summary>
		/// Bytes per row at the 24-bit depth SetConfigParms requests: width times 3, for example
		/// 640 pixels give 1920 bytes.
		/// </summary>
		private int m_stride;										// Video stride
		// internal fields
		private Thread worker;
		/// <summary>
		/// A manual-reset event, so once StopMe sets it every later WaitOne poll in RunWorker sees
		/// it signalled until Release closes it.
		/// </summary>
		private ManualResetEvent stopSignal;
		/// <summary>
		/// Multicast delegate; it is invoked from the grabber's streaming thread for UVC cameras
		/// and from the BackgroundWorker thread for network cameras, never from the caller's
		/// thread.
		/// </summary>
		private FrameReceiverEX m_FrameReceiverEX;
		private ICCamera m_Camera;
		public ICCamera camera
		{
			get
			{
				return m_Camera;
			}
		}
		private ISampleGrabber sampGrabber;
		private Socket m_Socket;
		private NetworkStream m_NetworkStream;
		/// <summary>
		/// True from the moment a start marker is seen until the matching end marker is consumed;
		/// it persists across reads, so a frame split over several network reads keeps being
		/// appended to m_bufferStreaming.
		/// </summary>
		private bool m_isStreamingInImage;
		private static readonly byte[] LineTerminator = new byte[] { 0x0D, 0x0A };
		/// <summary>
		/// Runs NetCameraStreamBW_DoWork for network cameras and is restarted from its completed
		/// handler when m_isReBuildStreaming asks for a new connection.
		/// </summary>
		private BackgroundWorker NetCameraStreamBW = new BackgroundWorker();
        /// <summary>
        /// Only Release takes this lock, so two paths (StopMe and the IsRunning getter) cannot free
        /// the same COM objects at the same time.
        /// </summary>
        private object lockObject = new object();
		/// <summary>
		///	If you pass a dau, you will get the stream from dau, otherwise, you will not, when you call this method!!
		/// </summary>
		/// <param name="camera"></param>
		public StreamCaptureSession(ICCamera camera)
		{
			this.m_Camera = camera;
			// Cancellation support is needed because RunWorker ends the network stream with
			// CancelAsync.
			NetCameraStreamBW.WorkerSupportsCancellation = true;
			NetCameraStreamBW.DoWork += new DoWorkEventHandler(NetCameraStreamBW_DoWork);
			NetCameraStreamBW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(NetCameraStreamBW_RunWorkerCompleted);
		}
		
		~StreamCaptureSession()
		{
			// Finalization stops the capture thread and frees the graph objects if the owner never
			// called StopMe.
			this.StopMe();
		}
		
		/// <summary>
		/// Start fetch stream from device!!
		/// </summary>
		public void start()
		{
			try
			{
				// A first call creates the stop event before the thread, because RunWorker polls
				// stopSignal as soon as its capture loop starts.
				if (worker == null)
				{
					stopSignal = new ManualResetEvent(false);
					worker = new Thread(this.RunWorker);
					worker.Start();
				}
				else
				{
					// A running or finished worker is stopped first; when StopMe reaches Release
					// it sets worker to null, so the recursive call takes the first branch and
					// starts a fresh thread.
					this.StopMe();
					this.start();
				}
			}
			catch(Exception exc)
			{    
				// Logging posts a Hashtable to the "Logger" notification only when logging is
				// enabled: key 0 holds the message, 1 to 4 the file, line, method and calling
				// method, 5 the exception message and 6 its stack trace.
				if(ICCamerasManager.IsSupportLog)
				{
					Hashtable hash = new Hashtable();
					
					if(null == worker)
					{
						hash.Add("0", "StreamCaptureSession.cs; Thread start with that is for graph!!");
					}
					else
					{
						hash.Add("0", string.Format("StreamCaptureSession.cs; Thread start with that is for graph!!\nworker = {0}", worker));
					}
					hash.Add("1", new StackTrace(true).GetFrame(0).GetFileName());
					hash.Add("2", new StackTrace(true).GetFrame(0).GetFileLineNumber());
					hash.Add("3", new StackTrace(true).GetFrame(0).GetMethod().Name);
					hash.Add("4", new StackTrace(true).GetFrame(1).GetMethod().Name);
					hash.Add("5", exc.Message);
					hash.Add("6", new StackTrace(exc));
					NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
				}
			}
		}
		
		/// <summary>
		/// Check the work thread for fetch stream.
		/// </summary>
		public bool IsRunning
		{
			get
			{
				if (worker != null)
				{
					// Join with a zero timeout returns at once; false means the thread is still
					// alive. Once the thread has ended, Release runs here, so merely reading
					// IsRunning frees the session's resources.
					if (!worker.Join(TimeSpan.Zero))
						return true;
					this.Release();
				}
				return false;
			}
		}
		
		/// <summary>
		/// Release graph resource!!
		/// </summary>
		private void Release()
		{
			// Counts how many grabber steps were reached, so the log shows whether the failure
			// came from clearing the callback or from releasing the grabber.
			int i = 0;
			try
			{
                // Taken inside the try so the finally always releases the lock, even when one of
                // the release steps throws.
                Monitor.Enter(lockObject);
				this.worker = null;
				
				if (stopSignal != null)
				{
					this.stopSignal.Close();
					this.stopSignal = null;
				}
				if (sampGrabber != null)
				{
					i++;
					// The callback is cleared before the grabber is released, so the grabber no
					// longer calls SampleCB on this object while it is being torn down.
					this.sampGrabber.SetCallback(null, 0);
				}
				if (pRaw != null)
				{
					ReleaseComObject(pRaw);
					this.pRaw = null;
				}
				if (sampGrabber != null)
				{
					i++;
					ReleaseComObject(sampGrabber);
					this.sampGrabber = null;
				}
			}
			catch (Exception exc)
			{
				if(ICCamerasManager.IsSupportLog)
				{
					Hashtable hash = new Hashtable();
					
					if(null != this.sampGrabber)
					{
						hash.Add("0", string.Format("StreamCaptureSession.cs; Release graph work error!!\n\tCount = {0}; sampGrabber type = {1}", i, this.sampGrabber.GetType().FullName));
					}
					else
					{
						hash.Add("0", string.Format("StreamCaptureSession.cs; Release graph work error!!\n\tCount = {0}", i));
					}
					hash.Add("1", new StackTrace(true).GetFrame(0).GetFileName());
					hash.Add("2", new StackTrace(true).GetFrame(0).GetFileLineNumber());
					hash.Add("3", new StackTrace(true).GetFrame(0).GetMethod().Name);
					hash.Add("4", new StackTrace(true).GetFrame(1).GetMethod().Name);
					hash.Add("5", exc.Message);
					hash.Add("6", new StackTrace(exc));
					NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
				}
			}
            finally
            {
                Monitor.Exit(lockObject);
            }
		}
		
		/// <summary>
		/// For stop graph work!!
		/// </summary>
		public void StopMe()
		{
			try
			{
				// When the thread has already ended, the IsRunning getter has done the release
				// itself and nothing else is needed here.
				if (this.IsRunning)
				{
					// Setting the event ends RunWorker's 10 ms poll loop, after which the graph is
					// stopped or the BackgroundWorker cancelled.
					this.stopSignal.Set();
					// The caller is blocked for one second, then up to one more second for the
					// thread to finish; Release runs after that whether or not the thread has
					// ended.
					Thread.Sleep(1000);
					if (worker != null)
					{
						worker.Join(1000);
						this.Release();
					}
				}
			}
			catch(Exception exc)
			{
				if(ICCamerasManager.IsSupportLog)
				{
					Hashtable hash = new Hashtable();

					hash.Add("0", "StreamCaptureSession.cs; Stop graph work error!!");
					hash.Add("1", new StackTrace(true).GetFrame(0).GetFileName());
					hash.Add("2", new StackTrace(true).GetFrame(0).GetFileLineNumber());
					hash.Add("3", new StackTrace(true).GetFrame(0).GetMethod().Name);
					hash.Add("4", new StackTrace(true).GetFrame(1).GetMethod().Name);
					hash.Add("5", exc.Message);
					hash.Add("6", new StackTrace(exc));
					NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
				}
			}
		}
		#region for work, and work for setting graph and sample grabber property!!
		/// <summary>
		/// For start graph work to fetch stream from device!!
		/// </summary>
		private void RunWorker()
		{
			if(ICCamerasManager.IsSupportLog)
			{
				Hashtable hash = new Hashtable();

				hash.Add("0", "StreamCaptureSession.cs; start to crate graph");
				hash.Add("1", new StackTrace(true).GetFrame(0).GetFileName());
				hash.Add("2", new StackTrace(true).GetFrame(0).GetFileLineNumber());
				hash.Add("3", new StackTrace(true).GetFrame(0).GetMethod().Name);
				hash.Add("4", new StackTrace(true).GetFrame(1).GetMethod().Name);
				hash.Add("5", "");
				hash.Add("6", null);
				NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
			}

			IBaseFilter nullrenderer = null;
			// Create a new filter graph object FilterGraph
			IFilterGraph2 m_FilterGraph = null;
			try
			{
				Dictionary<ICCamera.FormatKey, object> format;
				// The camera supplies the format dictionary with width, height and media subtype;
				// the UVC branch cannot build a graph without it and leaves the thread at once
				// when it is null.
				this.m_Camera.getFormat(out format);
				// Only UVC and network cameras are handled; for any other camera type neither
				// branch runs and the thread ends straight away.
				if(this.m_Camera is ICUVCCamera){
					if(format == null)
					{
						return;
					}
					m_FilterGraph = null;
					DsDevice dev = ((this.m_Camera as ICUVCCamera).Device);
					this.sampGrabber = null;
					
					// the pins of sampleGrabber
					IPin sgInputPin = null;
					IPin sgOutputPin = null;
					// the pin of tee filter for PIN_CATEGORY_CAPTURE
					IPin teeOutputPinCapture = null;
					// the pin of NullRenderer's input pin
					IPin nullRendererInputPin = null;
					// 20180816 used to connect CaptureFilter's output pin to LAV Filter to SampleGrabber's input pin
					IPin lavInputPin = null;
					// 20180816 used to connect CaptureFilter's output pin to LAV Filter to SampleGrabber's input pin - second pin
					IPin lavOutputPin = null;
					// 20180816 used to connect CaptureFilter's output pin to SmartTee Filter's input pin
					IPin smartTeeInputPin = null;
					// 20180816 used to connect CaptureFilter's output pin to the SmartTee Filter's CAPTURE output pin
					IPin smartTeeOutputPinCapture = null;
					// 20180816 used to connect CaptureFilter's output pin to the SmartTee Filter's PREVIEW output pin
					IPin smartTeePreviewOutputPin = null;
					
					
					IBaseFilter filter = null;
					IBaseFilter captureFilter = null;
					m_FilterGraph = new FilterGraph() as IFilterGraph2;
					
					if (m_FilterGraph == null)
					{
						if(ICCamerasManager.IsSupportLog)
						{
							Hashtable hash = new Hashtable();

							hash.Add("0", "StreamCaptureSession.cs; m_FilterGraph = null");
							hash.Add("1", new StackTrace(true).GetFrame(0).GetFileName());
							hash.Add("2", new StackTrace(true).GetFrame(0).GetFileLineNumber());
							hash.Add("3", new StackTrace(true).GetFrame(0).GetMethod().Name);
							hash.Add("4", new StackTrace(true).GetFrame(1).GetMethod().Name);
							hash.Add("5", "");
							hash.Add("6", null);
							NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
						}
						return;
					}
					try
					{
						// The legacy filter category is searched for a decoder, which is added
						// only when the requested subtype is MJPG; for other subtypes filter stays
						// null and the capture pin feeds the tee directly.
						DsDevice[] devices = DsDevice.GetDevicesOfCat(FilterCategory.LegacyAmFilterCategory);
						try
						{
							if((Guid)format[ICCamera.FormatKey.MediaTypeGuid] == MediaSubType.MJPG)
							{
								foreach (DsDevice device in devices)
								{
									// The first filter whose name matches exactly is added, and
									// the search stops there.
									if(device.Name == "LAV Video Decoder")
									{
										m_FilterGraph.AddSourceFilterForMoniker(device.Mon, null, device.Name, out filter);
										break;
									}
								}
							}
						}
						catch(Exception decoderException)
						{
							if(ICCamerasManager.IsSupportLog)
							{
								Hashtable hash = new Hashtable();

								hash.Add("0", "StreamCaptureSession.cs; use LAV video decoder with error!!");
								hash.Add("1", new StackTrace(true).GetFrame(0).GetFileName());
								hash.Add("2", new StackTrace(true).GetFrame(0).GetFileLineNumber());
								hash.Add("3", new StackTrace(true).GetFrame(0).GetMethod().Name);
								hash.Add("4", new StackTrace(true).GetFrame(1).GetMethod().Name);
								hash.Add("5", decoderException.Message);
								hash.Add("6", new StackTrace(decoderException));
								NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
							}
						}
						try
						{
							// The capture filter is recreated from a fresh enumeration by matching
							// DevicePath against the camera's own DsDevice, so the graph gets the
							// same physical device the camera object describes.
							DsDevice[] devs = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
							
							foreach (DsDevice de in devs)
							{
								if(de.DevicePath == dev.DevicePath)
								{
									m_FilterGraph.AddSourceFilterForMoniker(de.Mon, null, de.Name, out captureFilter);
									break;
								}
							}
						}
						catch(Exception devException)
						{
							captureFilter = null;
							if(ICCamerasManager.IsSupportLog)
							{
								Hashtable hash = new Hashtable();

								hash.Add("0", "StreamCaptureSession.cs; Add filter for device with error!!");
								hash.Add("1", new StackTrace(true).GetFrame(0).GetFileName());
								hash.Add("2", new StackTrace(true).GetFrame(0).GetFileLineNumber());
								hash.Add("3", new StackTrace(true).GetFrame(0).GetMethod().Name);
								hash.Add("4", new StackTrace(true).GetFrame(1).GetMethod().Name);
								hash.Add("5", devException.Message);
								hash.Add("6", new StackTrace(devException));
								NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
							}
						}
						if (m_FilterGraph == null)
						{
							if(ICCamerasManager.IsSupportLog)
							{
								Hashtable hash = new Hashtable();

								hash.Add("0", "StreamCaptureSession.cs; filterGraph = null");
								hash.Add("1", new StackTrace(true).GetFrame(0).GetFileName());
								hash.Add("2", new StackTrace(true).GetFrame(0).GetFileLineNumber());
								hash.Add("3", new StackTrace(true).GetFrame(0).GetMethod().Name);
								hash.Add("4", new StackTrace(true).GetFrame(1).GetMethod().Name);
								hash.Add("5", "");
								hash.Add("6", null);
								NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
							}
						}
						// Without a capture filter there is nothing to connect; returning here
						// still runs the inner finally and the outer one that releases the graph.
						if (captureFilter == null)
						{
							if(ICCamerasManager.IsSupportLog)
							{
								Hashtable hash = new Hashtable();

								hash.Add("0", "StreamCaptureSession.cs; captureFilter = null");
								hash.Add("1", new StackTrace(true).GetFrame(0).GetFileName());
								hash.Add("2", new StackTrace(true).GetFrame(0).GetFileLineNumber());
								hash.Add("3", new StackTrace(true).GetFrame(0).GetMethod().Name);
								hash.Add("4", new StackTrace(true).GetFrame(1).GetMethod().Name);
								hash.Add("5", "");
								hash.Add("6", null);
								NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
							}
							return;
						}
						// The first capture-category pin is configured before any Connect, so the
						// requested size and subtype are in place when the pin negotiates its
						// media type.
						pRaw = DsFindPin.ByCategory(captureFilter, PinCategory.Capture, 0);
						SetConfigParms(pRaw, format, out this.m_stride);
						this.sampGrabber = new SampleGrabber() as ISampleGrabber;
						// No internal sample copy is kept and the grabber keeps delivering samples
						// continuously instead of stopping after the first one.
						sampGrabber.SetBufferSamples(false);
						sampGrabber.SetOneShot(false);
						IBaseFilter baseGrabFlt = this.sampGrabber as IBaseFilter;
						// The grabber's RGB32 media type and callback are set before it is
						// connected, so connections to its input pin must satisfy that type.
						ConfigureSampleGrabber(this.sampGrabber);
						sgInputPin = DsFindPin.ByDirection(baseGrabFlt, PinDirection.Input, 0);
						sgOutputPin = DsFindPin.ByDirection(baseGrabFlt, PinDirection.Output, 0);
						hr = m_FilterGraph.AddFilter(baseGrabFlt, "Ds.NET Grabber");
						DsError.ThrowExceptionForHR(hr);
						// The grabber is named "Ds.NET Grabber" because DirectShow.Net only tests for TransOP dlls with the names "Ds.NET Grabber" and "Ds.NET NullRenderer".
						IBaseFilter smartTee = (IBaseFilter) new SmartTee();
						hr = m_FilterGraph.AddFilter(smartTee, "SmartTee");
						smartTeeInputPin = DsFindPin.ByDirection(smartTee, PinDirection.Input, 0);
						smartTeeOutputPinCapture = DsFindPin.ByName(smartTee, "Capture");
						
						// The null renderer ends the chain after the grabber, so the graph can run
						// without showing a video window.
						nullrenderer = (IBaseFilter) new NullRenderer();
						hr = m_FilterGraph.AddFilter(nullrenderer, "Ds.NET NullRenderer");
						DsError.ThrowExceptionForHR(hr);
						nullRendererInputPin = DsFindPin.ByDirection(nullrenderer, PinDirection.Input, 0);
						
						if(filter != null)
						{
							// 20180816 Lav Filter's input is captureFilter, and output is the SampleGrabber
							lavInputPin = DsFindPin.ByDirection(filter, PinDirection.Input, 0);
							// 20180816 Lav Filter's input is captureFilter, and output is the SampleGrabber
							lavOutputPin = DsFindPin.ByDirection(filter, PinDirection.Output, 0);
							// Decoder path: capture pin to decoder input, decoder output to tee
							// input, tee Capture output to grabber input.
							hr = m_FilterGraph.Connect(pRaw, lavInputPin);

							hr = m_FilterGraph.Connect(lavOutputPin, smartTeeInputPin);
							hr = m_FilterGraph.Connect(smartTeeOutputPinCapture, sgInputPin);
						}
						else
						{
							// Direct path when no decoder was added: capture pin to tee input, tee
							// Capture output to grabber input.
							hr = m_FilterGraph.Connect(pRaw, smartTeeInputPin);
							hr = m_FilterGraph.Connect(smartTeeOutputPinCapture, sgInputPin);
						}
						
						// Connect on the graph may insert intermediate filters, such as colour
						// converters, to reach the grabber's RGB32 type.
						hr = m_FilterGraph.Connect(sgOutputPin, nullRendererInputPin);
						IAMGraphStreams cfg = (IAMGraphStreams)m_FilterGraph;
						// The graph is told to synchronise streams using stream offsets before it
						// is run.
						hr = cfg.SyncUsingStreamOffset(true);
					}
					catch(Exception connectGraphException)
					{
						if(ICCamerasManager.IsSupportLog)
						{
							Hashtable hash = new Hashtable();

							hash.Add("0", "StreamCaptureSession.cs; Start UVC graph with exception!!");
							hash.Add("1", new StackTrace(true).GetFrame(0).GetFileName());
							hash.Add("2", new StackTrace(true).GetFrame(0).GetFileLineNumber());
							hash.Add("3", new StackTrace(true).GetFrame(0).GetMethod().Name);
							hash.Add("4", new StackTrace(true).GetFrame(1).GetMethod().Name);
							hash.Add("5", connectGraphException.Message);
							hash.Add("6", new StackTrace(connectGraphException));
							NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
						}
						return;
					}
					finally
					{
						// This finally runs on the success path too, before Run: it releases the
						// local wrappers for filters and pins as well as pRaw and sampGrabber, so
						// those fields are null afterwards and Release later finds nothing to free
						// for them.
						if(filter != null)
						{
							ReleaseComObject(filter);
							filter = null;
						}
						if(captureFilter != null)
						{
							ReleaseComObject(captureFilter);
							captureFilter = null;
						}

						if(pRaw != null)
						{
							ReleaseComObject(pRaw);
							pRaw = null;
						}
						if(this.sampGrabber != null)
						{
							ReleaseComObject(this.sampGrabber);
							this.sampGrabber = null;
						}
						
						if(sgOutputPin != null)
						{
							ReleaseComObject(sgOutputPin);
							sgOutputPin = null;
						}
						if(teeOutputPinCapture != null)
						{
							ReleaseComObject(teeOutputPinCapture);
							teeOutputPinCapture = null;
						}

						if(sgInputPin != null)
						{
							ReleaseComObject(sgInputPin);
							sgInputPin = null;
						}
						if(lavInputPin != null)
						{
							ReleaseComObject(lavInputPin);
							lavInputPin = null;
						}
						if(lavOutputPin != null)
						{
							ReleaseComObject(lavOutputPin);
							lavOutputPin = null;
						}

						if(smartTeeInputPin != null)
						{
							ReleaseComObject(smartTeeInputPin);
							smartTeeInputPin = null;
						}
						if(smartTeeOutputPinCapture != null)
						{
							ReleaseComObject(smartTeeOutputPinCapture);
							smartTeeOutputPinCapture = null;
						}
						if(smartTeePreviewOutputPin != null)
						{
							ReleaseComObject(smartTeePreviewOutputPin);
							smartTeePreviewOutputPin = null;
						}
						if(nullRendererInputPin != null)
						{
							ReleaseComObject(nullRendererInputPin);
							nullRendererInputPin = null;
						}
					}
					// The cast yields null when the graph exposes no IVideoWindow; when it does,
					// the window is hidden and detached from any owner.
					IVideoWindow m_VideoWindow = m_FilterGraph as IVideoWindow;
					if(m_VideoWindow != null)
					{
						hr = m_VideoWindow.put_Visible(OABool.False);
						hr = m_VideoWindow.put_AutoShow(OABool.False);
						hr = m_VideoWindow.put_Owner(IntPtr.Zero);
					}
					IMediaControl mc = m_FilterGraph as IMediaControl;
					// After Run, frames arrive through SampleCB on DirectShow's thread while this
					// thread only polls the stop event every 10 ms.
					hr = mc.Run();
					while (!stopSignal.WaitOne(0, true))
					{
						Thread.Sleep(10);
					}
					// The graph is stopped once the stop event is seen; the outer finally then
					// releases it.
					mc.StopWhenReady();
				}
				else if(this.m_Camera is ICNetCamera)
				{
					// The worker is started only when idle, because RunWorkerAsync throws while
					// the worker is still busy.
					if (!NetCameraStreamBW.IsBusy){
						NetCameraStreamBW.RunWorkerAsync();
					}
					while (!stopSignal.WaitOne(0, true))
					{
						Thread.Sleep(10);
					}
					// CancelAsync only sets CancellationPending; DoWork checks it between reads,
					// so a read that is waiting for data delays the stop.
					NetCameraStreamBW.CancelAsync();
				}
			}
			catch(Exception exc)
			{
				if(ICCamerasManager.IsSupportLog)
				{
					Hashtable hash = new Hashtable();

					hash.Add("0", "StreamCaptureSession.cs; Start UVC graph with exception!!");
					hash.Add("1", new StackTrace(true).GetFrame(0).GetFileName());
					hash.Add("2", new StackTrace(true).GetFrame(0).GetFileLineNumber());
					hash.Add("3", new StackTrace(true).GetFrame(0).GetMethod().Name);
					hash.Add("4", new StackTrace(true).GetFrame(1).GetMethod().Name);
					hash.Add("5", exc.Message);
					hash.Add("6", new StackTrace(exc));
					NSNotificationCenter.defaultCenter.postNotification("Logger", this, hash);
				}
			}
			finally
			{
				// The graph is released on every exit path, including early returns and
				// exceptions.
				if (m_FilterGraph != null)
				{
					ReleaseComObject(m_FilterGraph);
					m_FilterGraph = null;
				}
			}
		}
		/// <summary>
		/// for add stream call back for c++ av player which is integrated in plugin!!
		/// </summary>
		/// <param name="receiver"></param>
		public void addReceiverEX(FrameReceiverEX receiver)
		{
			// Adding to a null delegate creates it, so the first receiver needs no special case.
			m_FrameReceiverEX += receiver;
		}
		/// <summary>
		/// for remove stream call back for c++ av player which is integrated in plugin!!
		/// </summary>
		/// <param name="receiver"></param>
		public void removeReceiverEX(FrameReceiverEX receiver)
		{
			m_FrameReceiverEX -= receiver;
		}
		/// <summary>
		/// Receivers get the sample's own buffer pointer and byte count, but width and height come
		/// from the requested format, not from the sample.
		/// </summary>
		int ISampleGrabberCB.SampleCB(double SampleTime, IMediaSample pSample)
		{
			if(m_FrameReceiverEX != null)
			{
				IntPtr buffer;
				pSample.GetPointer(out buffer);
				// With the grabber set to RGB32, the buffer holds 32-bit pixels, for example 640
				// by 480 gives 1,228,800 bytes.
				this.m_FrameReceiverEX(this, buffer, pSample.GetSize(), m_videoWidth, m_videoHeight);
			}

			ReleaseComObject(pSample);
			return 0;
		}
		/// <summary>
		/// Returns 0 whatever the buffer holds; with the callback mode chosen in
		/// ConfigureSampleGrabber, frames reach receivers through SampleCB.
		/// </summary>
		int ISampleGrabberCB.BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
		{
			try
			{
				if (BufferLen != 0 && this.m_FrameReceiverEX != null)
				{
					
				}
			}
			catch (Exception)
			{
				
			}
			return 0;
		}
		/// <summary>
		/// The method of setting new filter and new filter property and set call back which is ISampleGrabberCB
		/// </summary>
		/// <param name="sampGrabber"></param>
		private void ConfigureSampleGrabber(ISampleGrabber sampGrabber)
		{
			try
			{
				int retval;
				// Only the major type, subtype and format type are set; no format block is given,
				// so the grabber accepts any RGB32 video size.
				AMMediaType mmtAM = new AMMediaType();
				mmtAM.majorType = MediaType.Video;
				mmtAM.subType = MediaSubType.RGB32;
				mmtAM.formatType = FormatType.VideoInfo;

				retval = sampGrabber.SetMediaType(mmtAM);
				DsError.ThrowExceptionForHR(retval);
				DsUtils.FreeAMMediaType(mmtAM);
				mmtAM = null;

				// The second argument 0 selects SampleCB as the method the grabber calls for each
				// sample.
				retval = sampGrabber.SetCallback(this, 0);
				DsError.ThrowExceptionForHR(retval);
			}
			catch(Exception)
			{
			}
		}
        /// <summary>
        /// Set the span params.
        /// </summary>
        /// <param name="pStill">Still span.</param>
        /// <param name="format">Format.</param>
        /// <param name="mstride">Stride.</param>
        private void SetConfigParms(IPin pStill, Dictionary<ICCamera.FormatKey, object> format, out int mstride)
        {
            // Stays 3 when an exception stops the method before the stride is computed.
            mstride = 3;

            AMMediaType media = null;
            IAMStreamConfig videoStreamConfig = pStill as IAMStreamConfig;
            // The pin's current format is read, edited and written back, so fields other than
            // width, height, bit count and subtype keep the pin's own values.
            videoStreamConfig.GetFormat(out media);

            // Width and height come from the camera's format dictionary and are applied only when
            // positive.
            int width = Convert.ToInt32(format[ICCamera.FormatKey.Width]);
            int height = Convert.ToInt32(format[ICCamera.FormatKey.Height]);
            short bitCount = 24;

            // The subtype comes from the same dictionary that decides whether RunWorker adds a
            // decoder.
            media.subType = (Guid)format[ICCamera.FormatKey.MediaTypeGuid];

            try
            {
                VideoInfoHeader v = new VideoInfoHeader();
                // The format block is copied into a managed VideoInfoHeader, edited there, then
                // copied back to the same native memory; false tells StructureToPtr not to free
                // the old contents first.
                Marshal.PtrToStructure(media.formatPtr, v);
                if (width > 0)
                {
                    v.BmiHeader.Width = width;
                    m_videoWidth = width;
                }

                if (height > 0)
                {
                    v.BmiHeader.Height = height;
                    m_videoHeight = height;
                }

                if (bitCount > 0)
                {
                    v.BmiHeader.BitCount = bitCount;
                    // The stride is the width times bytes per pixel, for example 1280 times 24/8
                    // gives 3840; the out parameter and m_stride end up with the same value.
                    m_stride = m_videoWidth * (v.BmiHeader.BitCount / 8);
                    mstride = m_stride;
                }

                Marshal.StructureToPtr(v, media.formatPtr, false);
                // Any failure in reading or applying the format is swallowed, so the pin then
                // keeps its previous format and the width and height fields may stay as they were.
                videoStreamConfig.SetFormat(media);
            }
            catch (Exception e)
            {
            }

            finally
            {
                // Frees the format block that GetFormat allocated, on success and on failure.
                DsUtils.FreeAMMediaType(media);
                media = null;
            }
        }

		private static void ReleaseComObject(object o)
		{
			// Null and non-COM objects are ignored, so callers can pass any field or local without
			// checking its type first.
			if (o != null && Marshal.IsComObject(o))
			{
				Marshal.ReleaseComObject(o);
			}
		}
		#endregion
        /// <summary>
        /// Upper bound for one network read; ReadBuffer returns fewer bytes when less data is
        /// available.
        /// </summary>
        const int DEFAULT_STREAM_BUFFER_SIZE = 16384;
        private int m_bufferLength = DEFAULT_STREAM_BUFFER_SIZE;
        /// <summary>
        /// Collects the bytes of the current image; a new stream is created at each start marker,
        /// so one stream holds at most one image.
        /// </summary>
        private MemoryStream m_bufferStreaming = new MemoryStream();
        private IntPtr memoryTarget = IntPtr.Zero;
        private void NetCameraStreamBW_DoWork(object sender, DoWorkEventArgs e)
        {
            ICNetCamera dau = this.m_Camera as ICNetCamera;
            // Request path sent to the network camera to ask for its continuous stream.
            string page = "/?action=stream";
            this.m_Socket = new Socket(dau.DeviceIPEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            m_Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
            // A frame is taken to run from the first start marker through the following end
            // marker, both included.
            byte[] imageStartMarker = new byte[] { 0xFF, 0xD8 };
            byte[] imageEndMarker = new byte[] { 0xFF, 0xD9 };
            System.ComponentModel.BackgroundWorker thisBW = sender as System.ComponentModel.BackgroundWorker;
            try
            {
                // Reset at every run, so a restart only follows when this run sets it again.
                this.m_isReBuildStreaming = false;
                if (!m_Socket.Connected)
                {
                    try
                    {
                        // A failed connect is written to the console and not rethrown; the request
                        // and read loop run only when m_NetworkStream is not null.
                        m_Socket.Connect(dau.DeviceIPEndPoint);
                        m_NetworkStream = new NetworkStream(m_Socket);
                    }
                    catch (Exception connectException)
                    {
                        System.Console.WriteLine(connectException.Message);
                    }
                }
                else
                {
                    // An already connected socket is torn down and replaced by a fresh connection
                    // to the same endpoint.
                    m_NetworkStream = null;
                    m_Socket.Disconnect(false);
                    m_Socket.Close();
                    m_Socket = null;
                    m_Socket = new Socket(dau.DeviceIPEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    m_Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                    m_Socket.Connect(dau.DeviceIPEndPoint);
                    m_NetworkStream = new NetworkStream(m_Socket);
                }
                if (m_NetworkStream != null)
                {
                    // SendRequest ends every line with LineTerminator and adds one more
                    // LineTerminator, so the camera sees a complete request header block.
                    SendRequest(m_NetworkStream, new string[] { 
                            "GET " + page + " HTTP/1.1",
                            "Host: " + dau.GatewayPath,
                            "Connection: Keep-Alive",
                            "User-agent: DORMETRO Presenter"
                        });
                    Bitmap bitmap = null;
                    while (!thisBW.CancellationPending)
                    {
                        // Read waits for data and returns 0 bytes once the peer closes the
                        // connection, giving an empty array here.
                        byte[] bufferData = ReadBuffer(m_NetworkStream);
                        // The end marker is searched for only while inside an image, so bytes
                        // before the first start marker are never treated as the end of a frame.
                        int imageEndIndex = m_isStreamingInImage ? this.FindByteArray(bufferData, imageEndMarker) : -1;
                        // An empty read means the connection is closed: the rebuild flag makes
                        // RunWorkerCompleted start a new connection.
                        if (bufferData.Length == 0)
                        {
                            this.m_isReBuildStreaming = true;
                            e.Cancel = true;
                            break;
                        }
                        // An end counts only after a start, and one read may hold whole frames: each is decoded before the rest is kept.
                        do
                        {
                            if (imageEndIndex > -1)
                            {
                                // The index is moved past the marker so the decoded image includes
                                // it; for an end marker found at offset 500, bytes 0 to 501 are
                                // written.
                                imageEndIndex = imageEndIndex + imageEndMarker.Length;
                                if (m_isStreamingInImage)
                                {
                                    // These bytes complete the image whose earlier part is already
                                    // in m_bufferStreaming from previous reads.
                                    byte[] imageBuffer = SubArray(bufferData, 0, imageEndIndex);
                                    WriteImageStream(imageBuffer); // 串流影像寫入
                                    try
                                    {
                                        this.m_bufferStreaming.Position = 0;
                                        // The stream is rewound before decoding because writing
                                        // left its position at the end.
                                        bitmap = (Bitmap)System.Drawing.Image.FromStream(this.m_bufferStreaming);
                                        getNetCameraStream(bitmap);
                                    }
                                    catch (Exception exc)
                                    {
                                        System.Console.WriteLine("iEndIndex > -1 : " + exc.Message);
                                    }
                                    m_isStreamingInImage = false;
                                }
                                // The bytes after the end marker are kept and searched for the
                                // next start marker in the same pass.
                                bufferData = SubArray(bufferData, imageEndIndex, bufferData.Length - imageEndIndex);
                            }
                            // With a read holding junk, a start at offset 10 and an end at offset
                            // 500, the first pass finds only the start, trims to offset 10, and
                            // the loop condition then finds the end at 490 in the trimmed buffer.
                            int imageStartIndex = this.FindByteArray(bufferData, imageStartMarker); // 影像開始位置
                            if (imageStartIndex > -1)
                            {
                                // A start marker seen while still inside an image means the
                                // previous image got no end marker in this buffer; it is closed by
                                // appending the end marker and decoded before the new image
                                // begins.
                                if (m_isStreamingInImage)
                                {
                                    WriteImageStream(imageEndMarker);
                                    try
                                    {
                                        this.m_bufferStreaming.Position = 0;
                                        bitmap = (Bitmap)System.Drawing.Image.FromStream(this.m_bufferStreaming);
                                        getNetCameraStream(bitmap);
                                    }
                                    catch (Exception exc)
                                    {
                                        System.Console.WriteLine("iStartIndex > -1 : " + exc.Message);
                                    }
                                }
                                // A new stream replaces the old one, so the previous image's bytes
                                // never prefix the next image.
                                this.m_bufferStreaming.Flush();
                                this.m_bufferStreaming = new MemoryStream();
                                bufferData = SubArray(bufferData, imageStartIndex, bufferData.Length - imageStartIndex);
                                m_isStreamingInImage = true;
                            }
                        } while (m_isStreamingInImage && (imageEndIndex = this.FindByteArray(bufferData, imageEndMarker)) > -1);
                        // Bytes of an image that has not ended yet are appended and completed by a
                        // later read.
                        if (m_isStreamingInImage) {
                            WriteImageStream(bufferData); // 串流影像寫入
                        }
                    }   //while-----end
                }
            }
            catch (SocketException socketException)
            {
                // A refused connection schedules a new attempt; any other exception ends the run
                // without one.
                if (socketException.SocketErrorCode == SocketError.ConnectionRefused)
                {
                    this.m_isReBuildStreaming = true;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // The flag is reset so the next connection starts outside any image.
                this.m_isStreamingInImage = false;
                m_Socket.Close();
            }
            // Every run ends marked as cancelled; only m_isReBuildStreaming decides whether
            // RunWorkerCompleted starts another run.
            e.Cancel = true;
        }
        private bool m_isReBuildStreaming = false;
        /// <summary>
        /// Each line is sent as ASCII followed by LineTerminator; the final extra LineTerminator
        /// leaves an empty line that ends the request headers.
        /// </summary>
        private static void SendRequest(Stream stream, IEnumerable<string> request)
        {
            foreach (var line in request)
            {
                byte[] lineData = Encoding.ASCII.GetBytes(line);
                stream.Write(lineData, 0, lineData.Length);
                stream.Write(LineTerminator, 0, 2);
            }
            stream.Write(LineTerminator, 0, 2);
        }
        /// <summary>
        /// Returns a trimmed copy when fewer bytes arrive, for example a 1000-byte read gives a
        /// 1000-byte array and a closed stream gives an empty one.
        /// </summary>
        private byte[] ReadBuffer(Stream stream)
        {
            byte[] bufferData = new byte[this.m_bufferLength];
            int length = stream.Read(bufferData, 0, m_bufferLength);
            if (length < this.m_bufferLength)
            {
                return this.SubArray(bufferData, 0, length);
            }
            return bufferData;
        }
        /// <summary>
        /// Copies length bytes starting at index; a length of 0 gives an empty array, and an
        /// out-of-range index or length throws from Array.Copy.
        /// </summary>
        private byte[] SubArray(byte[] data, int index, int length)
        {
            byte[] result = new byte[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }
        /// <summary>
        /// Returns the offset of the first match or -1: searching {1, 0xFF, 0xD9, 2} for {0xFF,
        /// 0xD9} tests offsets 0 to 2 and returns 1; a pattern longer than the array returns -1 at
        /// once.
        /// </summary>
        private int FindByteArray(byte[] arrayToSearchThrough, byte[] patternToFind)
        {
            if (patternToFind.Length > arrayToSearchThrough.Length)
            {
                return -1;
            }
            for (int i = 0; i <= arrayToSearchThrough.Length - patternToFind.Length; i++)
            {
                bool found = true;
                for (int j = 0; j < patternToFind.Length; j++)
                {
                    if (arrayToSearchThrough[i + j] != patternToFind[j])
                    {
                        found = false;
                        break;
                    }
                }
                if (found)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Appends at the stream's current position, which after a write is its end.
        /// </summary>
        private void WriteImageStream(byte[] inputBytes)
        {
            this.m_bufferStreaming.Write(inputBytes, 0, inputBytes.Length);
        }
        private void NetCameraStreamBW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
			// Restarts only when DoWork asked for a rebuild, after an empty read or a refused
			// connection, and the worker is idle.
			if(this.m_isReBuildStreaming && !NetCameraStreamBW.IsBusy)
			{
				NetCameraStreamBW.RunWorkerAsync();
			}
		}

		private void getNetCameraStream(Bitmap bitmap){
            // Rotating 180 degrees and flipping on the X axis together amount to a vertical flip
            // of the decoded image.
            bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
            if (bitmap != null)
			{
                IntPtr pData;
                // Locking with Format32bppRgb presents the pixels as 32-bit rows, so receivers get
                // the same pixel size as from the UVC path.
                System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                try
                {
                    pData = bitmapData.Scan0;
                    
                    // The byte count is the row stride times the height, for example a stride of
                    // 2560 and 480 rows give 1,228,800 bytes.
                    int imageSize = bitmapData.Stride * bitmapData.Height;
                    if (imageSize != 0)
                    {
                        if(m_FrameReceiverEX != null)
                        {
                            // Receivers read the locked pixels directly; the pointer is valid only
                            // until UnlockBits in the finally below.
                            m_FrameReceiverEX(this, pData, imageSize, bitmap.Width, bitmap.Height);
                        }
                    }
                }
				finally
				{
					bitmap.UnlockBits(bitmapData);
				}
				DeleteObject(pData);
				bitmap.Dispose();
			}
			
		}
	}
}
