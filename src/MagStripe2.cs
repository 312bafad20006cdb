using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;

namespace Symbol.MagStripe2
{
	/// <summary>
	/// MagStripe2 provides an interface to the magnetic stripe reader
	/// </summary>
	public class MagStripe2 : System.IDisposable
	{
		#region constants

		/// <summary>
		/// Firmware version prefix of a DCR device
		/// </summary>
		internal const string FMVERSION_CHECK = "DCR";


		//timeout in milliseconds to wait while Swipe thread cleans up
		private const int MAX_WAIT_THREAD_EXIT = 1000;//1 sec

		//Size of the encrypted PIN block
		const int ENCRYPTEDBUFFER_MAXSIZE = 18;

		// WaitForSingleObject Infinite wait
		const uint INFINITE = 0xFFFFFFFF;		
		


		#endregion

		#region public methods
		/// <summary>
		/// The delegate used for the OnSwipe EventHandler 
		/// </summary>
		/// <param name="magData">Data from MagStripeData object</param>
		public delegate void OnSwipeHandler(MagStripeData magData);

		/// <summary>
		/// The delegate used for the OnPINEnter EventHandler 
		/// </summary>
		/// <param name="PINdata">Data from PINData object</param>
		public delegate void OnPINEnterHandler(PINData PINdata);

		/// <summary>
		/// The delegate used for the OnStatus EventHandler 
		/// </summary>
		/// <param name="statusData">Data from StatusData object</param>
		public delegate void OnStatusHandler(StatusData statusData);

		#endregion

		/// <summary>
		/// These private events hold the handlers. The public add/remove accessors also keep the
		/// handler counts that cleanup relies on.
		/// </summary>
		private event OnSwipeHandler OnSwipeCallback;
		private event OnPINEnterHandler OnPINEnterCallback;
		private event OnStatusHandler OnStatusCallback;


		//Syncronization objects - Used for locking
		private readonly Object AccessPendingSwipe = new Object();		
		private readonly Object AccessEnablingObject = new Object();
		private readonly Object AccessPINPendObject = new Object();
				

		#region private members

		//ResourceManager for strings
		internal ResourceManager Resource;
		// Handle for Config object 
		private Config				pConfig		 = null;
		// handle for Version object
		private Version				pVersion;
		// Access to MSRAPI32.dll calls
		internal PInvokes			PInvokes;	
		//Control to invoke OnSwipe, OnStatus and OnPINEnter callbacks
		private Control  OnSwipeInvokeControl = new Control();
		/// <summary>
		/// Callbacks are run through Control.Invoke on these controls. Handlers therefore run on
		/// the thread that created this object, not on the swipe or PIN worker thread.
		/// </summary>
		private Control  OnPINEnterInvokeControl = new Control();
		private Control  OnStatusInvokeControl = new Control();


		//Determine if the device is enabled		
		private bool				pbIsEnabled;  
		//Determine if enter debit PIN is cancelling
		private bool				pCancelling;
		private bool				pDisabling;


		////Device Handle
		private System.IntPtr ipMsrHandle;
		//Determine if a swipe is pending
		private bool				pbSwipePending;
		//Determine if PIN entry is pending
		private bool				pbIsPINPending;

		/// <summary>
		/// These counts let cleanup skip GetInvocationList when a callback field was never
		/// subscribed and is still null.
		/// </summary>
		private int					SwipeHandlerCount;
		private int					PINEnterHandlerCount;
		private int					StatusHandlerCount;
		#endregion

		//Device name
		internal string psDeviceName;
		//Port name
		internal string psPortName;



		#region internal members

		//Global Magnetic stripe data object
		internal MagStripeData GlobalMagData;
		//Used to determine if swipeWait is in progress
		internal bool pbIsSwipeWaitInProgress;
		//Global PIN data object
		internal PINData PINData;
		//Used to determine if EnterDebitPINWait is in progress
		internal bool pbIsEnterDebitPINWaitInProgress;
		//Event used for Synchronous SwipeWait
		internal System.IntPtr pSwipeWaitHandle;
		private object pAccessSwipeThreadRunningFlag = new Object();
		//Event used for Synch call of Flush
		internal System.IntPtr pFlushWaitHandle;		
		#endregion

