/*
 * Exception that carries an ErrorCode, and optionally the exception that caused it and the object
 * that raised it. The cause is kept in OriginalException and is not passed to System.Exception, so
 * InnerException stays null.
 */
using System;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek
{
	public class FCProCoreException : System.Exception
	{
		public ErrorCode ErrorCode { get; set; }
		public Exception OriginalException { get; set; }
		public Object Sender { get; set; }

		public FCProCoreException(ErrorCode errorCode, Exception originalException, Object sender)
		{
			ErrorCode = errorCode;
			this.OriginalException = originalException;
			this.Sender = sender;
		}

		public FCProCoreException(ErrorCode errorCode, System.Exception originalException)
		{
			ErrorCode = errorCode;
			this.OriginalException = originalException;
		}

		public FCProCoreException(ErrorCode errorCode)
			: this(errorCode, null)
		{
		}

		/// <summary>
		/// The parameterless form uses ErrorCode.None.
		/// </summary>
		public FCProCoreException()
			: this(ErrorCode.None, null)
		{
		}
	}
}
