namespace Symbol.MagStripe2
{
	/// <summary>
	/// Values passed to the native event call to choose pulse, reset or set.
	/// </summary>
	internal enum EventAction : uint
	{
		EVENT_PULSE		= 0x00000001,
		EVENT_RESET		= 0x00000002,
		EVENT_SET		= 0x00000003,
	}
	/// <summary>
	/// Wait return codes; WAIT_OBJECT_n means the handle at index n of the waited set was
	/// signalled, so only up to seven handles are named here.
	/// </summary>
	internal enum WaitResult : uint
	{
		/// <summary>
		/// The state of the object is signaled.
		/// </summary>
        WAIT_OBJECT_0       = 0x00000000,

		/// <summary>
		/// The state of the object is signaled.
		/// </summary>
        WAIT_OBJECT_1       = 0x00000001,

		/// <summary>
		/// The state of the object is signaled.
		/// </summary>
        WAIT_OBJECT_2       = 0x00000002,

		/// <summary>
		/// The state of the object is signaled.
		/// </summary>
        WAIT_OBJECT_3       = 0x00000003,

		/// <summary>
		/// The state of the object is signaled.
		/// </summary>
        WAIT_OBJECT_4       = 0x00000004,

		/// <summary>
		/// The state of the object is signaled.
		/// </summary>
        WAIT_OBJECT_5       = 0x00000005,

		/// <summary>
		/// The state of the object is signaled.
		/// </summary>
        WAIT_OBJECT_6       = 0x00000006,

		/// <summary>
		/// The time-out interval elapsed, and the object's state is nonsignaled.
		/// </summary>
        WAIT_TIMEOUT        = 0x00000102,

		/// <summary>
		/// The function has failed.
		/// </summary>
        WAIT_FAILED         = 0xFFFFFFFF,

		/// <summary>
		/// The specified object is a mutex object that was not released by the thread that owned the mutex object before the owning thread terminated. Ownership of the mutex object is granted to the calling thread and the mutex state is set to nonsignaled.
		/// </summary>
        WAIT_ABANDONED      = 0x00000080
	}

}
