/*
 * Carries the outcome of an autofocus operation to event handlers: which kind of autofocus event
 * occurred and the error code that accompanied it.
 */
using System;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    public class AutoFocusEventArgs : EventArgs
    {
		public AutoFocusEventType EventType { get; private set; }
		public ErrorCode ErrorCode { get; private set; }
		
		public AutoFocusEventArgs(AutoFocusEventType eventType, ErrorCode errorCode)
		{
			this.EventType = eventType;
			this.ErrorCode = errorCode;
		}
    }
}
