/*
 * Declares managed bindings for a COM camera library: coclasses whose extern members the runtime
 * forwards to COM objects, the IUnknown-based interfaces they implement, supporting constants and
 * an enum, and the plumbing that turns the ICameraEvents connection point into a .NET event.
 * Adding an OnReceiveImage handler goes through ICameraEvents_EventProvider, which finds the
 * connection point lazily, creates one ICameraEvents_SinkHelper per handler, advises it and keeps
 * its cookie. Removing a handler unadvises the matching sink and releases the connection point
 * once none remain. The provider's sink list and connection point are shared across calls under a
 * lock on the provider itself.
 */
#pragma warning disable CS0108
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading;
#pragma warning restore CS0108

namespace DirectFiberLib
{
    /// <summary>
    /// COM-callable sink handed to IConnectionPoint.Advise; each instance carries one managed
    /// handler plus the cookie Advise returned, which the provider later needs to unadvise it.
    /// ClassInterface None means COM sees only ICameraEvents, and FHidden marks the type as not for
    /// display in type-library browsers.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class ICameraEvents_SinkHelper : ICameraEvents
    {
        /// <summary>
        /// Set by the provider only after Advise succeeds; while null, incoming events are received
        /// and silently dropped.
        /// </summary>
        public ICameraEvents_OnReceiveImageEventHandler m_OnReceiveImageDelegate;
        /// <summary>
        /// Stays 0 until the provider stores the cookie from Advise.
        /// </summary>
        public int m_dwCookie;
        /// <summary>
        /// Invoked by the COM event source and passes the image object through unchanged; with no
        /// delegate attached it does nothing.
        /// </summary>
        public void OnReceiveImage(object a)
        {
            if (m_OnReceiveImageDelegate != null)
            {
                m_OnReceiveImageDelegate(a);
                return;
            }
        }
        /// <summary>
        /// Internal, so sinks are only created by code in this assembly, in practice by
        /// add_OnReceiveImage.
        /// </summary>
        internal ICameraEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_OnReceiveImageDelegate = null;
        }
    }
    internal sealed partial class ICameraEvents_EventProvider : ICameraEvents_Event, IDisposable
    {
        // Fields
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Null until Init runs and set back to null after the last handler is removed; Init
        /// recreates it on the next add.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// A null value doubles as the "not initialised" flag that add_OnReceiveImage checks before
        /// calling Init.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        // Methods
        private void Init()
        {
            // Same value as the Guid attribute on ICameraEvents, so the container is asked for the
            // connection point of that outgoing interface.
            Guid riid = new Guid("{941e572d-c9dc-4d07-9602-d05617153f31}");
            System.Runtime.InteropServices.ComTypes.IConnectionPoint ppCP = null;
            // A failing HRESULT surfaces as an exception here, before either field is assigned, so
            // m_ConnectionPoint stays null and the next add retries Init.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref riid, out ppCP);
            this.m_ConnectionPoint = ppCP;
            this.m_aEventSinkHelpers = new ArrayList();
        }

        /// <summary>
        /// Event add accessor: each call advises a fresh sink, so adding the same delegate twice
        /// creates two sinks and the delegate runs twice per event.
        /// </summary>
        public void add_OnReceiveImage(ICameraEvents_OnReceiveImageEventHandler value)
        {
            ICameraEvents_SinkHelper helper;
            int num;
            // Locks on the provider itself, serialising add and remove so Init runs once and the
            // list and connection point change together.
            Monitor.Enter(this);
            try
            {
                // Init depends on m_ConnectionPointContainer, which only the constructor sets.
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                helper = new ICameraEvents_SinkHelper();
                num = 0;
                // Advise runs before the delegate is stored or the sink listed, so if Advise
                // throws nothing is recorded; an event arriving before the next two lines reaches
                // a sink with no delegate and is dropped.
                this.m_ConnectionPoint.Advise(helper, out num);
                helper.m_dwCookie = num;
                helper.m_OnReceiveImageDelegate = value;
                this.m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Event remove accessor: scans sinks in the order they were added and removes only the
        /// first whose delegate equals value; a value that matches nothing leaves everything
        /// unchanged.
        /// </summary>
        public void remove_OnReceiveImage(ICameraEvents_OnReceiveImageEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                // Null when nothing was ever added or the last handler was already removed, in
                // which case removal is a no-op.
                if (this.m_aEventSinkHelpers != null)
                {
                    // Count taken before any removal, so num <= 1 below means the list just became
                    // empty.
                    int num = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < num)
                    {
                        while (true)
                        {
                            ICameraEvents_SinkHelper helper = (ICameraEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                            // Delegate.Equals matches on target and method, so an equal delegate
                            // built separately from the same method and target also removes the
                            // sink.
                            if ((helper.m_OnReceiveImageDelegate != null) && helper.m_OnReceiveImageDelegate.Equals(value))
                            {
                                // The sink leaves the list before Unadvise, so it is gone from the
                                // list even if Unadvise throws.
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if (num <= 1)
                                {
                                    // Example: with handlers A and B, removing A sees num = 2 and
                                    // keeps the connection point; removing B then sees num = 1,
                                    // releases it and clears both fields, so the next add calls
                                    // Init again.
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            index++;
                            if (index >= num)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException if the object is not a connection point container;
        /// finding the connection point is deferred until the first handler is added.
        /// </summary>
        public ICameraEvents_EventProvider(object ConnectionPointContainer)
        {
            this.m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)ConnectionPointContainer;
        }

        /// <summary>
        /// Runs the finalizer logic directly, then suppresses finalization so the garbage collector
        /// does not run it a second time.
        /// </summary>
        public void Dispose()
        {
            this.Finalize();
            GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Abstract holder for a window-message number the library exposes; it has no instance members.
    /// </summary>
    public abstract class CaptureButtonSupport
    {
        public const int WM_APP_CAPTUREBUTTON = 34728;
    }
    /// <summary>
    /// Creatable coclass for a buffer object; the runtime forwards AttachBuffer to the COM object.
    /// ComConversionLoss records that some type-library information could not be expressed in
    /// metadata.
    /// </summary>
    [ComImport]
    [Guid("1BD45840-9027-4F3E-8C9C-81A0DB1BDAEB")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComConversionLoss]
    public class DirectFiberBufferClass : IDIB16Image, DirectFiberBuffer
    {
        // Methods
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void AttachBuffer([In] ref tagBITMAPINFOHEADER Header, [In] IntPtr Bits, [In] int bZero);
    }
    /// <summary>
    /// Creatable camera coclass; ComSourceInterfaces names ICameraEvents as its event interface,
    /// which is what lets OnReceiveImage be offered as a .NET event.
    /// </summary>
    [ComImport]
    [ComSourceInterfaces("DirectFiberLib.ICameraEvents\0\0")]
    [Guid("668247BA-31CB-4BDD-A11C-C8AEBD4C97FC")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ClassInterface(ClassInterfaceType.None)]
    public class DirectFiberCameraClass : ICamera, DirectFiberCamera, ICameraEvents_Event
    {
        /// <summary>
        /// Handlers receive the image as an untyped object marshaled from IUnknown; the caller must
        /// cast it to an interface it knows.
        /// </summary>
        public virtual extern event ICameraEvents_OnReceiveImageEventHandler OnReceiveImage;

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void SetAcquirePosition(int DestX, int DestY, int DestWidth, int DestHeight);
        /// <summary>
        /// The ref parameters are filled in by the COM object; C# requires the caller to initialise
        /// them first.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void GetAcquirePosition(ref int DestX, ref int DestY, ref int DestWidth, ref int DestHeight);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void StartAcquire();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void StopAcquire();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        public virtual extern object Grab();
        /// <summary>
        /// Lower-level alternative to the event: the caller passes its own ICameraEvents
        /// implementation and keeps the returned cookie for UnadviseCameraEvents.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern int AdviseCameraEvents([In, MarshalAs(UnmanagedType.Interface)] ICameraEvents CameraEvents);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void UnadviseCameraEvents([In] int Cookie);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Reset();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Show(int Owner);
    }
    /// <summary>
    /// Creatable helper coclass offering camera creation and reset as plain methods.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport]
    [Guid("F3B600E2-0191-4024-A856-E15C845383B9")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class DirectFiberVBHelperClass : IVBHelperDirect, DirectFiberVBHelper
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern DirectFiberCamera CoCreateCamera();
        /// <summary>
        /// UnmanagedType.Error marshals the int return as an HRESULT value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Error)]
        public virtual extern int ResetCamera([In, MarshalAs(UnmanagedType.Interface)] DirectFiberCamera Camera);
    }
    /// <summary>
    /// Values start at 1, so default(FrameSizeType), which is 0, matches no named member.
    /// </summary>
    public enum FrameSizeType
    {
        FS_640x480 = 1,
        FS_640x640 = 2,
        FS_800x600 = 3,
        FS_960x720 = 4,
        FS_960x960 = 5,
        FS_1024x768 = 6,
        FS_1280x960 = 7,
        FS_1280x1280 = 8,
        FS_1408x1056 = 9,
        FS_1600x1200 = 10,
        FS_1920x1440 = 11,
        FS_1920x1920 = 12,
        FS_2048x1536 = 13,
        FS_2560x1920 = 14,
        FS_2816x2112 = 15
    }
    /// <summary>
    /// Abstract holder for two window-message numbers the library exposes.
    /// </summary>
    public abstract class HighResolutionCameraSupport
    {
        public const int WM_APP_CAMERAWINDOWEVENT = 34760;
        public const int WM_APP_CHANGEVIRTUALFRAMESIZE = 34761;
    }
    /// <summary>
    /// IUnknown-based, so members map to vtable slots in declaration order, each property's getter
    /// before its setter; reordering them breaks calls.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("0C1D38CC-C09B-45B1-ACD4-121177701BA9")]
    public interface IAdjustLED
    {
        [DispId(1610678272)]
        double Rheostat { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In] set; }
        
        [DispId(1610678274)]
        double EEPROM { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In] set; }
        
    }
    /// <summary>
    /// Redeclares every ICamera method with new because .NET does not lay inherited members into a
    /// derived ComImport interface's vtable; Name, Brightness, Contrast and Owner come first, and
    /// the order must match the COM interface.
    /// </summary>
    [ComImport]
    [Guid("A4E0DB5B-0CFF-434E-9C87-A4EE082F9F0D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAnalogCamera : ICamera
    {
        [DispId(1610678272)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        
        [DispId(1610678273)]
        double Brightness { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In] set; }
        
        [DispId(1610678275)]
        double Contrast { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In] set; }
        
        [DispId(1610678277)]
        int Owner { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        
        /// <summary>
        /// Calls made through an IAnalogCamera reference use this slot, not the one declared on
        /// ICamera.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        new void SetAcquirePosition(int DestX, int DestY, int DestWidth, int DestHeight);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        new void GetAcquirePosition(ref int DestX, ref int DestY, ref int DestWidth, ref int DestHeight);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        new void StartAcquire();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        new void StopAcquire();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        new object Grab();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        new int AdviseCameraEvents([In, MarshalAs(UnmanagedType.Interface)] ICameraEvents CameraEvents);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        new void UnadviseCameraEvents([In] int Cookie);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        new void Reset();
        /// <summary>
        /// Sits between Reset and Show because the COM slot order requires it there.
        /// </summary>
        [DispId(1610678287)]
        string SerialNumber { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        new void Show([In] int Owner);
        /// <summary>
        /// VideoInput and VideoConnector come after all ICamera members and are read/write.
        /// </summary>
        [DispId(1610743808)]
        VideoInputType VideoInput { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In] set; }
        
        [DispId(1610743810)]
        VideoConnectorType VideoConnector { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In] set; }
        
    }
    /// <summary>
    /// Base camera interface; IAnalogCamera and IColorCamera repeat its methods in their own slot
    /// order.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("9B59C36C-194E-460F-BA6D-767960E4B19D")]
    public interface ICamera
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetAcquirePosition(int DestX, int DestY, int DestWidth, int DestHeight);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void GetAcquirePosition(ref int DestX, ref int DestY, ref int DestWidth, ref int DestHeight);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void StartAcquire();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void StopAcquire();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object Grab();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        int AdviseCameraEvents([In, MarshalAs(UnmanagedType.Interface)] ICameraEvents CameraEvents);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void UnadviseCameraEvents([In] int Cookie);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Reset();
#pragma warning disable CS0436
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Show([In] int Owner);
#pragma warning restore CS0436
    }
    /// <summary>
    /// Enumerates cameras through NumberOfCameras and an indexer; DriverInstalled is returned as an
    /// int, not a bool.
    /// </summary>
    [ComImport]
    [Guid("2D64C7C0-D094-4559-BCC7-B9488F3BC485")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICameraCreator
    {
        [DispId(1610678272)]
        int NumberOfCameras { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        
        /// <summary>
        /// IndexerName makes the indexer appear as a property named Camera to other languages and
        /// to COM.
        /// </summary>
        [DispId(1610678273)]
        [IndexerName("Camera")]
        DirectFiberCamera this[int Index] { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1610678273)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        
        [DispId(1610678274)]
        int DriverInstalled { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        
        /// <summary>
        /// Passes a BStr in and out by reference, so the string may be replaced by the COM object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Error([In, Out, MarshalAs(UnmanagedType.BStr)] ref string pVal);
    }
    /// <summary>
    /// Outgoing event interface; managed code implements it through ICameraEvents_SinkHelper or a
    /// class of its own passed to AdviseCameraEvents.
    /// </summary>
    [ComImport]
    [Guid("941E572D-C9DC-4D07-9602-D05617153F31")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICameraEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnReceiveImage([In, MarshalAs(UnmanagedType.IUnknown)] object Image);
    }
    /// <summary>
    /// ComVisible false keeps the delegate type out of what COM sees; its signature mirrors
    /// ICameraEvents.OnReceiveImage.
    /// </summary>
    [ComVisible(false)]
    public delegate void ICameraEvents_OnReceiveImageEventHandler([In, MarshalAs(UnmanagedType.IUnknown)] object Image);
    /// <summary>
    /// Single read/write int property exposed as a getter slot followed by a setter slot.
    /// </summary>
    [ComImport]
    [Guid("0F476ECE-8C28-4A8C-92E3-A22B591B0A6C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICaptureButton
    {
        [DispId(1610678272)]
        int CaptureButtonDrain { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In] set; }
        
    }
    /// <summary>
    /// Same slot layout as IAnalogCamera up to Show, followed by Hue and Saturation instead of the
    /// video input members.
    /// </summary>
    [ComImport]
    [Guid("1AC7F598-194B-4B92-945C-718518E69935")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IColorCamera : ICamera
    {
        [DispId(1610678272)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        
        [DispId(1610678273)]
        double Brightness { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In] set; }
        [DispId(1610678275)]
        double Contrast { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In] set; }
        
        [DispId(1610678277)]
        int Owner { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        new void SetAcquirePosition(int DestX, int DestY, int DestWidth, int DestHeight);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        new void GetAcquirePosition(ref int DestX, ref int DestY, ref int DestWidth, ref int DestHeight);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        new void StartAcquire();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        new void StopAcquire();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        new object Grab();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        new int AdviseCameraEvents([In, MarshalAs(UnmanagedType.Interface)] ICameraEvents CameraEvents);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        new void UnadviseCameraEvents([In] int Cookie);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        new void Reset();
        [DispId(1610678287)]
        string SerialNumber { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        new void Show([In] int Owner);
        [DispId(1610743808)]
        double Hue { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In] set; }
        
        [DispId(1610743810)]
        double Saturation { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In] set; }
        
    }
    /// <summary>
    /// Bits is a raw pointer, so the marshaler copies and pins nothing for it; Header is passed by
    /// reference as input only.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComConversionLoss]
    [Guid("296530C2-813E-4E56-AF1D-030FF877680B")]
    public interface IDIB16Image
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void AttachBuffer([In] ref tagBITMAPINFOHEADER Header, [In] IntPtr Bits, [In] int bZero);
    }
}
