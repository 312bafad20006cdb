namespace Symbol.MagStripe2
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// This class declares prototype of native functions that have been defined in 
    /// "MSRAPI32.DLL".
    /// </summary>
    internal class PInvokes
    {
        // import MSRAPI32.dll functions
        [DllImport("MSRAPI32.dll", EntryPoint = "MSR_FindFirst")]
        private static extern UInt32 MSR_FindFirst(ref MSR_FINDINFO ipFI, ref IntPtr ipFindHandle);

        /// <summary>
        /// Takes the handle by value, unlike MSR_FindFirst, which fills it by reference. The handle
        /// must come from a successful MSR_FindFirst.
        /// </summary>
        [DllImport("MSRAPI32.dll", EntryPoint = "MSR_FindNext")]
        private static extern UInt32 MSR_FindNext(ref MSR_FINDINFO ipFI, IntPtr ipFindHandle);

        [DllImport("MSRAPI32.dll", EntryPoint = "MSR_FindClose")]
        private static extern UInt32 MSR_FindClose(IntPtr ipFindHandle);

        /// <summary>
        /// Both strings are marshalled as Unicode, the default on Windows CE. Open adds the ".DLL"
        /// and ":" suffixes before calling this.
        /// </summary>
        [DllImport("MSRAPI32.dll", EntryPoint = "MSR_Open")]
        private static extern UInt32 MSR_Open(string sDeviceName, string sPortName,
                                             ref IntPtr iphReader);

        [DllImport("MSRAPI32.dll", EntryPoint = "MSR_Close")]
        private static extern UInt32 MSR_Close(IntPtr hReader);

        [DllImport("MSRAPI32.dll", EntryPoint = "MSR_GetVersion")]
        private static extern UInt32 MSR_GetVersion(IntPtr hReader, ref MSR_VERSIONINFO ipVI);

        /// <summary>
        /// Writes the card data into caller-allocated native memory. The native call is given no
        /// buffer length, so the buffer must be large enough for the longest read the driver can
        /// return.
        /// </summary>
        [DllImport("MSRAPI32.dll", EntryPoint = "MSR_ReadUnbuffer")]
        private static extern UInt32 MSR_ReadUnbuffer(IntPtr hReader, IntPtr ipData, UInt32 uTimeOut);

        [DllImport("MSRAPI32.dll", EntryPoint = "MSR_Flush")]
        private static extern UInt32 MSR_Flush(IntPtr hReader);

        [DllImport("MSRAPI32.dll", EntryPoint = "MSR_GetStatus")]
        private static extern UInt32 MSR_GetStatus(IntPtr hReader,

                                                    ref UInt32 uTrack1Sampled,
                                                    ref UInt32 uTrack2Sampled,
                                                    ref UInt32 uTrack3Sampled,
                                                    ref UInt32 uTrack1Decode,
                                                    ref UInt32 uTrack2Decode,
                                                    ref UInt32 uTrack3Decode);

        [DllImport("MSRAPI32.dll", EntryPoint = "MSR_GetSetting")]
        private static extern UInt32 MSR_GetSetting(IntPtr hReader, IntPtr ipstMsrSetting);

        [DllImport("MSRAPI32.dll", EntryPoint = "MSR_SendSetting")]
        private static extern UInt32 MSR_SendSetting(IntPtr hReader, IntPtr ipstMsrSetting);

        /// <summary>
        /// ipEncryptedKSNECPAN receives raw output bytes. The size is set by the managed array the
        /// caller passes to GetPINBlock, not by this signature.
        /// </summary>
        [DllImport("MSRAPI32.dll", EntryPoint = "MSR_GetPINBlock")]
        private static extern UInt32 MSR_GetPINBlock(IntPtr hReader, string sPANDataBuffer,
            Byte bEncryption_Format, ushort uWait_Time, IntPtr ipEncryptedKSNECPAN);

        /// <summary>
        /// The return value is the raw wait result, and callers must tell signalled, timeout and
        /// failure apart themselves.
        /// </summary>
        [DllImport("Coredll.dll", EntryPoint = "WaitForSingleObject", SetLastError = true)]
        private static extern UInt32 WaitForSingleObject(IntPtr lpHandle, UInt32 dwMilliseconds);

        /// <summary>
        /// Windows CE exposes set and reset through EventModify rather than separate SetEvent and
        /// ResetEvent exports. A return of zero means failure.
        /// </summary>
        [DllImport("Coredll.dll", EntryPoint = "EventModify", SetLastError = true)]
        private static extern Int32 EventModify(IntPtr hEvent, EventAction action);

        /// <summary>
        /// bManualReset and bInitialState are Win32 BOOLs passed as UInt32: zero means false and
        /// any other value means true.
        /// </summary>
        [DllImport("COREDLL.dll", EntryPoint = "CreateEvent")]
        private static extern IntPtr CreateEvent(IntPtr ipEventAttributes, UInt32 bManualReset,
            UInt32 bInitialState, string sName);

        [DllImport("COREDLL.dll", EntryPoint = "CloseHandle")]
        private static extern UInt32 CloseHandle(IntPtr hEvent);

        /// <summary>
        /// This constant defines the maximum length of a pre-track/post-track string in bytes.
        /// </summary>
        public const int MaxPrePostSize = 10;

        /// <summary>
        /// This constant defines the maximum number of tracks on a card.
        /// </summary>
        public const int MaxTrackNum = 3;

        /// <summary>
        /// This constant defines the maximum number of fields in a track format definition.
        /// </summary>
        public const int TrackFormatLength = 5;

        /// <summary>
        /// This constant defines the maximum number of reserved characters on a track
        /// </summary>
        public const int MaxReservedCharNum = 6;

        /// <summary>
        /// This constant defines the maximum number of Additional Fields for a track format definition.
        /// </summary>
        public const int MaxAFldNum = 6;

        /// <summary>
        /// This constant defines the maximum length of a Additional Fields.
        /// </summary>
        public const int MaxAFldLength = 6;

        /// <summary>
        /// This constant defines the maximum number of Selective Commands for data formatting.
        /// </summary>
        public const int MaxSCmdNum = 4;

        /// <summary>
        /// This constant defines the maximum length of a Selective Command data.
        /// </summary>
        public const int MaxSCmdLength = 40;

        /// <summary>
        /// This constant defines the maximum number of fields that can be defined in a record.
        /// </summary>
        public const int MaxFFldNum = 16;

        /// <summary>
        /// This constant defines the maximum length of a field in a record.
        /// </summary>
        public const int MaxFFldLength = 20;

        /// <summary>
        /// This constant defines the maximum length for data passed to the unmanaged/managed layer.
        /// </summary>
        public const int MaxStringLength = 260;

        /// <summary>
        /// This member contains a copy of the handle to the MSR driver.
        /// </summary>
        internal IntPtr ipMsrHandle;

        /// <summary>
        /// This member contains the resource string class
        /// </summary>
        internal System.Resources.ResourceManager Resource;

        /// <summary>
        /// This constructor sets the class initial variables to defaults.
        /// </summary>
        internal PInvokes(System.Resources.ResourceManager resource)
        {
            // Error text comes from this manager, keyed by Results names, so it must be the
            // Resource.ResourceManager set or the messages will be empty.
            this.Resource = resource;
            // Stays zero until Open succeeds. Every other reader call passes this field, so
            // calling them before Open sends a null handle to the driver.
            this.ipMsrHandle = IntPtr.Zero;
        }

        /// <summary>
        /// This method calls the MSRAPI32 C++ DLL function MSR_Open.
        /// MSR_Open opens the primary device and takes two strings as input.
        /// </summary>
        /// <param name="sDeviceName">the device name as specified in the registry (not the friendly name)</param>
        /// <param name="sPortName">the port name as specified in the registry (not the friendly name)</param>
        /// <returns>this method return the deviece handle</returns>
        internal IntPtr Open(string sDeviceName, string sPortName)
        {
            // The device name is stored without its extension, and the driver expects the module
            // file name. For example, "MSR3000" becomes "MSR3000.DLL".
            string name = sDeviceName + ".DLL";
            // The port name gets the Windows CE device suffix. For example, "COM1" becomes
            // "COM1:".
            string port = sPortName + ":";

            Results rc = (Results)MSR_Open(name, port, ref this.ipMsrHandle);
            if (rc != Results.MSR_SUCCESS)
            {
                // The native result code is kept in the exception, so callers can branch on rc as
                // well as read the localized text.
                throw new OperationFailureException("MSR_Open " + this.Resource.GetString(rc.ToString()), rc);
            }
            return this.ipMsrHandle;
        }

        /// <summary>
        /// This method calls the MSRAPI32 C++ DLL function MSR_Close.
        /// </summary>
        internal void Close()
        {
            // The handle field is not cleared after closing, so a second Close passes the
            // already-closed handle back to the driver.
            Results rc = (Results)MSR_Close(ipMsrHandle);
            if (rc != Results.MSR_SUCCESS)
            {
                throw new OperationFailureException("MSR_Close: " + this.Resource.GetString(rc.ToString()), rc);
            }
        }

        /// <summary>
        /// This method calls the MSRAPI32 C++ DLL function MSR_FindFirst.
        /// MSR_FindFirst returns a handle that is used by MSR_FindNext and MSR_FindClose.
        /// </summary>
        /// <param name="findInfo">MSR_FINDINFO passed in as reference.</param>
        /// <param name="ipFindHandle">Reference to a IntPtr;  will contain a OS handle.</param>
        internal void FindFirst(ref MSR_FINDINFO findInfo, ref IntPtr ipFindHandle)
        {
            Results rc = (Results)MSR_FindFirst(ref findInfo, ref ipFindHandle);
            if (rc != Results.MSR_SUCCESS)
            {
                throw new OperationFailureException("MSR_FindFirst: " + this.Resource.GetString(rc.ToString()), rc);
            }
        }

        /// <summary>
        /// This function returns the next device, based on the information
        /// specified using the MSR_FindFirst
        /// </summary>
        /// <param name="findInfo">the criteria for the returned data (passed from FindFirst)</param>
        /// <param name="ipFindHandle">the find handle (returned from MSR_FindFirst)</param>
        /// <returns>true if a reader is found, false if no more readers are available</returns>
        internal bool FindNext(ref MSR_FINDINFO findInfo, IntPtr ipFindHandle)
        {
            // MSR_ERR_NODATA is the normal end of the enumeration here, not an error. Every other
            // non-success code throws.
            Results rc = (Results)MSR_FindNext(ref findInfo, ipFindHandle);
            if (rc == Results.MSR_ERR_NODATA)
            {
                return false;
            }
            else if (rc == Results.MSR_SUCCESS)
            {
                return true;
            }
            throw new OperationFailureException("MSR_FindNext: " + this.Resource.GetString(rc.ToString()), rc);
        }

        /// <summary>
        /// This method calls the MSRAPI32 DLL function MSR_FindClose.
        /// </summary>
        /// <param name="ipFindHandle">reference to a IntPtr;  contains a OS handle returned by MSR_FindFirst.</param>
        internal void FindClose(IntPtr ipFindHandle)
        {
            // This must be called once for each successful FindFirst, including after FindNext
            // returns false, or the OS find handle is left open.
            Results rc = (Results)MSR_FindClose(ipFindHandle);
            if (rc != Results.MSR_SUCCESS)
            {
                throw new OperationFailureException("MSR_FindClose: " + this.Resource.GetString(rc.ToString()), rc);
            }
        }

        /// <summary>
        /// This method calls the MSRAPI32 C++ DLL function MSR_GetVersion.
        /// </summary>
        internal void GetVersion(ref MSR_VERSIONINFO versionInfo)
        {
            Results rc = (Results)MSR_GetVersion(ipMsrHandle, ref versionInfo);
            if (rc != Results.MSR_SUCCESS)
            {
                throw new OperationFailureException("MSR_GetVersion: " + this.Resource.GetString(rc.ToString()), rc);
            }
        }

        /// <summary>
        /// This method calls the MSRAPI32 C++ DLL function MSR_ReadUnbuffer.
        /// </summary>
        /// <param name="sData">receives the card data if the read is successful, otherwise left unchanged</param>
        internal Results ReadUnbuffer(ref string sData, int bufferSize)
        {
            // allocate data buffer 
            IntPtr ipData = Marshal.AllocHGlobal(bufferSize);
            // The buffer is zeroed before the read, so the later string conversion stops at the
            // first pair of zero bytes. That holds as long as the driver writes fewer bytes than
            // bufferSize.
            for (int i = 0; i < bufferSize; i++)
            {
                Marshal.WriteByte(ipData, i, 0x00);
            }
            // The timeout of 0 is fixed here. Failures are returned, not thrown, so the caller
            // decides how to handle an error or no-data result.
            Results rc = (Results)MSR_ReadUnbuffer(ipMsrHandle, ipData, 0);
            if (rc == Results.MSR_SUCCESS)
            {
                // The buffer is read as a null-terminated UTF-16 string. On failure sData keeps
                // the value the caller passed in.
                sData = Marshal.PtrToStringUni(ipData);
            }
            // The buffer is freed on every path, because nothing between the allocation and this
            // line throws.
            Marshal.FreeHGlobal(ipData);
            return rc;
        }

        /// <summary>
        /// This method calls the MSRAPI32 C++ DLL function MSR_Flush.
        /// </summary>
        internal void Flush()
        {
            Results rc = (Results)MSR_Flush(ipMsrHandle);
            if (rc != Results.MSR_SUCCESS)
            {
                throw new OperationFailureException("MSR_Flush: " + this.Resource.GetString(rc.ToString()), rc);
            }
        }

        /// <summary>
        /// This method calls the MSRAPI32 DLL function MSR_GetStatus.
        /// </summary>
        internal Results GetStatus(ref bool bTrack1Sampled, ref bool bTrack2Sampled,
                                ref bool bTrack3Sampled, ref bool bTrack1Decode,
                                ref bool bTrack2Decode, ref bool bTrack3Decode)
        {
            UInt32 uTrack1Sampled, uTrack2Sampled, uTrack3Sampled;
            UInt32 uTrack1Decode, uTrack2Decode, uTrack3Decode;

            uTrack1Sampled = uTrack2Sampled = uTrack3Sampled = 0;
            uTrack1Decode = uTrack2Decode = uTrack3Decode = 0;

			// The result code is returned. If the call fails, all six flags come back false because
			// of the zero defaults set above.
			Results rc = (Results)MSR_GetStatus(ipMsrHandle, ref uTrack1Sampled, ref uTrack2Sampled, ref uTrack3Sampled,
									ref uTrack1Decode, ref uTrack2Decode, ref uTrack3Decode);

            // Any non-zero value the driver returns counts as true.
            bTrack1Sampled = Convert.ToBoolean(uTrack1Sampled);
            bTrack2Sampled = Convert.ToBoolean(uTrack2Sampled);
            bTrack3Sampled = Convert.ToBoolean(uTrack3Sampled);

            bTrack1Decode = Convert.ToBoolean(uTrack1Decode);
            bTrack2Decode = Convert.ToBoolean(uTrack2Decode);
            bTrack3Decode = Convert.ToBoolean(uTrack3Decode);
            return rc;
        }

        /// <summary>
        /// This method calls the MSRAPI32 C++ DLL function MSR_GetPINBlock.
        /// </summary>
        /// <param name="sPANData">value expected by the MSR_GetPINBlock API</param>
        /// <param name="btEncryptionFormat">value expected by the MSR_GetPINBlock API</param>
        /// <param name="ushPINEntryTimeout">value expected by the MSR_GetPINBlock API</param>
        /// <param name="baEncryptedPINData">value expected back from the MSR_GetPINBlock API</param>
        /// <returns>Results enum value returned by the MSR_GetPINBlock API</returns>
        internal Results GetPINBlock(string sPANData, Byte btEncryptionFormat, ushort ushPINEntryTimeout,
                                    ref Byte[] baEncryptedPINData)
        {
            // The caller sets the output size through the length of the array it passes. That
            // array must be non-null, and its length must match what the driver writes for the
            // chosen format.
            IntPtr ipEncryptedKSNandEPAN = Marshal.AllocHGlobal(baEncryptedPINData.Length);
            for (int i = 0; i < baEncryptedPINData.Length; i++)
            {
                Marshal.WriteByte(ipEncryptedKSNandEPAN, i, 0x00);
            }
            Results rc = (Results)MSR_GetPINBlock(ipMsrHandle, sPANData, btEncryptionFormat,
                                            ushPINEntryTimeout, ipEncryptedKSNandEPAN);
            // On success exactly baEncryptedPINData.Length bytes are copied back. On a timeout the
            // array is left as the caller passed it.
            if (rc == Results.MSR_SUCCESS)
            {
                for (int i = 0; i < baEncryptedPINData.Length; i++)
                {
                    baEncryptedPINData[i] = Marshal.ReadByte(ipEncryptedKSNandEPAN, i);
                }
            }
            else if (rc != Results.MSR_ERR_TIMEOUT)
            {
                // The buffer has to be freed before the throw, because the exception skips the
                // shared free below.
                Marshal.FreeHGlobal(ipEncryptedKSNandEPAN);
                throw new OperationFailureException("MSR_GetPINBlock: " + this.Resource.GetString(rc.ToString()), rc);
            }
            Marshal.FreeHGlobal(ipEncryptedKSNandEPAN);
            return rc;
        }

        #region Event Handling

        /// <summary>
        /// Passes the raw wait result through unchanged, without checking it.
        /// </summary>
        internal uint WaitForSingleObject_W(IntPtr lpHandle, uint dwMilliseconds)
        {
            return WaitForSingleObject(lpHandle, dwMilliseconds);
        }

        internal void ResetEvent(IntPtr hEvent)
        {
            // These exceptions are plain Exception, not OperationFailureException, so they carry
            // no Results code.
            if (EventModify(hEvent, EventAction.EVENT_RESET) == 0)
            {
                throw new Exception("ResetEvent : " + this.Resource.GetString("ERROR_RESETEVENT"));
            }
        }

        internal void SetEvent(IntPtr hEvent)
        {
            if (EventModify(hEvent, EventAction.EVENT_SET) == 0)
            {
                throw new Exception("SetEvent : " + this.Resource.GetString("ERROR_SETEVENT"));
            }
        }

        internal IntPtr CreateEvent_W(IntPtr ipEventAttributes, UInt32 bManualReset,
            UInt32 bInitialState, string sName)
        {
            IntPtr hEventHandle = CreateEvent(ipEventAttributes, bManualReset, bInitialState, sName);
            if (hEventHandle == IntPtr.Zero)
            {
                throw new Exception("CreateEvent : " + this.Resource.GetString("ERROR_CREATEEVENT"));
            }
            return hEventHandle;
        }

        /// <summary>
        /// The CloseHandle result is ignored, so closing an invalid handle fails without an error.
        /// </summary>
        internal void CloseHandle_W(IntPtr hEvent)
        {
            CloseHandle(hEvent);
        }

        #endregion

    }
}
