using System;
namespace Symbol.MagStripe2
{
	/// <summary>
	/// Summary description for DebugModeException.
	/// </summary>
	internal class DebugModeException : System.Exception
	{
		private int pDebugResult;

		/// <summary>
		/// Keeps a numeric value next to the message, readable through DebugResult.
		/// </summary>
		internal DebugModeException(string sMessage, int debugInfo) : base(sMessage)
		{
			pDebugResult = debugInfo;
		}

		public int DebugResult
		{
			get{ return pDebugResult;}
		}
	}
	/// <summary>
	/// Summary description for DebugModeUnsupportedEnumValue.
	/// </summary>
	internal class DebugModeUnsupportedEnumValue : DebugModeException
	{
		/// <summary>
		/// Adds nothing beyond the type and passes both values to the base.
		/// </summary>
		internal DebugModeUnsupportedEnumValue(string sMessage, int debugInfo) : base(sMessage, debugInfo)
		{}
	}
}
