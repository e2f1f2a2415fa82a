/*
 * Turns .NET subscriptions to OnReceiveImage into COM connection-point advises on the object given
 * to the constructor. The first add looks up the connection point. Each handler then gets its own
 * ICameraEvents_SinkHelper with its own cookie, kept in a list so remove can unadvise it. Removing
 * the last handler releases the connection point. Both accessors lock on the instance, so they
 * never change the list or the point concurrently.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectFiber2Lib
{
    internal sealed partial class ICameraEvents_EventProvider : DirectFiber2Lib.ICameraEvents_Event, IDisposable
    {
        private IConnectionPointContainer m_ConnectionPointContainer;
        private System.Collections.ArrayList m_aEventSinkHelpers;
        private IConnectionPoint m_ConnectionPoint;

        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tmp = null;

            // The interface id is built from raw bytes and passed by ref to FindConnectionPoint.
            Guid g = new Guid(new byte[] { 0x2D, 0x57, 0x1E, 0x94, 0xDC, 0xC9, 0x07, 0x4D, 0x96, 0x02, 0xD0, 0x56, 0x17, 0x15, 0x3F, 0x31 });
            m_ConnectionPointContainer.FindConnectionPoint(ref g, out tmp);
            m_ConnectionPoint = (IConnectionPoint) tmp;
			m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        public void add_OnReceiveImage(ICameraEvents_OnReceiveImageEventHandler h)
        {
            lock (this)
            {
                // The connection point is null before the first add and again after the last
                // remove, so Init runs again after a full teardown.
                if (m_ConnectionPoint == null)
                    Init();

                ICameraEvents_SinkHelper helper = new ICameraEvents_SinkHelper();
                int cookie;
                // Adding the same delegate twice advises two sinks, so it runs twice per image
                // until it is removed twice.
                this.m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnReceiveImageDelegate = h;
                m_aEventSinkHelpers.Add(helper);
            }
        }

        public void remove_OnReceiveImage(ICameraEvents_OnReceiveImageEventHandler h)
        {
            lock (this)
            {
				// With no handlers attached, removing anything does nothing. An unknown delegate
				// also falls through the loop unchanged.
				if (m_aEventSinkHelpers == null) return;
				
				// Count is read before RemoveAt, so count <= 1 means the list was just emptied.
				// Break stops after the first match, so only one sink is removed per call.
				int count = m_aEventSinkHelpers.Count;
                for (int i = 0; i < count; i++)
                {
                    ICameraEvents_SinkHelper helper = (ICameraEvents_SinkHelper) m_aEventSinkHelpers[i];
                    if (helper.m_OnReceiveImageDelegate != null && helper.m_OnReceiveImageDelegate.Equals(h))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
						m_ConnectionPoint.Unadvise(helper.m_dwCookie);
						if (count <= 1)
						{
							Marshal.ReleaseComObject(m_ConnectionPoint);
							m_ConnectionPoint = null;
							m_aEventSinkHelpers = null;
						}
						break;
                    }
                } 
            }
        }

        public ICameraEvents_EventProvider(object objectWithConnectionPoints)
        {
            m_ConnectionPointContainer = (IConnectionPointContainer) objectWithConnectionPoints;
        }

        public void Dispose()
        {
            Finalize();
            GC.SuppressFinalize(this);
        }
    }
}
