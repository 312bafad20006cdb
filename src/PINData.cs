using System;

namespace Symbol.MagStripe2
{
	/// <summary>
	/// Summary description for PINData.
	/// </summary>
	public class PINData
	{
		private string		pPANData;
		private byte[]		pPINEncryptedData;	//contains the output of PIN data
		private Results		pResult;			//result of PIN encryption
		private	DateTime	pTimeStamp;   

		/// <summary>
		/// Each call stamps its own creation time. PINEncrypted is null when the result is not
		/// SUCCESS, and the array is returned as-is by PINEncryptedData.
		/// </summary>
		internal PINData(string PANData, byte[] PINEncrypted, Results result)
		{			
			pPANData			= PANData;
			pPINEncryptedData	= PINEncrypted;			
			pTimeStamp			= System.DateTime.Now;			
			pResult				= result;			
		}

		#region properties
		
		public string PANData
		{
			get{return pPANData;}
		}

		public byte[] PINEncryptedData
		{
			get{return pPINEncryptedData;}
		}

		public DateTime TimeStamp
		{
			get{return pTimeStamp;}
		}

		public Results Result
		{	get{ return pResult;}}
		#endregion
	}
}
