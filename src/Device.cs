using System;
using System.Resources;
using System.Collections;

namespace Symbol.MagStripe2
{
	/// <summary>
	/// Wrapper class to store information about MagStripe2 device.
	/// </summary>
	public class Devices
	{
		/// <summary>
		/// Resourcemanager
		/// </summary>
		internal static ResourceManager Resource;
		/// <summary>
		/// Private array variable to hold Device classes that are supported.
		/// </summary>
		private static Device[]	pSupportedDevices;
		
		/// <summary>
		/// Only static members are used; the list is built once on first access and then cached for
		/// the whole process.
		/// </summary>
		internal Devices(){}
		/// <summary>
		/// List of supported device.
		/// </summary>
		public static Device[] SupportedDevices
		{
			get
			{
				bool found = true;

				// Devices.Resource must already be set, because enumeration builds a PInvokes from
				// it; the MagStripe2 constructors set it first.
				if( pSupportedDevices == null)
				{
					MSR_FINDINFO Find = new MSR_FINDINFO();
					PInvokes pinvokes = new PInvokes(Resource);
					
					IntPtr ipFindHandle = IntPtr.Zero;

					ArrayList DevList = new ArrayList();

					// The do-while adds the entry from FindFirst before asking FindNext for more.
					pinvokes.FindFirst(ref Find, ref ipFindHandle);

					do
					{
						// Names are normalized: device "abc.dll" becomes "ABC", and port "COM1:"
						// becomes "COM1".
						Find.szDeviceName = Find.szDeviceName.ToUpper().Replace(".DLL","");
						Find.szPortName = Find.szPortName.Replace(":","");

						DevList.Add(new Device(Find.szPortName, Find.szDeviceName, Find.szFriendlyName));
						// A new record is used for each FindNext so fields from the previous
						// device do not carry over.
						Find = new MSR_FINDINFO();						
						found = pinvokes.FindNext(ref Find, ipFindHandle);

					}while (found == true);
					
					pinvokes.FindClose(ipFindHandle);
					pSupportedDevices =(Device[])DevList.ToArray(typeof(Device));  
				}

				return pSupportedDevices;
			}
		}
	}

	/// <summary>
	/// A magnetic stripe reader device.
	/// </summary>
	public class Device
	{
		private string				pDeviceName		= "";
		private string				pFriendlyName	= "";
		private string				pDllName		= "";
		private string				psPortName		= "";

		internal Device(string port, string name, string friendly)
		{
			psPortName			= port;
			pDeviceName		= name;
			pFriendlyName	= friendly;
			// The DLL name is derived from the device name, so "ABC" gives "abc.dll"; DllNameInit
			// compares against this value.
			pDllName		= name.ToLower() + ".dll";
		}
		/// <summary>
		/// Device name
		/// </summary>
		public string DeviceName
		{ 
			get { return pDeviceName;}
		}
		/// <summary>
		/// Port name
		/// </summary>
		public string PortName
		{ 
			get {return psPortName;}
		}
		/// <summary>
		/// Driver dll name
		/// </summary>
		public string DllName
		{
			get { return pDllName;}
		}					
		/// <summary>
		/// Friendly name
		/// </summary>
		public string FriendlyName
		{
			get { return pFriendlyName;}
		}			

	}
}
