/*
 * Serializable event payload reporting whether a firmware update or system reset succeeded, with a
 * failure reason; both properties are set only by the constructor.
 */
using System;

namespace EVTARA.FIT.FiberChek.Automation.Firmware
{
	[Serializable]
	public class CompletedEventArgs : EventArgs
	{
		public CompletedEventArgs( bool success, string failureReason )
		{
			Success = success;
			FailureReason = failureReason;
		}
		public bool Success { get; private set; }
		public string FailureReason { get; private set; }
	}
}
