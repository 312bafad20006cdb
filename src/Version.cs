namespace Symbol.MagStripe2
{
    using System;
	#region Class Version

    /// <summary>
    /// This class provides versioning information for the MSR API.
    /// </summary>
    public class Version
    {
        /// <summary>
        /// Member contains a copy of the APIVersion passed up by MsrFramework
        /// </summary>
		private string pAPIVersion = "";

        /// <summary>
        /// Member contains a copy of the DLLVersion passed up by MsrFramework
        /// </summary>
		private string pDLLVersion = "";

        /// <summary>
        /// Member contains a copy of the FWVersion passed up by MsrFramework
        /// </summary>
		private string pFWVersion = "";

        /// <summary>
        /// Member contains a copy of the Framework Assembly Version
        /// </summary>
		private string pAsmVersion = "";

		/// <summary>
		/// The constructor is internal and only used by the Framework.
		/// </summary>
		/// <param name="pi">The P/Invoke class that has information about the MSR.</param>
		internal Version(PInvokes pi)
		{
			// The version strings come from the open reader, so the PInvokes object must already
			// hold a valid handle. If GetVersion fails it throws, and no Version object is
			// created.
			MSR_VERSIONINFO vi = new MSR_VERSIONINFO();

            pi.GetVersion(ref vi);
            pDLLVersion = vi.szDLLVersion;
            pFWVersion = vi.szFWVersion;
            pAPIVersion = vi.szAPIVersion;

            pAsmVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
		}

        /// <summary>
        /// Gets the API version.
        /// </summary>
        public string APIVersion
        {
            get
            {
                return pAPIVersion;
            }
        }

		/// <summary>
		/// Gets the DLL version.
		/// </summary>
		public string DLLVersion
		{
            get
            {
                return pDLLVersion;
            }
		}

		/// <summary>
		/// Gets the FW version.
		/// </summary>
		public string FWVersion
        {
            get
            {
                return pFWVersion;
            }
		}

		/// <summary>
		/// Gets the Framework Assembly version.
		/// </summary>
		public string Assembly
		{
			get
			{
				return pAsmVersion;
			}
		}
    }
	#endregion //Class Version
}
