#pragma warning disable CS0109

using System;
using System.Security;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace UCam2Lib
{
    /// <summary>
    /// One int property with the same DispId on both accessors. Because the interface is dual, a
    /// caller can reach it through the vtable or late-bound through IDispatch.
    /// </summary>
    [ComImport()]
    [Guid("0F476ECE-8C28-4A8C-92E3-A22B591B0A6C")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICaptureButton
    {
        [DispId(1610678272)]
        int CaptureButtonDrain
        {
            // InternalCall with the Runtime code type means the runtime's COM stub supplies the
            // body. Vtable slots follow declaration order, so reordering members here would make
            // calls land on the wrong COM methods.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
            // In marks the value as input only, so nothing is copied back to the caller after the
            // set.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [param: In]
            set;
        }
    }

    /// <summary>
    /// Has the same shape as ICaptureButton but a separate identity. Casting the COM object to this
    /// type makes the runtime query for this GUID, and the cast throws if the object does not
    /// support it.
    /// </summary>
    [ComImport()]
    [Guid("47542D61-FF2D-4A3F-AB7F-1BF1CC01703D")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICaptureFocusButtons
    {
        [DispId(1610678272)]
        int CaptureFocusButtonsDrain
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [param: In]
            set;
        }
    }

    /// <summary>
    /// Two double properties, each readable and writable. A set passes the value by value with In,
    /// so it is never written back.
    /// </summary>
    [ComImport()]
    [Guid("0C1D38CC-C09B-45B1-ACD4-121177701BA9")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IAdjustLED
    {
        [DispId(1610678272)]
        double Rheostat { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In] set; }
        [DispId(1610678274)]
        double EEPROM { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In] set; }
    }

    /// <summary>
    /// A read-only step property plus three commands. A failing call throws COMException, and its
    /// HResult can be compared with the codes in AutoFocusSupport.
    /// </summary>
    [ComImport()]
    [Guid("B0EB6454-36A4-478D-AC17-67266A1031BD")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IAutoFocus
    {
        [DispId(1610678272)]
        int AutoFocusSolutionStep { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        /// <summary>
        /// Exposure and gain are passed by value as doubles, and nothing is returned except through
        /// an exception on failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RunAutoFocus(double Exposure, double Gain);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void StepFocus(int Steps);
        /// <summary>
        /// The offset is a byte, so only 0 through 255 can be passed. A larger int must be narrowed
        /// by the caller before the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetFocusMotorOffest(byte Offset);
    }

    /// <summary>
    /// The base acquisition interface. AdviseCameraEvents returns an int cookie, and that same
    /// cookie must later be handed to UnadviseCameraEvents to end the subscription.
    /// </summary>
    [ComImport()]
    [Guid("9B59C36C-194E-460F-BA6D-767960E4B19D")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICamera
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetAcquirePosition(int DestX, int DestY, int DestWidth, int DestHeight);
        /// <summary>
        /// All four arguments are passed by ref, so the caller supplies storage and the COM side
        /// writes the current rectangle into it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void GetAcquirePosition(ref int DestX, ref int DestY, ref int DestWidth, ref int DestHeight);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void StartAcquire();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void StopAcquire();
        /// <summary>
        /// The image comes back typed only as IUnknown. Casting the returned object to a specific
        /// interface makes the runtime query the COM object for it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object Grab();
        /// <summary>
        /// A managed ICameraEvents implementation is passed out as a COM interface pointer. This is
        /// a direct route beside ICameraEvents_EventProvider, which advises sinks through a
        /// connection point instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        int AdviseCameraEvents([In][MarshalAs(UnmanagedType.Interface)] ICameraEvents CameraEvents);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void UnadviseCameraEvents(int Cookie);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Reset();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Show(int Owner);
    }

    /// <summary>
    /// Error takes a BSTR by ref. The callee can replace the caller's string, and the marshaler
    /// converts the new BSTR back into the managed variable.
    /// </summary>
    [ComImport()]
    [Guid("2D64C7C0-D094-4559-BCC7-B9488F3BC485")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICameraCreator
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Error([MarshalAs(UnmanagedType.BStr)] ref string pVal);
    }

    /// <summary>
    /// The callback interface that ICameraEvents_SinkHelper implements. OnReceiveImage receives the
    /// image as a bare IUnknown object.
    /// </summary>
    [ComImport()]
    [Guid("941E572D-C9DC-4D07-9602-D05617153F31")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICameraEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnReceiveImage([MarshalAs(UnmanagedType.IUnknown)] object Image);
    }

    /// <summary>
    /// ComVisible(false) keeps this handler type out of anything exported to COM, so it is used
    /// only by managed subscribers of the event provider.
    /// </summary>
    [ComVisible(false)]
    public delegate void ICameraEvents_OnReceiveImageEventHandler([MarshalAs(UnmanagedType.IUnknown)] object Image);

    /// <summary>
    /// For a ComImport interface, COM inheritance is not reflected in the vtable. Every ICamera
    /// member is therefore redeclared with new, in the same order, so that the slots line up.
    /// </summary>
    [ComImport()]
    [Guid("1AC7F598-194B-4B92-945C-718518E69935")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IColorCamera : ICamera
    {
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
        new int AdviseCameraEvents([In][MarshalAs(UnmanagedType.Interface)] ICameraEvents CameraEvents);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        new void UnadviseCameraEvents(int Cookie);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        new void Reset();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        new void Show(int Owner);
    }

    /// <summary>
    /// The indexer reads or writes one byte per call at the given index. IndexerName makes its
    /// metadata name EEPROM rather than Item.
    /// </summary>
    [ComImport()]
    [Guid("40FD6AD5-7A51-4639-86DE-E9354CDC06E8")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IEEPROM
    {
        [IndexerName("EEPROM")]
        [DispId(1610678272)]
        byte this[int Index] { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In] set; }
    }

    /// <summary>
    /// The vtable runs in declaration order. Name, Brightness, Contrast and Owner come first, then
    /// the redeclared ICamera members, then SerialNumber and the framing members, so inserting or
    /// moving anything shifts every later slot.
    /// </summary>
    [ComImport()]
    [Guid("08047543-A032-470F-AC67-64464A00E7A2")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IHighResolutionCamera : ICamera
    {
        [DispId(1610678272)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(1610678273)]
        double Brightness { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In] set; }
        [DispId(1610678275)]
        double Contrast { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In] set; }
        [DispId(1610678277)]
        new int Owner { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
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
        new int AdviseCameraEvents([In][MarshalAs(UnmanagedType.Interface)] ICameraEvents CameraEvents);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        new void UnadviseCameraEvents(int Cookie);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        new void Reset();
        [DispId(1610678287)]
        string SerialNumber { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.BStr)] get; }
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        new void Show(int Owner);
        /// <summary>
        /// FrameSizeType travels as its underlying int. Setting an undefined number compiles,
        /// because C# does not check enum ranges.
        /// </summary>
        [DispId(1610743808)]
        FrameSizeType FrameSize { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In] set; }
        [DispId(1610743810)]
        FrameSizeType UpperFrameSize { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        [DispId(1610743811)]
        FrameSizeType VirtualFrameSize { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        /// <summary>
        /// The caller passes two ints by ref and the callee fills in the pixel size for the given
        /// FrameSizeType.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void FrameSizeToSize([In] FrameSizeType FrameSize, ref int XSize, ref int YSize);
        [DispId(1610743813)]
        ZoomType Zoom { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In] set; }
        [DispId(1610743815)]
        ZoomType UpperZoom { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        [DispId(1610743816)]
        double XCenterP { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In] set; }
        [DispId(1610743818)]
        double YCenterP { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In] set; }
        [DispId(1610743820)]
        int XCenter { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In] set; }
        [DispId(1610743822)]
        int YCenter { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In] set; }
        /// <summary>
        /// Each Put method takes, in one COM call, the values that the separate FrameSize, Zoom,
        /// XCenter and YCenter setters take one at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void PutCenter(int XCenter, int YCenter);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void PutZoomAndCenter(ZoomType eZoom, int XCenter, int YCenter);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void PutFrameSizeAndZoom(FrameSizeType eFrameSize, ZoomType eZoom);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void PutFrameSizeZoomAndCenter(FrameSizeType eFrameSize, ZoomType eZoom, int XCenter, int YCenter);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void WaitCameraRequestComplete();
        /// <summary>
        /// An int property that can be read and written, with its own DispId like the other
        /// properties.
        /// </summary>
        [DispId(1610743829)]
        int MessageDrain { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In] set; }
    }

    /// <summary>
    /// The values run from 1 to 15, and none is 0. default(FrameSizeType) therefore matches no
    /// member, so a field left unset should not be sent to FrameSize.
    /// </summary>
    public enum FrameSizeType
    {
        /// <summary>
        /// Each name gives width by height, so FS_640x480 stands for a 640 by 480 frame and carries
        /// the value 1.
        /// </summary>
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
    /// An abstract class that only holds constants, so it is never instantiated. All five values
    /// are negative, meaning HRESULTs with the failure bit set, and they run consecutively from
    /// -2147482148 to -2147482144.
    /// </summary>
    public abstract class AutoFocusSupport
    {
        [MarshalAs(UnmanagedType.Error)]
        public const int AUTO_FOCUS_NOPOWER = -2147482148;
        [MarshalAs(UnmanagedType.Error)]
        public const int AUTO_FOCUS_NOFOCUS = -2147482147;
        [MarshalAs(UnmanagedType.Error)]
        public const int AUTO_FOCUS_NOCONTRAST = -2147482146;
        [MarshalAs(UnmanagedType.Error)]
        public const int AUTO_FOCUS_NOMOTORDEFINED = -2147482145;
        [MarshalAs(UnmanagedType.Error)]
        public const int AUTO_FOCUS_CONNECTIONPROBLEMS = -2147482144;
    }

    /// <summary>
    /// Holds a single window-message number as an int constant. Being abstract, the class cannot be
    /// instantiated.
    /// </summary>
    public abstract class CaptureButtonSupport
    {
        public const int WM_APP_CAPTUREBUTTON = 34728;
    }

    public abstract class CaptureFocusButtonSupport
    {
        public const int WM_APP_CAPTUREFOCUSBUTTONS = 34758;
    }

    /// <summary>
    /// Holds two consecutive message numbers, 34760 and 34761, as int constants.
    /// </summary>
    public abstract class HighResolutionCameraSupport
    {
        public const int WM_APP_CAMERAWINDOWEVENT = 34760;
        public const int WM_APP_CHANGEVIRTUALFRAMESIZE = 34761;
    }

    /// <summary>
    /// Overlay and background parameters use types from the FiberLib interop assembly, so that
    /// assembly must be referenced for this interface to load.
    /// </summary>
    [ComImport()]
    [Guid("AFB0ACD3-FA56-4141-8C27-C772CE4EAD03")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ILiveOverlay
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void PushOverlay(int ImageWidth, int ImageHeight, [MarshalAs(UnmanagedType.Interface)] FiberLib.IGraphicOverlay Overlay);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void ResetOverlays();
        /// <summary>
        /// SrcKey carries the OLE_COLOR alias but is marshaled as a plain 32-bit uint.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void PutBackground([MarshalAs(UnmanagedType.Interface)] FiberLib.FiberBuffer Background, [ComAliasName("stdole.OLE_COLOR")]uint SrcKey);
        /// <summary>
        /// Both parameters are passed by ref, so whatever the caller passes in is replaced by the
        /// current background and key when the call returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void GetBackground([MarshalAs(UnmanagedType.Interface)] ref FiberLib.FiberBuffer Background, [ComAliasName("stdole.OLE_COLOR")]ref uint SrcKey);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void LoadBackground([MarshalAs(UnmanagedType.BStr)] string FileName);
        [DispId(1610678277)]
        double Alpha { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In] set; }
        /// <summary>
        /// Show here is an int property. In ICamera, Show is a method that takes an int.
        /// </summary>
        [DispId(1610678279)]
        int Show { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In] set; }
    }

    /// <summary>
    /// ClassInterfaceType.None means COM sees only the ICameraEvents implementation and no
    /// generated class interface. Each instance serves one subscriber and keeps the cookie from its
    /// Advise call.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class ICameraEvents_SinkHelper : ICameraEvents
    {
        /// <summary>
        /// The handler this sink forwards to. It is set only after Advise succeeds, and the remove
        /// accessor reads it to match a handler.
        /// </summary>
        public ICameraEvents_OnReceiveImageEventHandler m_OnReceiveImageDelegate;
        /// <summary>
        /// The cookie returned by IConnectionPoint.Advise. The remove accessor passes it to
        /// Unadvise for this sink.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// A call that arrives while no delegate is set is dropped. An exception from the handler
        /// goes back to the COM caller as a failing HRESULT.
        /// </summary>
        public void OnReceiveImage(object image)
        {
            if (m_OnReceiveImageDelegate != null) { m_OnReceiveImageDelegate(image); return; }
        }

        /// <summary>
        /// The constructor is internal, so only the event provider in this assembly creates sinks,
        /// and each one starts with no cookie and no handler.
        /// </summary>
        internal ICameraEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_OnReceiveImageDelegate = null;
        }
    }

    internal sealed partial class ICameraEvents_EventProvider :
    ICameraEvents_Event, IDisposable
    {
        /// <summary>
        /// The container is stored by the constructor. The connection point and the sink list are
        /// created by Init on the first add and set to null again when the last handler is removed.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        private System.Collections.ArrayList m_aEventSinkHelpers;
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Looks up the connection point for the interface id built from the byte array. If
        /// FindConnectionPoint throws, m_ConnectionPoint stays null and the list is never created,
        /// so the next add runs Init again.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint pCP = null;
            Guid g = new Guid(new byte[] { 0x2d, 0x57, 0x1e, 0x94, 0xdc, 0xc9, 0x7, 0x4d, 0x96, 0x2, 0xd0, 0x56, 0x17, 0x15, 0x3f, 0x31 });
            m_ConnectionPointContainer.FindConnectionPoint(ref g, out pCP);
            m_ConnectionPoint = (System.Runtime.InteropServices.ComTypes.IConnectionPoint)pCP;
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        public event ICameraEvents_OnReceiveImageEventHandler OnReceiveImage
        {
            add
            {
                // Add and remove both lock this provider, so the sink list and connection point
                // are not changed by two accessors at once.
                lock (this)
                {
                    // A null connection point means either no handler has been added yet or the
                    // last one was removed, and both cases need a fresh lookup.
                    if (m_ConnectionPoint == null)
                    {
                        this.Init();
                    }
                    ICameraEvents_SinkHelper sinkHelper = new ICameraEvents_SinkHelper();
                    int cookie = 0;
                    // Advise runs before the handler is stored. If Advise throws, the sink is
                    // never added to the list, and a callback that arrives before the handler is
                    // set is dropped by the null check in the sink.
                    m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    sinkHelper.m_dwCookie = cookie;
                    sinkHelper.m_OnReceiveImageDelegate = value;
                    m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    // A null list means nothing is subscribed, either because Init has not run or
                    // because the last handler was already removed.
                    if (m_aEventSinkHelpers == null) return;
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; ++index)
                    {
                        ICameraEvents_SinkHelper sinkHelper = (ICameraEvents_SinkHelper)m_aEventSinkHelpers[index];
                        // Handlers are matched with delegate Equals, and the loop stops at the
                        // first match. A handler added twice therefore has two sinks and must be
                        // removed twice.
                        if (sinkHelper.m_OnReceiveImageDelegate != null && sinkHelper.m_OnReceiveImageDelegate.Equals(value))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            // count was read before RemoveAt, so count <= 1 means the list is now
                            // empty. For example, with one sink count is 1, that sink is removed
                            // and unadvised, and then the connection point is released.
                            if (count <= 1)
                            {
                                // Releases the runtime's reference to the connection point.
                                // Setting both fields to null afterwards makes the next add run
                                // Init again.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject((object)m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only casts and stores the container, and no connection point is looked up until the
        /// first handler is added. If the object does not support IConnectionPointContainer, the
        /// cast throws InvalidCastException.
        /// </summary>
        public ICameraEvents_EventProvider(Object container)
        {
            m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)container;
        }

        /// <summary>
        /// The body is empty, so Dispose unadvises nothing. Only removing each handler releases the
        /// sinks and the connection point.
        /// </summary>
        public void Dispose()
        {
            // Connection cleanup is performed by the finalizer.
        }
    }
}
