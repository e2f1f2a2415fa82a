using System;

namespace EVTARA.FIT.Communication
{
	/// <summary>
	/// Carries an exception thrown on a message processing thread to another thread.
	/// </summary>
	public class MessageProcThreadException : Exception
	{
		public MessageProcThreadException(Exception innerException)
			: base("An exception was thrown while processing messages.", innerException)
		{
		}
	}
}
