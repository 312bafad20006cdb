using System;
namespace Symbol.MagStripe2
{
	/// <summary>
	/// Summary description for UnimplementedMethodException.
	/// </summary>
	internal class UnimplementedFunctionException : System.Exception
	{
		/// <summary>
		/// Carries only a message.
		/// </summary>
		internal UnimplementedFunctionException(string sMessage) : base(sMessage) 
		{ }

	}
	/// <summary>
	/// Summary description for WrongMarshalSizeException.
	/// </summary>
	internal class WrongMarshalSizeException : System.Exception
	{
		/// <summary>
		/// Carries only a message; no size values are stored.
		/// </summary>
		internal WrongMarshalSizeException(string sMessage) : base(sMessage) 
		{ }		
	}
}
