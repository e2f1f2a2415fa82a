/*
 * Serializable payload for focus motor events, pairing the event type with the AutoFocusStatus
 * that reports how an autofocus run ended.
 */
using System;

namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	[Serializable]
	public class FocusMotorEventArgs : EventArgs
	{
		public FocusMotorEventArgs( FocusMotorEventType eventType, AutoFocusStatus errorCode )
		{
			EventType = eventType;
			ErrorCode = errorCode;
		}
		public FocusMotorEventType EventType { get; private set; }
		public AutoFocusStatus ErrorCode { get; private set; }
	}
}