		/// <summary>
		/// MagStripe2 default constructor.
		/// </summary>
		public MagStripe2()
		{
			// The resource manager is also handed to Devices, because enumerating devices builds
			// its own PInvokes from it. It must be set before FirstSupportedDeviceInit reads
			// Devices.SupportedDevices.
			Resource = new ResourceManager("Symbol.MagStripe2.Resource", this.GetType().Assembly);
			Devices.Resource = Resource;
			FirstSupportedDeviceInit();
		}

		#region internal methods

		/// <summary>
		/// Uses the first reader that enumeration found. If no reader was found it throws
		/// INVALID_DEVICE and opens nothing.
		/// </summary>
		internal void FirstSupportedDeviceInit()
		{
			if(Devices.SupportedDevices.Length > 0)
				Initialize(Devices.SupportedDevices[0].DeviceName,
				Devices.SupportedDevices[0].PortName);				
			else
				throw new OperationFailureException(
					Resource.GetString("INVALID_DEVICE"), 
					Results.INVALID_DEVICE);
			
		}

		/// <summary>
		/// MagStripe2 constructor that takes Device as a parameter.
		/// </summary>
		public MagStripe2(Device device)
		{
			Resource = new ResourceManager("Symbol.MagStripe2.Resource", this.GetType().Assembly);
			Devices.Resource = Resource;
			Initialize(device.DeviceName, device.PortName);			
		}


		/// <summary>
		/// MagStripe2 constructor that takes a string type DllName as a parameter.
		/// </summary>
		public MagStripe2(string DllName)
		{
			Resource = new ResourceManager("Symbol.MagStripe2.Resource", this.GetType().Assembly);
			Devices.Resource = Resource;			
			DllNameInit(DllName);
		}

		/// <summary>
		/// DllName may be given either as a driver DLL name or as a device name. For a device
		/// listed as "ABC", the input "ABC.DLL" matches DllName "abc.dll", and the input "abc"
		/// matches DeviceName "ABC".
		/// </summary>
		internal void DllNameInit(string DllName)
		{
			//if DllName entered is either null or ""
			if(DllName == null || DllName.Trim() == "")
			{
				throw new InvalidUsageException("DLLName: " + Resource.GetString("INVALIDPARAM"));
			}
			else
			{
				//converting the input DLLName to Device instance
				foreach(Device Dev in Devices.SupportedDevices)
				{
					if(Dev.DllName == DllName.ToLower() || Dev.DeviceName == DllName.ToUpper())
					{
						Initialize(Dev.DeviceName, Dev.PortName);
						return;
					}
				}	
			}            

            // Reached only when no supported device matched the given name.
            throw new OperationFailureException(
                Resource.GetString("INVALID_DEVICE"),
                Results.INVALID_DEVICE);
            
		}

		/// <summary>
		/// MagStripe2 constructor that takes a string type DllName as a parameter.
		/// </summary>
		internal MagStripe2(string DllName, string resourceBaseName)
		{			
			// Null or empty DllName falls back to the first supported device instead of throwing.
			Resource = new ResourceManager(resourceBaseName, this.GetType().Assembly);
			Devices.Resource = Resource;			
			if(DllName == string.Empty || DllName == null)
			{
				FirstSupportedDeviceInit();
			}
			else
			{
				DllNameInit(DllName);
			}
		}
		#endregion



		#region public events

		/// <summary>
		/// Event handler for the OnSwipe callback
		/// </summary>
		/// <param name="OnSwipeHandler">local method to use for handling the event</param>
		public event OnSwipeHandler OnSwipe
		{
			// The count must change together with the subscription; CleanUpSwipeResources tests it
			// before walking the invocation list.
			add 
			{
				OnSwipeCallback += value;
				SwipeHandlerCount++;
			}


			remove 
			{
				OnSwipeCallback -= value;
				SwipeHandlerCount--;
			}
		}

