/*
 * OnEvent forwards the event to the handler held by a WeakDelegateReference, and does nothing once
 * its Target no longer yields an EventHandler.
 */
namespace EVTARA.FIT.FiberChek.UI.Inspection
{
	using System;
	using EVTARA.FIT.DotNetCommons;

	public class WeakEventHandler
	{
		private WeakDelegateReference _weakRef;

		public WeakEventHandler(EventHandler target)
		{
			_weakRef = new WeakDelegateReference(target);
		}

		public void OnEvent(object sender, EventArgs e)
		{
			EventHandler handler = _weakRef.Target as EventHandler;
			if (handler != null)
			{
				handler(sender, e);
			}
		}
	}
}
