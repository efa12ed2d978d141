using System;

namespace EvlaLin.ResultAndError
{
	/// <summary>
	/// One error of a Results: its category, code, text and the exception behind it, if any.
	/// </summary>
	public class Error
	{
		public Error(ErrorCategory aCategory, int aCode, string aMessage, Exception anException)
		{
			Category = aCategory;
			Code = aCode;
			Message = aMessage;
			TheException = anException;
		}

		public ErrorCategory Category { get; }
		public int Code { get; }
		public string Message { get; }
		public Exception TheException { get; }

		/// <summary>
		/// Gives "[category code] text", followed by the exception message when there is one.
		/// </summary>
		public override string ToString()
		{
			return "[" + Category + " " + Code + "] " + Message + (TheException != null ? " " + TheException.Message : "");
		}
	}
}