		/// <summary>
		/// Event handler for the OnPINEnter callback
		/// </summary>
		/// <param name="OnPINEnterHandler">local method to use for handling the event</param>
		public event OnPINEnterHandler OnPINEnter
		{
			add
			{
				OnPINEnterCallback += value;
				PINEnterHandlerCount++;
			}

			remove
			{
				OnPINEnterCallback -= value;
				PINEnterHandlerCount--;
			}
		}

		/// <summary>
		/// Event handler for the OnStatus callback
		/// </summary>
		/// <param name="OnStatusHandler">local method to use for handling the event</param>
		public event OnStatusHandler OnStatus
		{
			add
			{
				OnStatusCallback += value;
				StatusHandlerCount++;
			}

			remove
			{
				OnStatusCallback -= value;
				StatusHandlerCount--;
			}
		}

		#endregion
		#region internal methods
		/// <summary>
		/// Initialize
		/// </summary>
		private void Initialize(string device, string port)
		{
			// This only records names and resets state. The device is opened later, by Enable.
			PInvokes = new PInvokes(Resource);

			psDeviceName = device;
			psPortName   = port;
			
			pbSwipePending = false;
			
			pbIsPINPending = false;

			pbIsSwipeWaitInProgress = false;
			pbIsEnterDebitPINWaitInProgress = false;

			pSwipeWaitHandle = IntPtr.Zero;
			pFlushWaitHandle = IntPtr.Zero;

			GlobalMagData = null;
			PINData = null;
			pDisposed = false;

			// Invoke needs a window handle, created here on the thread that creates this object.
			OnSwipeInvokeControl.CreateControl();
			OnPINEnterInvokeControl.CreateControl();
			OnStatusInvokeControl.CreateControl();
		}

				

		#endregion

		#region public properties
		/// <summary>
		/// IsSwipePending
		/// </summary>
		/// <remarks>Determine if a swipe is pending</remarks>	
		public bool IsSwipePending
		{
			get {return pbSwipePending;}
		}
		/// <summary>
		/// IsPINPending
		/// </summary>
		/// <remarks>Determine if a PIN entry is pending</remarks>
		public bool IsPINPending
		{
			get {return pbIsPINPending;}
		}
		/// <summary>
		/// Config
		/// </summary>
		/// <remarks>Used to access Config Property</remarks>
		public Config Config
		{
			// Config is built once. The device is opened first because Config depends on the
			// firmware version read from the reader. A firmware string starting with "DCR" marks
			// the reader as DCR, and EnterDebitPIN refuses readers that are not DCR.
			get 
			{
                CheckDisposed();
				if (pConfig == null) 
				{
					if (!pbIsEnabled)
					{
						Enable();
					}
					
					pConfig = new Config(Version.FWVersion.StartsWith(FMVERSION_CHECK), Resource);
				}				
				return pConfig;
			}
		}
		/// <summary>
		/// Version : Get version information
		/// </summary>
		/// <remarks>Used to access Version Property</remarks>
		public Version Version
		{
			// The version is read through the native API once and then cached, so the device is
			// opened first if needed.
			get 
			{
                CheckDisposed();
				if (pVersion == null)
				{
					if (!pbIsEnabled)
					{
						Enable();
					}
					pVersion = new Version(PInvokes);
				}
				

				return pVersion;
			}
		}
		/// <summary>
		/// IsEnabled
		/// </summary>
		/// <remarks> Returns boolean value</remarks>
		public bool IsEnabled
		{
			get {return pbIsEnabled;}
		}
		#endregion

		#region Callbacks

		/// <summary>
		/// Control.Invoke is synchronous: the calling thread, including a worker thread, waits
		/// until every status handler returns.
		/// </summary>
		internal void RaiseOnStatusCallback(States state, string text)
		{	
			if(OnStatusCallback != null)
			{			
				OnStatusInvokeControl.Invoke(OnStatusCallback,
					new object[] { new StatusData(state, text) });			
			}
		}


