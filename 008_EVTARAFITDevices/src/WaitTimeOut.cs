using System;
using System.Threading;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// How long a device member waits for the device's reply, in milliseconds.
	/// </summary>
	public struct WaitTimeOut
	{
		/// <summary>
		/// Waits for the default time of 5 s.
		/// </summary>
		public static readonly WaitTimeOut Default = new WaitTimeOut(5000);
		/// <summary>
		/// Waits until the reply arrives or the wait is aborted.
		/// </summary>
		public static readonly WaitTimeOut Forever = new WaitTimeOut(Timeout.Infinite);
		/// <summary>
		/// Does not wait.
		/// </summary>
		public static readonly WaitTimeOut Never = new WaitTimeOut(0);

		public WaitTimeOut(int milliseconds)
			: this()
		{
			Milliseconds = milliseconds;
		}

		public int Milliseconds { get; private set; }

		public static implicit operator WaitTimeOut(int milliseconds)
		{
			return new WaitTimeOut(milliseconds);
		}

		public override string ToString()
		{
			return Milliseconds.ToString();
		}
	}

	/// <summary>
	/// Says whether a device member's call got its reply in time.
	/// </summary>
	public class ExecutedEventArgs : EventArgs
	{
		public ExecutedEventArgs(bool timedOut, WaitTimeOut waitTimeOut)
		{
			TimedOut = timedOut;
			WaitTimeOut = waitTimeOut;
		}

		public bool TimedOut { get; private set; }
		public WaitTimeOut WaitTimeOut { get; private set; }
	}

	/// <summary>
	/// Handles the change of a device property's value.
	/// </summary>
	public delegate void PropertyChangeEventHandler<T>(object sender, EVTARA.FIT.DotNetCommons.PropertyChangedEventArgs<T> args);
}
