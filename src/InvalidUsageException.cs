using System;
namespace Symbol.MagStripe2
{
	/// <summary>
	/// Summary description for InvalidUsageException.
	/// </summary>
	internal class InvalidUsageException : System.Exception
	{
		/// <summary>
		/// Base type for bad-argument errors; the subclasses below add nothing but their type.
		/// </summary>
		internal InvalidUsageException()
		{}
		internal InvalidUsageException(string sMessage) : base(sMessage) 
		{ }

	}
	/// <summary>
	/// Summary description for InvalidDataTypeException.
	/// </summary>
	internal class InvalidDataTypeException : InvalidUsageException
	{
		internal InvalidDataTypeException()
		{}
		/// <summary>
		/// Same as InvalidUsageException; only the type differs.
		/// </summary>
		internal InvalidDataTypeException(string sMessage) : base(sMessage) 
		{ }

	}
	/// <summary>
	/// Summary description for InvalidRequestException.
	/// </summary>
	internal class InvalidRequestException : InvalidUsageException
	{
		internal InvalidRequestException()
		{}
		/// <summary>
		/// Same as InvalidUsageException; only the type differs.
		/// </summary>
		internal InvalidRequestException(string sMessage) : base(sMessage) 
		{
		}
	}
	/// <summary>
	/// Summary description for InvalidIndexerException.
	/// </summary>
	internal class InvalidIndexerException : InvalidUsageException
	{
		internal InvalidIndexerException()
		{}
		/// <summary>
		/// Same as InvalidUsageException; only the type differs.
		/// </summary>
		internal InvalidIndexerException(string sMessage) : base(sMessage) 
		{ }
		
	}
}