		/// <summary>
		/// The handle is cleared after closing, so a second Close does nothing.
		/// </summary>
		internal void Close()
		{
			if(PInvokes.ipMsrHandle != IntPtr.Zero)
			{
				PInvokes.Close();
				PInvokes.ipMsrHandle = IntPtr.Zero;
				ipMsrHandle = IntPtr.Zero;
			}			
		}
		#endregion


		#region public methods

		/// <summary>
        /// Start of Methods
		/// Enable MagStripe object if it is idle
		/// </summary>		
		public void Enable()
		{
			CheckDisposed();
			// The lock keeps concurrent callers from opening the device twice; the Config getter
			// and the power-down recovery in SwipeThread both call Enable.
			lock (AccessEnablingObject)
            {
                if (!pbIsEnabled)
                {
                    ipMsrHandle = PInvokes.Open(psDeviceName, psPortName);
					
                    // Waits 500 ms after opening before the device is used.
                    System.Threading.Thread.Sleep(500);//Give device time to open

				    pbIsEnabled = true;
				    RaiseOnStatusCallback(States.IDLE, "State = Idle");            
                }
            }
		}



		/// <summary>
		/// Disable Magstripe object and flush/close pending Swipe operation
		/// </summary>
		public void Disable()
		{
			// pDisabling tells a running swipe thread to skip the read and not raise OnSwipe.
			CheckDisposed();

			//if swipe thread is running we need to let it know that we are disabling
			if (pbSwipeThreadRunning)				
				pDisabling = true;

			if(pbIsEnabled)
			{
				Flush();
				Close();
				pbIsEnabled = false;
			}
			// STOPPED is reported even when the object was already disabled.
			RaiseOnStatusCallback(States.STOPPED, "State = Stopped");
		}
	    /// <summary>
	    /// Ends a pending read and waits up to 1 s for the swipe thread to signal this manual-reset
	    /// event as it exits. The handle is zeroed after closing, and the swipe thread checks for
	    /// zero before signalling.
	    /// </summary>
	    internal void Flush()
		{
			if(!IsSwipePending)
				return;

			pFlushWaitHandle = PInvokes.CreateEvent_W(IntPtr.Zero, 1, 0, null);
			PInvokes.Flush();
			WaitResult waitResult = (WaitResult)PInvokes.WaitForSingleObject_W(pFlushWaitHandle, 
				MAX_WAIT_THREAD_EXIT);	
			if (waitResult == WaitResult.WAIT_OBJECT_0)
			{
				PInvokes.ResetEvent(pFlushWaitHandle);
			}			
			PInvokes.CloseHandle_W(pFlushWaitHandle);
			pFlushWaitHandle = IntPtr.Zero;					
		}

		/// <summary>
		/// SwipeWait : A blocking call that waits until a Swipe event, timeout, cancel event, or error occurs.
		/// </summary>
		/// <param name="timeout">The valid timeout range is: 1000 - 300000 milliseconds (5 minutes).</param>
		public MagStripeData SwipeWait(int timeout)
		{
			// if there is no swipe pending !
			if(!pbSwipePending) 
				Enable();
			else//and swipe is pending
			{
				// A second request while one is pending gets an empty result marked PENDING; no
				// second read is started, and the pending read keeps its data object.
				MagStripeData pendingData = new MagStripeData(0);
				pendingData.pResult = Results.PENDING;
				return pendingData;
			}

			// Valid range is 1000 to 300000 ms. Enable has already run, so the device stays open
			// even when the timeout is rejected.
			if (timeout < MAX_WAIT_THREAD_EXIT || timeout > 300000)//if timeout is not in valid bounds !
			{
				GlobalMagData = new MagStripeData(0);
				GlobalMagData.pResult = Results.INVALID_TIMEOUT;
				return GlobalMagData;
			}

			return SyncSwipe(timeout);
		}
		
		/// <summary>
		/// Swipe : A non-blocking call that waits until a Swipe event, timeout, cancel event, or error occurs.
		///         Handled by the OnSwipe event.
		/// </summary>
		public Results Swipe() 
		{
			//If there is no swipe pending !
			if(!pbSwipePending)
			{
				// The device must be open before the thread starts, since SwipeThread reads Config
				// and calls the reader.
				Enable();
				StartReadThread();									
				return Results.SUCCESS;
			}

			// returns PENDING if already in a swipe operation
			return Results.PENDING;						
		}


