 /*
  * Declares the COM inspection interface and the managed event plumbing for its advise sink.
  * IInspectFiber runs an inspection on a summed image, configures dual magnification and registers
  * sinks by cookie. The event provider turns delegate subscriptions into connection-point advises:
  * on the first add it looks up the connection point, wraps each handler in a sink helper that the
  * COM source calls back, and keeps the helpers so removal can find the cookie to unadvise. Add
  * and remove lock on the provider, and removing the last helper releases the connection point so
  * the next add starts over.
  */
 namespace JalneTra
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Threading;

    [ComImport, Guid("70871895-BEB3-48c4-978F-CFF4025A2FF7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInspectFiberAdviseSink
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnContinueInspection();
    }

    [ComVisible(false)]
    public delegate void IInspectFiberAdviseSink_OnContinueInspectionEventHandler();

    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class IInspectFiberAdviseSink_SinkHelper : IInspectFiberAdviseSink
    {
        /// <summary>
        /// Handler invoked on each callback; null until the provider assigns it after Advise.
        /// </summary>
        public IInspectFiberAdviseSink_OnContinueInspectionEventHandler m_OnContinueInspectionDelegate;
        /// <summary>
        /// Cookie returned by Advise, kept so the provider can Unadvise exactly this helper.
        /// </summary>
        public int m_dwCookie;

        public void OnContinueInspection()
        {
            // A helper whose delegate is still null ignores the callback instead of throwing.
            if (this.m_OnContinueInspectionDelegate != null)
            {
                this.m_OnContinueInspectionDelegate();
            }
        }

        internal IInspectFiberAdviseSink_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_OnContinueInspectionDelegate = null;
        }
    }

    internal sealed partial class IInspectFiberAdviseSink_EventProvider : IInspectFiberAdviseSink_Event, IDisposable
    {
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Currently advised sink helpers; created together with the connection point in Init and
        /// set back to null with it when the last one is removed.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        public IInspectFiberAdviseSink_EventProvider(object container)
        {
            // The cast throws InvalidCastException if the container object does not support
            // IConnectionPointContainer.
            this.m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer) container;
        }

        public void add_OnContinueInspection(IInspectFiberAdviseSink_OnContinueInspectionEventHandler Handler)
        {
            IInspectFiberAdviseSink_SinkHelper helper;
            int num;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                // Connects lazily on the first subscription, or again after the last handler was
                // removed.
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                helper = new IInspectFiberAdviseSink_SinkHelper();
                num = 0;
                // Registers the helper with the COM source; the returned cookie is the only key
                // Unadvise accepts.
                this.m_ConnectionPoint.Advise(helper, out num);
                helper.m_dwCookie = num;
                helper.m_OnContinueInspectionDelegate = Handler;
                this.m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        public void Dispose()
        {
            this.Finalize();
            GC.SuppressFinalize(this);
        }

        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint point = null;
            // Identifier of the outgoing interface whose connection point is requested.
            Guid guid = new Guid(new byte[] { 0x95, 0x18, 0x87, 0x70, 0xb3, 190, 0xc4, 0x48, 0x97, 0x8f, 0xcf, 0xf4, 2, 90, 0x2f, 0xf7 });
            this.m_ConnectionPointContainer.FindConnectionPoint(ref guid, out point);
            this.m_ConnectionPoint = (System.Runtime.InteropServices.ComTypes.IConnectionPoint) point;
            this.m_aEventSinkHelpers = new ArrayList();
        }

        public void remove_OnContinueInspection(IInspectFiberAdviseSink_OnContinueInspectionEventHandler Handler)
        {
            int count;
            int index;
            IInspectFiberAdviseSink_SinkHelper helper;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                // Null when nothing was ever added or everything was removed; removing then does
                // nothing.
                if (this.m_aEventSinkHelpers != null)
                {
                    count = this.m_aEventSinkHelpers.Count;
                    for (index = 0; index < count; index++)
                    {
                        helper = (IInspectFiberAdviseSink_SinkHelper) this.m_aEventSinkHelpers[index];
                        // Delegate equality compares target and method, so a handler added twice
                        // needs two removals; the break stops at the first match.
                        if ((helper.m_OnContinueInspectionDelegate != null) && helper.m_OnContinueInspectionDelegate.Equals(Handler))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(index);
                            this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            // count was read before RemoveAt, so 1 means the list is now empty:
                            // with two handlers, the first removal sees 2 and keeps the
                            // connection, the second sees 1 and releases it.
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }
    }

    [ComImport, Guid("77B0C3CD-0515-4adb-866D-AF475EB0FCDE"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInspectFiber
    {
        /// <summary>
        /// High and low settings each take a UMPerPixel and a Radius value; GetDualMagnification
        /// reads them back through ref parameters in the same order.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void EnableDualMagnification(double UMPerPixelHigh, double RadiusHigh, double UMPerPixelLow, double RadiusLow);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void DisableDualMagnification();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetDualMagnification(ref double UMPerPixelHigh, ref double RadiusHigh, ref double UMPerPixelLow, ref double RadiusLow);
        /// <summary>
        /// Takes the summed image and the number of images summed into it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Exec([MarshalAs(UnmanagedType.Interface)] FiberLib.IImageVPA SumImage, int NumberSummed);
        /// <summary>
        /// Cookie is an in/out ref int; pass the value it returns to Unadvise.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Advise([MarshalAs(UnmanagedType.Interface)] IInspectFiberAdviseSink InspectFiberSink, ref int Cookie);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Unadvise(int Cookie);
    }
}
