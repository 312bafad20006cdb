/*
 * Exception that carries a numeric result code with its message; both constructors store the code
 * as an int, which Result returns.
 */
using System;
using Symbol;

namespace Symbol.MagStripe2
{
	/// <summary>
	/// Summary description for GeneralOperationFailureException.
	/// </summary>
	internal class OperationFailureException : System.Exception
	{
		private int				m_nResults;

		internal OperationFailureException(string sMessage, Results resResults) : base(sMessage) 
		{
			// The enum is cast to int, so both overloads give the same Result for the same code.
			m_nResults = (int)resResults;
		}
		internal OperationFailureException(string sMessage, int nResults) : base(sMessage) 
		{
			m_nResults = nResults;
		}

		public int Result 
		{
			get { return m_nResults; }
		}
	}
}