		/// <summary>	
		/// Cancel a pending swipe operation
		/// </summary>
		public Results SwipeCancel()
		{
			//if swipe thread is running and there is a swipe pending.
			if (pbSwipePending)
			{
				CheckDisposed();
				if (pbSwipeThreadRunning)
				{
					// If the thread has not reached the read yet it skips it, and in every case it
					// raises no OnSwipe.
					pCancelling = true;
				}

				if(pbIsEnabled)
				{
					Flush();
				}
				return Results.SUCCESS;
			}

			return Results.NOSWIPEISSUED;
		}
		#endregion

		#region private methods

		/// <summary>
		/// common start for the read thread
		/// </summary>
		internal void StartReadThread()
		{
			// The pending flag is set before the thread starts, so IsSwipePending is already true
			// when Swipe returns.
			lock(AccessPendingSwipe)
				pbSwipePending = true;

			// The completion event of an earlier swipe is reset, so Dispose waits for this thread.
			if (pSwipeThreadCompletedEvent != null)
				pSwipeThreadCompletedEvent.Reset();

			// StartReadThread then busy-waits until the thread sets pbSwipeThreadRunning, so
			// SwipeCancel and Disable can rely on that flag afterwards, or until the thread has
			// already ended and cleared the pending flag.
			Thread SwipeThrd = new Thread(new ThreadStart(SwipeThread));
			SwipeThrd.Start();

			// wait for the thread to start before we continue processing
			while(!pbSwipeThreadRunning && pbSwipePending)
				Thread.Sleep(1);

		}



		
		/// <summary>
		/// Start of private methods
		/// SyncSwipe: Manage the swipe request
		/// </summary>
		/// 
		private MagStripeData SyncSwipe(int timeout)
		{
			// This flag must be set before the thread starts: it makes the thread signal
			// pSwipeWaitHandle instead of raising OnStatus and OnSwipe.
			pbIsSwipeWaitInProgress = true;

			// Manual-reset event, initially not signalled.
			pSwipeWaitHandle = PInvokes.CreateEvent_W(IntPtr.Zero, 1, 0, null);
			StartReadThread();
            
			uint wait;
			wait = PInvokes.WaitForSingleObject_W(pSwipeWaitHandle, (uint)(timeout));
			switch ((WaitResult)wait)
			{
				case WaitResult.WAIT_OBJECT_0:	// Swipe event
					PInvokes.ResetEvent(pSwipeWaitHandle);
					break;
				case WaitResult.WAIT_TIMEOUT:	// Swipe timeout
					// Cancel any pending swipes
					Flush();
					GlobalMagData.pBufferSize = 0;
					GlobalMagData.pEventText = "";
					GlobalMagData.pResult = Results.MSR_ERR_TIMEOUT;
					break;
				default:	
					break;
			}
			// The handle is zeroed after closing so a late swipe thread does not signal a closed
			// handle.
			PInvokes.CloseHandle_W(pSwipeWaitHandle);
			pSwipeWaitHandle = IntPtr.Zero;

			pbIsSwipeWaitInProgress = false;

			return GlobalMagData;
		}        


        /// <summary>
        /// Non-blocking PIN entry; the result arrives through OnPINEnter. Timeout must fit the
        /// ushort passed to the reader (0 to 65535). pbIsPINPending is set before the worker
        /// thread starts, so IsPINPending is already true when this method returns.
        /// </summary>
        public Results EnterDebitPIN(int Timeout, string PANData)
        {
            if (Timeout < 0 || Timeout > ushort.MaxValue)
				throw new InvalidUsageException("Timeout: " + Resource.GetString("INVALID_TIMEOUT"));
			
			if(PANData == null || PANData == string.Empty)
				throw new InvalidUsageException("PANData: " + Resource.GetString("INVALIDPARAM"));				
			
			Enable();
 
			// Reading Config here also guarantees pConfig is non-null before EnterDebitPINCall
			// uses it directly.
			if(!Config.IsDCR)
				throw new InvalidUsageException(Resource.GetString("NOT_DCR_DEVICE"));


			ThreadStart PinThreadDelegate = delegate { EnterDebitPINCall(Timeout, PANData); };   
			lock(AccessPINPendObject)
				pbIsPINPending = true;
			if (pPINEnterThreadCompletedEvent != null)
				pPINEnterThreadCompletedEvent.Reset();
			new Thread(PinThreadDelegate).Start();

			return Results.SUCCESS;
        }

