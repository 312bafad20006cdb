namespace Symbol.MagStripe2
{
	/// <summary>
	/// internal struct to return info from the unmanaged DLL about hardware that's present (IntelliSense only!)
	/// </summary>
	internal struct MSR_VERSIONINFO
	{
		/// <summary>
		/// Each string is marshalled as a fixed 260-character inline buffer, so field order and
		/// SizeConst must match the native struct layout exactly.
		/// </summary>
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst=PInvokes.MaxStringLength)]
		internal string szDLLVersion;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst=PInvokes.MaxStringLength)]
		internal string szFWVersion;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst=PInvokes.MaxStringLength)]
		internal string szAPIVersion;
	}

	/// <summary>
	/// internal struct to return info from the unmanaged DLL about hardware that's present for Multi-Open (IntelliSense only!)
	/// </summary>
	internal struct MSR_FINDINFO
	{
		/// <summary>
		/// Same fixed 260-character inline layout as MSR_VERSIONINFO; longer native strings are
		/// truncated on marshalling.
		/// </summary>
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst=PInvokes.MaxStringLength)]
		internal string szDeviceName;		//	Device Name - such as MSR0, etc
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst=PInvokes.MaxStringLength)]
		internal string szPortName;			//	Port Name – such as USB

		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst=PInvokes.MaxStringLength)]
		internal string szFriendlyName;		//  Plug and Play friendly name
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst=PInvokes.MaxStringLength)]
		internal string szRegistryBasePath;	//	base registry path for this instance
	}

	public enum EventTypes
	{
		/// <summary>
		/// FIRST and LAST bound the valid range for looping over event kinds; they alias real
		/// members, so adding a kind means moving LAST.
		/// </summary>
		FIRST = 0,
		STATE_CHANGE = 0,
		ERROR = 1,
		LAST = 1
	}

	/// <summary>
	/// Declaration order gives STOPPED 0, IDLE 1, READY 2; reordering changes the numeric values.
	/// </summary>
	public enum States
	{
		STOPPED,
		IDLE,
		READY
	}

	public enum Results : int
	{
		/// <summary>
		/// SUCCESS aliases the driver's zero code, so managed and native success compare equal.
		/// </summary>
		SUCCESS = MSR_SUCCESS,
		/// <summary>
		/// Managed-layer codes are large negative numbers, keeping them apart from the positive
		/// 0x2000xxxx driver codes; NOSWIPEISSUED and INVALID_TIMEOUT instead sit in the driver
		/// range above its last code.
		/// </summary>
		CANCELED = -1610612707,
		PENDING = -1610612705,
		INVALID_DEVICE = -1610612703,
		NOTENABLED = -1610612720,
		ITEM_NOTFOUND = -1610612704,
		NOSWIPEISSUED = 0x20000050,
		INVALID_TIMEOUT = 0x20000051,

		//unmanaged DLL return codes
		MSR_SUCCESS				= 0,
		MSR_ERR_GLOBAL			= 0x20000001,
		MSR_ERR_PARAMETER		= 0x20000002,
		MSR_ERR_NOTOPEN			= 0x20000003,
		MSR_ERR_STILLOPEN		= 0x20000004,
		MSR_ERR_MEMORY			= 0x20000005,
		MSR_ERR_SIZE			= 0x20000006,
		MSR_ERR_NAK				= 0x20000007, 
		MSR_ERR_BAD_ANS			= 0x20000008, 
		MSR_ERR_TIMEOUT			= 0x20000009,
		MSR_ERR_ROM				= 0x2000000A, 
		MSR_ERR_RAM				= 0x2000000B, 
		MSR_ERR_EEPROM			= 0x2000000C,
		MSR_ERR_RES				= 0x2000000D, 
		MSR_ERR_CHECKSUM		= 0x2000000E, 
		MSR_ERR_BADREAD		 	= 0x2000000F, 
		MSR_ERR_NODATA			= 0x20000010, 
		MSR_ERR_NULLPOINTER		= 0x20000011,
		MSR_ERR_BUSY			= 0x20000012,
		MSR_ERR_WAKEUP			= 0x20000013,
		MSR_ERR_BUFFERED_MODE	= 0x20000014,
		MSR_ERR_UNBUFFERED_MODE	= 0x20000015,
		MSR_ERR_PORTEVENT		= 0x20000016,
		MSR_ERR_OPENFAILURE		= 0x20000017,
		MSR_ERR_BATTERYLOW		= 0x20000018,
		MSR_ERR_POWERDOWN		= 0x20000019,
		MSR_ERR_OSERROR			= 0x2000001A,

		/// <summary>
		/// Model-specific names alias the shared codes, so they are indistinguishable when compared
		/// or converted to strings; only DEVICEREMOVED is a distinct value.
		/// </summary>
		MSR3000_ERR_PARAMETER = MSR_ERR_PARAMETER,
		MSR3000_ERR_SIZE = MSR_ERR_SIZE,
		MSR3000_ERR_NODATA = MSR_ERR_NODATA,
		MSR3000_ERR_OSERROR = MSR_ERR_OSERROR,
		MSR3000_ERR_DEVICEREMOVED	= 0x20000021,
	}
}
