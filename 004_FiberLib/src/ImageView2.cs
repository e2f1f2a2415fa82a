/*
 * Bridges COM connection-point events to .NET delegates for three event interfaces, and declares
 * several COM-imported classes, enums and constant holders. For each event interface, a sink
 * helper implements that interface and forwards each incoming call to its delegate field when that
 * field is set. The matching event provider holds the connection point. The first add_ call runs
 * Init, which looks up the connection point on the container given to the constructor. Each add_
 * then creates a fresh sink, Advises it, stores the returned cookie and appends the sink to one
 * list shared by every event of that provider. Each remove_ Unadvises the first sink whose
 * delegate equals the handler, and when that sink was the only one listed, it releases the
 * connection point so a later add_ starts over with Init; add_ and remove_ lock on the provider
 * instance.
 */
namespace FiberLib{[System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)][System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]public sealed class IImageViewEventsDisp_SinkHelper : IImageViewEventsDisp
    {
        /// <summary>
        /// Internal, so sinks are created within this assembly, as the add_ methods do. Both
        /// delegates start null, and each add_ method fills exactly one of them after Advise has
        /// returned.
        /// </summary>
        internal IImageViewEventsDisp_SinkHelper()
        {
            this.m_OnMouseMoveDelegate = null;
            this.m_OnToolTipDelegate = null;
        }
        /// <summary>
        /// Filled by add_OnMouseMove. remove_OnMouseMove picks the sink to drop by comparing this
        /// field against its handler with Equals.
        /// </summary>
        public IImageViewEventsDisp_OnMouseMoveEventHandler m_OnMouseMoveDelegate;
        /// <summary>
        /// Filled by add_OnToolTip and matched by remove_OnToolTip. A sink created for mouse moves
        /// leaves this null.
        /// </summary>
        public IImageViewEventsDisp_OnToolTipEventHandler m_OnToolTipDelegate;
        /// <summary>
        /// Called by the event source through the connection point with the arguments passed on
        /// unchanged. Every advised sink receives every method of the interface, so a sink created
        /// for OnToolTip gets this call too and ignores it because its mouse-move delegate is null.
        /// </summary>
        public void OnMouseMove(short Button, short Shift, int X, int Y)
        {
            if ((this.m_OnMouseMoveDelegate != null))
            {
                this.m_OnMouseMoveDelegate.Invoke(Button, Shift, X, Y);
                return;
            }
        }
        /// <summary>
        /// Same forwarding as OnMouseMove, with ToolTipText passed through. Sinks advised for mouse
        /// moves receive this call as well and drop it, since their tool-tip delegate is null.
        /// </summary>
        public void OnToolTip(short Button, short Shift, int X, int Y, string ToolTipText)
        {
            if ((this.m_OnToolTipDelegate != null))
            {
                this.m_OnToolTipDelegate.Invoke(Button, Shift, X, Y, ToolTipText);
                return;
            }
        }
        /// <summary>
        /// Connection cookie returned by Advise. The remove_ methods pass it to Unadvise so that
        /// exactly this sink's connection is dropped and no other.
        /// </summary>
        public int m_dwCookie;
    }
    internal sealed partial class IImageViewEventsDisp_EventProvider : IImageViewEventsDisp_Event, System.IDisposable
    {
        /// <summary>
        /// The object received by the constructor, cast to IConnectionPointContainer. It is kept
        /// for the provider's whole life so that Init can look up the connection point again after
        /// a release has nulled it.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Sinks currently advised, for both events together. It is null until the first add_ and
        /// again after the last sink is removed; remove_ uses its Count to decide whether to
        /// release the connection point.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null means not connected. The add_ methods call Init when it is null, and remove_ sets
        /// it back to null after releasing it.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        /// <summary>
        /// Looks up the connection point for the event interface and creates an empty sink list. It
        /// must run before any Advise and under the provider lock, which is how every add_ calls
        /// it.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tempConnectionPoint = null;
            // The event interface's IID, given as raw bytes in the Guid(byte[]) layout.
            // FindConnectionPoint takes it by ref.
            System.Guid tmp_guid = new System.Guid(new byte[] {
            0x5d,
            0xa1,
            0x44,
            0xa8,
            0xa2,
            0xe8,
            6,
            0x4f,
            0xb8,
            0x2b,
            0x27,
            0xed,
            0x1b,
            0xd6,
            0x7f,
            0x4e});
            // If this lookup throws, m_ConnectionPoint stays null and no list is created, so the
            // next add_ call tries Init again.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref tmp_guid, out tempConnectionPoint);
            this.m_ConnectionPoint = ((System.Runtime.InteropServices.ComTypes.IConnectionPoint)(tempConnectionPoint));
            // The list is created together with the connection point, which keeps the two fields
            // null or non-null as a pair.
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        /// <summary>
        /// Each call Advises a separate sink. Adding the same handler twice therefore makes two
        /// connections, and the handler runs twice for every event.
        /// </summary>
        public void add_OnMouseMove(IImageViewEventsDisp_OnMouseMoveEventHandler handler)
        {
            int cookie = 0;
            IImageViewEventsDisp_SinkHelper sinkHelper = null;
            // Lock-taken flag for Monitor.Enter(object, ref bool). The finally calls Exit only
            // when the lock was really acquired, even if an exception interrupts Enter.
            bool __criticalCodeBlock = false;
            try
            {
                System.Threading.Monitor.Enter(this, ref __criticalCodeBlock);
                // Lazy connect. The first subscription to any event on this provider, or the first
                // one after the last removal, looks up the connection point.
                if ((this.m_ConnectionPoint == null))
                {
                    this.Init();
                }
                sinkHelper = new IImageViewEventsDisp_SinkHelper();
                cookie = 0;
                // Advise comes before the delegate is assigned, so an event the source fires
                // during Advise reaches a sink with no delegate and is dropped. If Advise throws,
                // the sink is never listed and the finally still releases the lock.
                this.m_ConnectionPoint.Advise(((object)(sinkHelper)), out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnMouseMoveDelegate = handler;
                // Listing the sink keeps it reachable from the provider and lets remove_ find its
                // cookie later.
                this.m_aEventSinkHelpers.Add(((object)(sinkHelper)));
            }
            finally
            {
                if (__criticalCodeBlock)
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        /// <summary>
        /// Removes at most one sink, the first whose mouse-move delegate Equals the handler; for
        /// delegates, that means the same target and method. A handler that was never added, or
        /// null, matches nothing, and the call changes nothing.
        /// </summary>
        public void remove_OnMouseMove(IImageViewEventsDisp_OnMouseMoveEventHandler handler)
        {
            bool __criticalCodeBlock = false;
            try
            {
                System.Threading.Monitor.Enter(this, ref __criticalCodeBlock);
                // A null list means nothing is connected, either because nothing was added or
                // because everything was removed, so there is nothing to Unadvise.
                if ((this.m_aEventSinkHelpers != null))
                {
                    // Read once, before any removal. It counts sinks for both events of this
                    // provider, not only mouse moves, and it decides later whether this removal
                    // empties the list.
                    int count = this.m_aEventSinkHelpers.Count;
                    int i = 0;
                    if ((0 < count))
                    {
                        do
                        {
                            IImageViewEventsDisp_SinkHelper sinkHelper = ((IImageViewEventsDisp_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            // Sinks advised for OnToolTip have a null mouse-move delegate and are
                            // skipped here, which lets one list hold both kinds.
                            if (((sinkHelper.m_OnMouseMoveDelegate != null) 
                                        && (((sinkHelper.m_OnMouseMoveDelegate.Equals(handler) 
                                                    ? 1 : 0) & 255) != 0)))
                            {
                                // The sink is taken out of the list before Unadvise. Right after a
                                // match the loop either breaks or ends, so the indices that shift
                                // are never visited again.
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                // Worked case: with one OnMouseMove sink and one OnToolTip sink,
                                // count is 2. Removing the mouse handler breaks here and keeps the
                                // connection open for the tool-tip sink.
                                if ((count > 1))
                                {
                                    break;
                                }
                                // Reached only when count was 1, meaning the removed sink was the
                                // last one. The runtime wrapper for the connection point is
                                // released and both fields are nulled, so the next add_ runs Init
                                // again. With count 1, i becomes 1 below and the loop exits
                                // without reading the null list.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            i = (i + 1);
                        }
                        while ((i < count));
                    }
                }
            }
            finally
            {
                if (__criticalCodeBlock)
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        /// <summary>
        /// Same steps as add_OnMouseMove, but it fills the tool-tip delegate. The new sink joins
        /// the same list and the same connection point.
        /// </summary>
        public void add_OnToolTip(IImageViewEventsDisp_OnToolTipEventHandler handler)
        {
            int cookie = 0;
            IImageViewEventsDisp_SinkHelper sinkHelper = null;
            bool __criticalCodeBlock = false;
            try
            {
                System.Threading.Monitor.Enter(this, ref __criticalCodeBlock);
                if ((this.m_ConnectionPoint == null))
                {
                    this.Init();
                }
                sinkHelper = new IImageViewEventsDisp_SinkHelper();
                cookie = 0;
                this.m_ConnectionPoint.Advise(((object)(sinkHelper)), out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnToolTipDelegate = handler;
                this.m_aEventSinkHelpers.Add(((object)(sinkHelper)));
            }
            finally
            {
                if (__criticalCodeBlock)
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        /// <summary>
        /// Mirror of remove_OnMouseMove, matching on the tool-tip delegate. The count it tests
        /// includes mouse-move sinks, so the connection point is released only when no sink of
        /// either kind remains.
        /// </summary>
        public void remove_OnToolTip(IImageViewEventsDisp_OnToolTipEventHandler handler)
        {
            bool __criticalCodeBlock = false;
            try
            {
                System.Threading.Monitor.Enter(this, ref __criticalCodeBlock);
                if ((this.m_aEventSinkHelpers != null))
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int i = 0;
                    if ((0 < count))
                    {
                        do
                        {
                            IImageViewEventsDisp_SinkHelper sinkHelper = ((IImageViewEventsDisp_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if (((sinkHelper.m_OnToolTipDelegate != null) 
                                        && (((sinkHelper.m_OnToolTipDelegate.Equals(handler) 
                                                    ? 1 : 0) & 255) != 0)))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                if ((count > 1))
                                {
                                    break;
                                }
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            i = (i + 1);
                        }
                        while ((i < count));
                    }
                }
            }
            finally
            {
                if (__criticalCodeBlock)
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        /// <summary>
        /// Only stores the container; no connection is made until the first add_. The cast throws
        /// InvalidCastException if the object does not implement IConnectionPointContainer.
        /// </summary>
        public IImageViewEventsDisp_EventProvider(object container)
        {
            this.m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(container));
        }
        /// <summary>
        /// Runs Finalize directly, then suppresses finalization so the runtime does not run the
        /// finalizer a second time for this provider.
        /// </summary>
        public void Dispose()
        {
            this.Finalize();
            System.GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Sink for IPictureExEvents. One instance is created per OnRender handler;
    /// IPictureExEvents_EventProvider advises it, and it forwards OnRender when its delegate is
    /// set.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)][System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]public sealed class IPictureExEvents_SinkHelper : IPictureExEvents
    {
        internal IPictureExEvents_SinkHelper()
        {
            this.m_OnRenderDelegate = null;
        }
        /// <summary>
        /// Filled by add_OnRender after Advise returns, and compared with Equals by
        /// remove_OnRender.
        /// </summary>
        public IPictureExEvents_OnRenderEventHandler m_OnRenderDelegate;
        /// <summary>
        /// Passes the picture, the device-context handle as an int and the source type to the
        /// handler unchanged. With no delegate set, the call is ignored.
        /// </summary>
        public void OnRender(IPictureEx Picture, int hDC, RenderSourceType srcType)
        {
            if ((this.m_OnRenderDelegate != null))
            {
                this.m_OnRenderDelegate.Invoke(Picture, hDC, srcType);
                return;
            }
        }
        /// <summary>
        /// Cookie from Advise, which remove_OnRender hands to Unadvise for this sink.
        /// </summary>
        public int m_dwCookie;
    }
    internal sealed partial class IPictureExEvents_EventProvider : IPictureExEvents_Event, System.IDisposable
    {
        /// <summary>
        /// Container kept from the constructor so Init can look up the connection point again after
        /// each release.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Sinks added by add_OnRender. It is null while disconnected, and remove_OnRender releases
        /// the connection point when it takes out the last one.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null while disconnected; add_OnRender runs Init whenever it finds this null.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        /// <summary>
        /// Same lazy lookup as the image-view provider, here for the IPictureExEvents IID. It runs
        /// under the lock held by add_OnRender.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tempConnectionPoint = null;
            System.Guid tmp_guid = new System.Guid(new byte[] {
            0xe3,
            250,
            190,
            0x98,
            0x58,
            0xd7,
            0xaf,
            0x48,
            0xa3,
            6,
            5,
            20,
            0x86,
            0x3a,
            0xe9,
            0x2a});
            this.m_ConnectionPointContainer.FindConnectionPoint(ref tmp_guid, out tempConnectionPoint);
            this.m_ConnectionPoint = ((System.Runtime.InteropServices.ComTypes.IConnectionPoint)(tempConnectionPoint));
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        /// <summary>
        /// Creates and Advises a new sink on each call under the instance lock, running Init first
        /// when disconnected. The handler is assigned only after Advise succeeds, so a throwing
        /// Advise leaves the list unchanged.
        /// </summary>
        public void add_OnRender(IPictureExEvents_OnRenderEventHandler handler)
        {
            int cookie = 0;
            IPictureExEvents_SinkHelper sinkHelper = null;
            bool __criticalCodeBlock = false;
            try
            {
                System.Threading.Monitor.Enter(this, ref __criticalCodeBlock);
                if ((this.m_ConnectionPoint == null))
                {
                    this.Init();
                }
                sinkHelper = new IPictureExEvents_SinkHelper();
                cookie = 0;
                this.m_ConnectionPoint.Advise(((object)(sinkHelper)), out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnRenderDelegate = handler;
                this.m_aEventSinkHelpers.Add(((object)(sinkHelper)));
            }
            finally
            {
                if (__criticalCodeBlock)
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        /// <summary>
        /// Unadvises the first sink whose render delegate Equals the handler. Example: with
        /// handlers A and B added, removing A sees count 2 &gt; 1 and breaks with B still
        /// connected; removing B next sees count 1 and releases the connection point.
        /// </summary>
        public void remove_OnRender(IPictureExEvents_OnRenderEventHandler handler)
        {
            bool __criticalCodeBlock = false;
            try
            {
                System.Threading.Monitor.Enter(this, ref __criticalCodeBlock);
                if ((this.m_aEventSinkHelpers != null))
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int i = 0;
                    if ((0 < count))
                    {
                        do
                        {
                            IPictureExEvents_SinkHelper sinkHelper = ((IPictureExEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            // Delegate equality compares target and method, so a new delegate
                            // built from the same method on the same object still matches.
                            if (((sinkHelper.m_OnRenderDelegate != null) 
                                        && (((sinkHelper.m_OnRenderDelegate.Equals(handler) 
                                                    ? 1 : 0) & 255) != 0)))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                if ((count > 1))
                                {
                                    break;
                                }
                                // Only the last removal gets here. Nulling both fields returns the
                                // provider to its state before the first add_.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            i = (i + 1);
                        }
                        while ((i < count));
                    }
                }
            }
            finally
            {
                if (__criticalCodeBlock)
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        /// <summary>
        /// Stores the container only; the cast fails with InvalidCastException if the object lacks
        /// IConnectionPointContainer.
        /// </summary>
        public IPictureExEvents_EventProvider(object container)
        {
            this.m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(container));
        }
        /// <summary>
        /// Calls Finalize itself, then stops the runtime from finalizing this object again.
        /// </summary>
        public void Dispose()
        {
            this.Finalize();
            System.GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Sink for IHistogramDialogEvents with three delegate slots. Each instance is created by one
    /// add_ method and has just that slot filled, so the other two kinds of call reaching it are
    /// ignored.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)][System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]public sealed class IHistogramDialogEvents_SinkHelper : IHistogramDialogEvents
    {
        internal IHistogramDialogEvents_SinkHelper()
        {
            this.m_OnAdjustThresholdDelegate = null;
            this.m_OnAdjustThresholdAndParameterDelegate = null;
            this.m_OnCloseDelegate = null;
        }
        /// <summary>
        /// Filled by add_OnAdjustThreshold and matched by remove_OnAdjustThreshold.
        /// </summary>
        public IHistogramDialogEvents_OnAdjustThresholdEventHandler m_OnAdjustThresholdDelegate;
        /// <summary>
        /// Filled by add_OnAdjustThresholdAndParameter. Its handler type takes the threshold by
        /// ref.
        /// </summary>
        public IHistogramDialogEvents_OnAdjustThresholdAndParameterEventHandler m_OnAdjustThresholdAndParameterDelegate;
        /// <summary>
        /// Filled by add_OnClose. The handler takes no arguments.
        /// </summary>
        public IHistogramDialogEvents_OnCloseEventHandler m_OnCloseDelegate;
        /// <summary>
        /// Forwards the histogram and threshold value to the handler, or does nothing when no
        /// threshold delegate is set.
        /// </summary>
        public void OnAdjustThreshold(FiberLib.IHistogramPicture Histo, double dThreshold)
        {
            if ((this.m_OnAdjustThresholdDelegate != null))
            {
                this.m_OnAdjustThresholdDelegate.Invoke(Histo, dThreshold);
                return;
            }
        }
        /// <summary>
        /// dThreshold is passed by ref, so the handler may overwrite it and the new value goes back
        /// to the caller through the same reference. With no handler it returns unchanged.
        /// </summary>
        public void OnAdjustThresholdAndParameter(FiberLib.IHistogramPicture Histo, ref double dThreshold, double dMeasureParameter)
        {
            if ((this.m_OnAdjustThresholdAndParameterDelegate != null))
            {
                this.m_OnAdjustThresholdAndParameterDelegate.Invoke(Histo, ref dThreshold, dMeasureParameter);
                return;
            }
        }
        /// <summary>
        /// Forwards a call with no arguments. Sinks created for the two threshold events leave this
        /// delegate null and skip it.
        /// </summary>
        public void OnClose()
        {
            if ((this.m_OnCloseDelegate != null))
            {
                this.m_OnCloseDelegate.Invoke();
                return;
            }
        }
        /// <summary>
        /// Cookie from Advise, used by whichever remove_ method removes this sink.
        /// </summary>
        public int m_dwCookie;
    }
    internal sealed partial class IHistogramDialogEvents_EventProvider : IHistogramDialogEvents_Event, System.IDisposable
    {
        /// <summary>
        /// Container from the constructor, reused by each Init after a release.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// One list for all three events. remove_ releases the connection point only when the sink
        /// it removes was the sole sink of any kind.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null while disconnected; each of the three add_ methods runs Init when it finds this
        /// null.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        /// <summary>
        /// Looks up the connection point for the histogram-dialog event IID and starts an empty
        /// list. It is called under the lock by the add_ methods.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tempConnectionPoint = null;
            System.Guid tmp_guid = new System.Guid(new byte[] {
            0xd9,
            0x4b,
            0xc2,
            0,
            0x38,
            240,
            0x57,
            0x4d,
            130,
            0x33,
            0xf8,
            0x3b,
            0xec,
            0x54,
            0x2a,
            0xca});
            this.m_ConnectionPointContainer.FindConnectionPoint(ref tmp_guid, out tempConnectionPoint);
            this.m_ConnectionPoint = ((System.Runtime.InteropServices.ComTypes.IConnectionPoint)(tempConnectionPoint));
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        /// <summary>
        /// Advises one new sink for the threshold handler and lists it. The lock makes Init and the
        /// list append atomic with respect to other add_ and remove_ calls.
        /// </summary>
        public void add_OnAdjustThreshold(IHistogramDialogEvents_OnAdjustThresholdEventHandler handler)
        {
            int cookie = 0;
            IHistogramDialogEvents_SinkHelper sinkHelper = null;
            bool __criticalCodeBlock = false;
            try
            {
                System.Threading.Monitor.Enter(this, ref __criticalCodeBlock);
                if ((this.m_ConnectionPoint == null))
                {
                    this.Init();
                }
                sinkHelper = new IHistogramDialogEvents_SinkHelper();
                cookie = 0;
                this.m_ConnectionPoint.Advise(((object)(sinkHelper)), out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnAdjustThresholdDelegate = handler;
                this.m_aEventSinkHelpers.Add(((object)(sinkHelper)));
            }
            finally
            {
                if (__criticalCodeBlock)
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        /// <summary>
        /// Matches only on the threshold delegate. A handler added through
        /// add_OnAdjustThresholdAndParameter or add_OnClose is not found here.
        /// </summary>
        public void remove_OnAdjustThreshold(IHistogramDialogEvents_OnAdjustThresholdEventHandler handler)
        {
            bool __criticalCodeBlock = false;
            try
            {
                System.Threading.Monitor.Enter(this, ref __criticalCodeBlock);
                if ((this.m_aEventSinkHelpers != null))
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int i = 0;
                    if ((0 < count))
                    {
                        do
                        {
                            IHistogramDialogEvents_SinkHelper sinkHelper = ((IHistogramDialogEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if (((sinkHelper.m_OnAdjustThresholdDelegate != null) 
                                        && (((sinkHelper.m_OnAdjustThresholdDelegate.Equals(handler) 
                                                    ? 1 : 0) & 255) != 0)))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                // Worked case: with one sink per event added, count is 3, so
                                // removing the threshold handler breaks here. The connection point
                                // is released only by whichever remove_ call later takes out the
                                // last remaining sink.
                                if ((count > 1))
                                {
                                    break;
                                }
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            i = (i + 1);
                        }
                        while ((i < count));
                    }
                }
            }
            finally
            {
                if (__criticalCodeBlock)
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        /// <summary>
        /// Same add_ pattern, filling the delegate whose handler receives the threshold by ref.
        /// </summary>
        public void add_OnAdjustThresholdAndParameter(IHistogramDialogEvents_OnAdjustThresholdAndParameterEventHandler handler)
        {
            int cookie = 0;
            IHistogramDialogEvents_SinkHelper sinkHelper = null;
            bool __criticalCodeBlock = false;
            try
            {
                System.Threading.Monitor.Enter(this, ref __criticalCodeBlock);
                if ((this.m_ConnectionPoint == null))
                {
                    this.Init();
                }
                sinkHelper = new IHistogramDialogEvents_SinkHelper();
                cookie = 0;
                this.m_ConnectionPoint.Advise(((object)(sinkHelper)), out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnAdjustThresholdAndParameterDelegate = handler;
                this.m_aEventSinkHelpers.Add(((object)(sinkHelper)));
            }
            finally
            {
                if (__criticalCodeBlock)
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        /// <summary>
        /// Removes the first sink whose threshold-and-parameter delegate Equals the handler. It
        /// releases the connection point only when that sink was the last in the shared list.
        /// </summary>
        public void remove_OnAdjustThresholdAndParameter(IHistogramDialogEvents_OnAdjustThresholdAndParameterEventHandler handler)
        {
            bool __criticalCodeBlock = false;
            try
            {
                System.Threading.Monitor.Enter(this, ref __criticalCodeBlock);
                if ((this.m_aEventSinkHelpers != null))
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int i = 0;
                    if ((0 < count))
                    {
                        do
                        {
                            IHistogramDialogEvents_SinkHelper sinkHelper = ((IHistogramDialogEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if (((sinkHelper.m_OnAdjustThresholdAndParameterDelegate != null) 
                                        && (((sinkHelper.m_OnAdjustThresholdAndParameterDelegate.Equals(handler) 
                                                    ? 1 : 0) & 255) != 0)))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                if ((count > 1))
                                {
                                    break;
                                }
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            i = (i + 1);
                        }
                        while ((i < count));
                    }
                }
            }
            finally
            {
                if (__criticalCodeBlock)
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        /// <summary>
        /// Same add_ pattern for OnClose. Each call adds another connection, so repeated adds run
        /// the handler once per add when the dialog closes.
        /// </summary>
        public void add_OnClose(IHistogramDialogEvents_OnCloseEventHandler handler)
        {
            int cookie = 0;
            IHistogramDialogEvents_SinkHelper sinkHelper = null;
            bool __criticalCodeBlock = false;
            try
            {
                System.Threading.Monitor.Enter(this, ref __criticalCodeBlock);
                if ((this.m_ConnectionPoint == null))
                {
                    this.Init();
                }
                sinkHelper = new IHistogramDialogEvents_SinkHelper();
                cookie = 0;
                this.m_ConnectionPoint.Advise(((object)(sinkHelper)), out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnCloseDelegate = handler;
                this.m_aEventSinkHelpers.Add(((object)(sinkHelper)));
            }
            finally
            {
                if (__criticalCodeBlock)
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        /// <summary>
        /// Removes the first OnClose sink matching the handler. A null or unknown handler matches
        /// nothing and leaves the list as it is.
        /// </summary>
        public void remove_OnClose(IHistogramDialogEvents_OnCloseEventHandler handler)
        {
            bool __criticalCodeBlock = false;
            try
            {
                System.Threading.Monitor.Enter(this, ref __criticalCodeBlock);
                if ((this.m_aEventSinkHelpers != null))
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int i = 0;
                    if ((0 < count))
                    {
                        do
                        {
                            IHistogramDialogEvents_SinkHelper sinkHelper = ((IHistogramDialogEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if (((sinkHelper.m_OnCloseDelegate != null) 
                                        && (((sinkHelper.m_OnCloseDelegate.Equals(handler) 
                                                    ? 1 : 0) & 255) != 0)))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                if ((count > 1))
                                {
                                    break;
                                }
                                // Reached only when the list held this one sink; later adds
                                // reconnect through Init.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            i = (i + 1);
                        }
                        while ((i < count));
                    }
                }
            }
            finally
            {
                if (__criticalCodeBlock)
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        /// <summary>
        /// Stores the container only; the connection is made by the first add_.
        /// </summary>
        public IHistogramDialogEvents_EventProvider(object container)
        {
            this.m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(container));
        }
        /// <summary>
        /// Calls Finalize, then suppresses finalization so it does not run twice.
        /// </summary>
        public void Dispose()
        {
            this.Finalize();
            System.GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// BEMT_Basic = 1 is the only named value. 0 is not a member, so
    /// default(BinaryExtractMeasurementType) is an unnamed value.
    /// </summary>
    public enum BinaryExtractMeasurementType
    {
        BEMT_Basic = 1,
    }

    /// <summary>
    /// Mode passed as How to FiberBitmapClass's DrawHorizontalLine, DrawRectangle, DrawDisk and
    /// DrawLine. DT_On is 0, so it is also the default value of this enum.
    /// </summary>
    public enum DrawType
    {
        DT_On = 0,
        DT_Off = 1,
        DT_Xor = 2,
    }

    /// <summary>
    /// Values start at 1, so a default-initialized EqualizationType, which is 0, matches neither
    /// member.
    /// </summary>
    public enum EqualizationType
    {
        ET_Uniform = 1,
        ET_UpperTriangular = 2,
    }
    /// <summary>
    /// COM-imported coclass identified by its Guid attribute. new FiberBitmapClass() creates the
    /// COM object through that CLSID, and the runtime dispatches each extern InternalCall member to
    /// the matching interface method. ComConversionLoss marks that some type information was lost
    /// when the type library was converted.
    /// </summary>
    [System.Runtime.InteropServices.ComImport(), System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None), System.Runtime.InteropServices.ComConversionLoss(), System.Runtime.InteropServices.Guid("5FDD9A2B-F56C-4C60-8009-CC17CB4A1AF0"), System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate)]
    public class FiberBitmapClass : FiberLib.IBitmap, FiberBitmap
    {

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void Create(int Width, int Height, int bZero);

        /// <summary>
        /// The source is marshaled as a COM interface pointer, so any FiberBitmap implementation
        /// can be passed, not just this class.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void CreateFromBitmap([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberBitmap Bitmap);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void Zero();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void One();

        /// <summary>
        /// All four drawing methods take a DrawType as How. The horizontal line and rectangle take
        /// int coordinates, while the disk and line take doubles.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DrawHorizontalLine(int Row, int Left, int Right, FiberLib.DrawType How);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DrawRectangle(int Left, int Top, int Right, int Bottom, FiberLib.DrawType How);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DrawDisk(double XCenter, double YCenter, double Radius, FiberLib.DrawType How);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DrawLine(double X1, double Y1, double X2, double Y2, FiberLib.DrawType How);

        /// <summary>
        /// Returns a raw unmanaged pointer; the runtime does no bounds checking on memory read
        /// through it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern System.IntPtr GetRowPtr(int Row);

        /// <summary>
        /// Mask is passed by ref, so the caller must supply an initialized byte, and the callee can
        /// write a new value into it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetBitPtr(int X, int Y, System.IntPtr hRow, ref System.Byte Mask);
    }

    /// <summary>
    /// Abstract holder for one constant. Because BI_Alpha is a const, its value is compiled into
    /// every caller, and changing it needs those callers rebuilt.
    /// </summary>
    public abstract class BitmapGraphicOverlaySupport
    {
        public const int BI_Alpha = 3;
    }
    /// <summary>
    /// Imported COM class that also raises OnRender. ComSourceInterfaces names IPictureExEvents as
    /// its event interface, and OnRender is declared through IPictureExEvents_Event, the same
    /// interface IPictureExEvents_EventProvider implements with its connection-point add_ and
    /// remove_ methods.
    /// </summary>
    [System.Runtime.InteropServices.ComImport(), System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None), System.Runtime.InteropServices.Guid("BC38C191-D432-4762-B996-3D15755DA2FD"), System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate), System.Runtime.InteropServices.ComSourceInterfaces("FiberLib.IPictureExEvents\0\0")]
    public class FiberBufferClass : FiberLib.IDIBImage, FiberBuffer, FiberLib.IPictureExEvents_Event
    {
        public virtual extern event FiberLib.IPictureExEvents_OnRenderEventHandler OnRender;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void AttachBuffer([System.Runtime.InteropServices.In()] ref FiberLib.tagBITMAPINFOHEADER Header, [System.Runtime.InteropServices.In()] System.IntPtr Bits, [System.Runtime.InteropServices.In()] int bZero);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void CreateDIBSection([System.Runtime.InteropServices.In()] ref FiberLib.tagBITMAPINFOHEADER Header, [System.Runtime.InteropServices.In()] int bZero);

        /// <summary>
        /// The file name is marshaled as a BSTR.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void CreateFromFile([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string FileName);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void SaveToBmp([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string FileName);

        /// <summary>
        /// The bitmap handle is returned as a 32-bit int rather than an IntPtr.
        /// </summary>
        public virtual extern int HBITMAP { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] get; }

    }

    /// <summary>
    /// BA_LastBlob equals int.MaxValue, the largest Int32. As a const, it is inlined into callers.
    /// </summary>
    public abstract class BlobAnalyzerSupport
    {
        public const int BA_LastBlob = 2147483647;
    }
    /// <summary>
    /// Imported COM circle overlay. Create sets the center and radius, Get reads them back, and
    /// Render receives a picture together with a destination device context passed as an int.
    /// </summary>
    [System.Runtime.InteropServices.ComImport(), System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None), System.Runtime.InteropServices.Guid("CEC08100-A391-41C1-8FB8-D300572684FD"), System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate)]
    public class FiberCircleGraphicOverlayClass : FiberLib.ICircleGraphicOverlay, FiberCircleGraphicOverlay
    {

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void Render([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IPictureEx Picture, int hdcDest);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void Create(double XCenter, double YCenter, double Radius);

        /// <summary>
        /// Results come back through ref parameters, so C# callers must pass variables that are
        /// already initialized.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void Get(ref double XCenter, ref double YCenter, ref double Radius);

    }
}