		/// <summary>
		/// Blocking variant. The progress flag makes EnterDebitPINCall skip OnPINEnter and the
		/// completion event and just fill PINData.
		/// </summary>
		public PINData EnterDebitPINWait(int Timeout, string PANData)
		{
			if (Timeout < 0 || Timeout > ushort.MaxValue)
				throw new InvalidUsageException("Timeout: " + Resource.GetString("INVALID_TIMEOUT"));
			
			if(PANData == null || PANData == string.Empty)
				throw new InvalidUsageException("PANData: " + Resource.GetString("INVALIDPARAM"));				
			
			Enable();
 
			if(!Config.IsDCR)
				throw new InvalidUsageException(Resource.GetString("NOT_DCR_DEVICE"));


			pbIsEnterDebitPINWaitInProgress = true;

			EnterDebitPINCall(Timeout, PANData);
			
			pbIsEnterDebitPINWaitInProgress = false;
			return PINData;
		}


        private void EnterDebitPINCall(int Timeout, string PANData)
        {			

			lock(AccessPINPendObject)
				pbIsPINPending = true;

			if(!pbIsEnterDebitPINWaitInProgress && pPINEnterThreadCompletedEvent == null)
				pPINEnterThreadCompletedEvent = new ManualResetEvent(false);


			// The reader fills a 36-byte buffer, of which only the first 18 bytes are kept. If the
			// call fails, EncryptedPINBuffer stays null.
			byte[] PINEncryptedBuffer = new byte[36];
			byte[] EncryptedPINBuffer = null;
			Results result;
			result = PInvokes.GetPINBlock(PANData, pConfig.PINEncryptionFormat, (ushort)Timeout, ref PINEncryptedBuffer);
			if (result == Results.SUCCESS)
			{
				EncryptedPINBuffer = new byte[ENCRYPTEDBUFFER_MAXSIZE];
				for (int i = 0; i < ENCRYPTEDBUFFER_MAXSIZE; i++)
				{
					EncryptedPINBuffer[i] = PINEncryptedBuffer[i];
				}
			}
            
			// PINData is replaced on every call, including failures.
			PINData = new PINData(PANData, EncryptedPINBuffer, result);
			
			lock(AccessPINPendObject)
				pbIsPINPending = false;

			// Only the asynchronous path raises OnPINEnter and then signals the event that Dispose
			// waits on.
			if(!pbIsEnterDebitPINWaitInProgress)
			{
				RaiseOnPINEnterCallback(PINData);
				pPINEnterThreadCompletedEvent.Set();
			}
        }

		private void RaiseOnPINEnterCallback(PINData PINData)
		{			
			if(OnPINEnterCallback != null)
			{
				OnPINEnterInvokeControl.Invoke(OnPINEnterCallback, 
					new object[] { PINData } );					
			}
		}
		#endregion

		bool pbSwipeThreadRunning = false;

		internal ManualResetEvent pSwipeThreadCompletedEvent;
		internal ManualResetEvent pPINEnterThreadCompletedEvent;

		/// <summary>
		/// The running flag is set first because StartReadThread spins on it. It is cleared before
		/// the flush event is signalled, so Flush sees the thread gone once it wakes.
		/// </summary>
		private void SwipeThread()
		{
			Results Result;
			lock(pAccessSwipeThreadRunningFlag)
				pbSwipeThreadRunning = true;

			if(pSwipeThreadCompletedEvent == null)
				pSwipeThreadCompletedEvent = new ManualResetEvent(false);

			Result = Results.CANCELED;
			// Each swipe gets a new MagStripeData sized by Config.BufferSize, so an object already
			// passed to a handler is not overwritten.
			GlobalMagData = new MagStripeData(Config.BufferSize);
			
			if(!pbIsSwipeWaitInProgress)
			{
				RaiseOnStatusCallback(States.READY,"State = Ready");
			}					

			GlobalMagData.pEventText = "Swipe Pending";
			GlobalMagData.pResult = Results.PENDING;

			// If a cancel or disable arrives before the read starts, the read is skipped and the
			// result stays CANCELED.
			if(!pCancelling && !pDisabling)   
			{
				Result = PInvokes.ReadUnbuffer( 
					ref GlobalMagData.pData,
					Config.BufferSize);

				if (Result == Results.SUCCESS)
				{
					// The sampled and decode flags are fetched only after a successful read;
					// DecodeSwipeData uses the decode flags to pick tracks.
					Result = PInvokes.GetStatus(
						ref GlobalMagData.pTrack1Sampled,
						ref GlobalMagData.pTrack2Sampled,
						ref GlobalMagData.pTrack3Sampled,
						ref GlobalMagData.pTrack1Decode,
						ref GlobalMagData.pTrack2Decode,
						ref GlobalMagData.pTrack3Decode);

				}
			}
			GlobalMagData.ptTimeStamp = DateTime.Now;

			if (Result == Results.SUCCESS)
			{
				GlobalMagData.DecodeSwipeData(this.Config.TrackSentinels);
				GlobalMagData.RetrievePANData(this.Config.PANDataSentinels);
				GlobalMagData.pEventText = "Swipe Complete";
				GlobalMagData.pResult = Results.SUCCESS;
			}
			else
			{
				GlobalMagData.pPANData = null;
				switch (Result)
				{
					// After a power-down the reader is closed and opened again. The read has ended, so
					// the pending flag is cleared first and Disable does not wait for this thread.
					case Results.MSR_ERR_POWERDOWN:		// Re-init after power down
						lock(AccessPendingSwipe)
							pbSwipePending = false;
						Disable();
						Enable();
						pDisabling = false;
						GlobalMagData.pResult = Result;
						break;
					case Results.MSR3000_ERR_DEVICEREMOVED:	// Just report it.
						GlobalMagData.pResult = Result;
						break;
					case Results.MSR_ERR_TIMEOUT:			
						GlobalMagData.pEventText = "Swipe Timeout";
						GlobalMagData.pResult = Result;
						break;
					case Results.MSR_ERR_NODATA:
						GlobalMagData.pEventText = "No Data";
						GlobalMagData.pResult = Result;
						break;
					default:
						GlobalMagData.pEventText = "Swipe Canceled";
						GlobalMagData.pResult = Results.CANCELED;
						break;
				}
			}
			
			
			// The pending flag is cleared before anyone is signalled, so a new Swipe may start
			// from inside the OnSwipe handler.
			lock(AccessPendingSwipe)
				pbSwipePending = false;

			lock(pAccessSwipeThreadRunningFlag)
				pbSwipeThreadRunning = false;

			//call flush SetEvent
			if(pFlushWaitHandle != IntPtr.Zero)
				PInvokes.SetEvent(pFlushWaitHandle);


			// Asynchronous mode reports Idle and then delivers the data. Synchronous mode only
			// wakes SyncSwipe.
			if(!pbIsSwipeWaitInProgress)
			{
				RaiseOnStatusCallback(States.IDLE, "State = Idle");
				if(!pCancelling && !pDisabling)
				{
					RaiseOnSwipeCallback(GlobalMagData);
				}
			}
			else if(pSwipeWaitHandle != IntPtr.Zero)
			{
				PInvokes.SetEvent(pSwipeWaitHandle);
			}
			
			// The flags are reset so one cancel or disable does not affect the next swipe.
			pCancelling = false;
			pDisabling  = false;
			// This manual-reset event stays set, so the wait in Dispose returns at once if the
			// thread already finished.
			if (pSwipeThreadCompletedEvent != null)
				pSwipeThreadCompletedEvent.Set();
		}

		private void RaiseOnSwipeCallback(MagStripeData GlobalMagData)
		{
			if(OnSwipeCallback != null)
			{
				OnSwipeInvokeControl.Invoke(OnSwipeCallback,
					new object[] { GlobalMagData } );				
			}
		}

		/// <summary>
		/// Free unmanaged resources
		/// </summary>
		public void Dispose()
		{
			// Disable flushes and closes the reader first. Dispose then waits up to 1 s for each
			// worker. If a worker does not finish in time, its handlers and controls are left in
			// place. A second call does nothing.
			if (pDisposed)
				return;
			Dispose(true);

			if(pSwipeThreadCompletedEvent != null)
			{
				if (pSwipeThreadCompletedEvent.WaitOne(MAX_WAIT_THREAD_EXIT, false))
				{
					pSwipeThreadCompletedEvent.Reset();
					pSwipeThreadCompletedEvent = null;
					CleanUpSwipeResources();

				}
			}
			else
			{
				CleanUpSwipeResources();
			}

			if(pPINEnterThreadCompletedEvent != null)
			{
				if(pPINEnterThreadCompletedEvent.WaitOne(MAX_WAIT_THREAD_EXIT, false))
				{
					pPINEnterThreadCompletedEvent.Reset();
					pPINEnterThreadCompletedEvent = null;
					CleanUpPINEnterResources();
				}
			}
			else
			{
				CleanUpPINEnterResources();
			}
			GC.SuppressFinalize(this);
		}

		private void CleanUpSwipeResources()
		{
			OnSwipeHandler swipeDelegate;
			OnStatusHandler statusDelegate;

			// With no subscriptions OnSwipeCallback is null, so its invocation list is read only
			// when the count is positive.
			if(SwipeHandlerCount > 0)
			{
				foreach(Delegate d in OnSwipeCallback.GetInvocationList())
				{
					swipeDelegate = (OnSwipeHandler)d;
					OnSwipe -= swipeDelegate;
				}
				OnSwipeCallback = null;
			}
			OnSwipeInvokeControl.Dispose();

			if(StatusHandlerCount > 0)
			{
				foreach(Delegate d in OnStatusCallback.GetInvocationList())
				{
					statusDelegate = (OnStatusHandler)d;
					OnStatus -= statusDelegate;
				}
				OnStatusCallback = null;
			}
			OnStatusInvokeControl.Dispose();
		}

		private void CleanUpPINEnterResources()
		{
			if (PINEnterHandlerCount > 0)
			{
				OnPINEnterHandler PINEnterDelegate;
				foreach(Delegate d in OnPINEnterCallback.GetInvocationList())
				{
					PINEnterDelegate = (OnPINEnterHandler)d;
					OnPINEnter -= PINEnterDelegate;
				}
				OnPINEnterCallback = null;
			}
			OnPINEnterInvokeControl.Dispose();
		}

		/// <summary>
		/// The finalizer calls the native library directly with the stored handle instead of going
		/// through other managed objects.
		/// </summary>
		~MagStripe2()
		{
			Dispose(false);
		}

		#region IDisposable Members & Helpers
		private bool pDisposed;

		/// <summary>
		/// Free unmanaged resources
		/// </summary>
		/// <param name="bDisposing">true = called from Dispose</param>
		private void Dispose(bool bDisposing)
		{
			if (!bDisposing)
			{
				MSR_Flush(ipMsrHandle);
				MSR_Close(ipMsrHandle);
			}

			if (bDisposing)
			{
				Disable();
			}

			// dispose method is called only once.				
			pDisposed = true;						
		}

		[DllImport("MSRAPI32.dll")]
		private static extern uint MSR_Close( System.IntPtr hReader );		

		[DllImport("MSRAPI32.dll")]
		private static extern uint MSR_Flush( System.IntPtr hReader );

		/// <summary>
		/// pDisposed is set by Dispose(bool); every public entry point that checks it throws once
		/// it is set.
		/// </summary>
		private void CheckDisposed()
		{
			if (pDisposed)
			{
				throw new ObjectDisposedException("");
			}
		}
		#endregion
	}
}
