/*
 * Declares managed views of native COM camera interfaces, a live-overlay interface, a
 * camera-creating helper and the GDI bitmap structures, so .NET code can call into the native
 * library. Every interface is ComImport with InterfaceIsIUnknown, so each call goes through the
 * native vtable slot matching its declaration position. Because PreserveSig is never set, a
 * failing HRESULT from any call reaches managed code as an exception. The camera interfaces pair
 * AdviseCameraEvents with UnadviseCameraEvents through an int cookie, and the structs mirror the
 * Win32 BITMAPINFO layout byte for byte.
 */
namespace DirectFiberLib
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// A ComImport interface's vtable holds only the members it declares itself, so the members
    /// inherited from ICamera are declared again here, first and in the same order. Reordering,
    /// inserting or removing any member shifts every later call onto the wrong native function.
    /// </summary>
    [Guid("08047543-A032-470F-AC67-64464A00E7A2"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
    public interface IHighResolutionCamera : ICamera
    {
        /// <summary>
        /// DispId values only matter for IDispatch late binding; with an IUnknown-based interface
        /// the runtime calls by vtable position and ignores them.
        /// </summary>
        [DispId(0x60020000)]
        string Name
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        [DispId(0x60020001)]
        double Brightness
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
        [DispId(0x60020003)]
        double Contrast
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
        [DispId(0x60020005)]
        int Owner
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetAcquirePosition(int DestX, int DestY, int DestWidth, int DestHeight);
        /// <summary>
        /// The four ref arguments are written back by the native side, and C# requires each one to
        /// be initialized before the call even though its incoming value is not read here.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetAcquirePosition(ref int DestX, ref int DestY, ref int DestWidth, ref int DestHeight);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void StartAcquire();
        [MethodImpl(MethodImplOptions.InternalCall)]
        void StopAcquire();
        /// <summary>
        /// The frame comes back as a bare IUnknown; casting the returned object to a concrete COM
        /// interface makes the runtime call QueryInterface, which throws InvalidCastException if
        /// the object lacks that interface.
        /// </summary>
        [return: MarshalAs(UnmanagedType.IUnknown)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        object Grab();
        /// <summary>
        /// The returned cookie identifies this sink registration and is the value to hand to
        /// UnadviseCameraEvents later to remove it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        int AdviseCameraEvents([param: MarshalAs(UnmanagedType.Interface), In] ICameraEvents CameraEvents);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void UnadviseCameraEvents(int Cookie);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Reset();
        /// <summary>
        /// The BStr marshaling turns the native string into a managed string.
        /// </summary>
        [DispId(0x6002000f)]
        string SerialNumber
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Show(int Owner);
        /// <summary>
        /// FrameSize is read-write, while UpperFrameSize and VirtualFrameSize below expose only
        /// getters.
        /// </summary>
        [DispId(0x60040000)]
        FrameSizeType FrameSize
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
        [DispId(0x60040002)]
        FrameSizeType UpperFrameSize
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        [DispId(0x60040003)]
        FrameSizeType VirtualFrameSize
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// Converts one FrameSizeType value into an X and a Y size, both returned through the ref
        /// arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void FrameSizeToSize([param: In] FrameSizeType FrameSize, ref int XSize, ref int YSize);
        [DispId(0x60040005)]
        ZoomType Zoom
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
        [DispId(0x60040007)]
        ZoomType UpperZoom
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        [DispId(0x60040008)]
        double XCenterP
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
        [DispId(0x6004000a)]
        double YCenterP
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
        [DispId(0x6004000c)]
        int XCenter
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
        [DispId(0x6004000e)]
        int YCenter
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
        /// <summary>
        /// These combined setters take several values in one call instead of setting XCenter,
        /// YCenter, Zoom and FrameSize one property at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void PutCenter(int XCenter, int YCenter);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void PutZoomAndCenter(ZoomType eZoom, int XCenter, int YCenter);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void PutFrameSizeAndZoom(FrameSizeType eFrameSize, ZoomType eZoom);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void PutFrameSizeZoomAndCenter(FrameSizeType eFrameSize, ZoomType eZoom, int XCenter, int YCenter);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void WaitCameraRequestComplete();
        [DispId(0x60040015)]
        int MessageDrain
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
    }

    /// <summary>
    /// This interface derives from nothing but IUnknown, so its first method occupies the vtable
    /// slot right after AddRef and Release.
    /// </summary>
    [Guid("AFB0ACD3-FA56-4141-8C27-C772CE4EAD03"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
    public interface ILiveOverlay
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void PushOverlay(int ImageWidth, int ImageHeight, [param: MarshalAs(UnmanagedType.Interface)] FiberLib.IGraphicOverlay Overlay);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ResetOverlays();
        /// <summary>
        /// SrcKey is an OLE_COLOR held as a uint in COLORREF layout 0x00BBGGRR, so pure red is
        /// 0x000000FF and pure blue is 0x00FF0000.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void PutBackground([param: MarshalAs(UnmanagedType.Interface)] FiberLib.FiberBuffer Background, [param: ComAliasName("stdole.OLE_COLOR")] uint SrcKey);
        /// <summary>
        /// Both the buffer reference and the colour key are written back through ref.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetBackground([param: MarshalAs(UnmanagedType.Interface)] ref FiberLib.FiberBuffer Background, [param: ComAliasName("stdole.OLE_COLOR")] ref uint SrcKey);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void LoadBackground([param: MarshalAs(UnmanagedType.BStr)] string FileName);
        [DispId(0x60020005)]
        double Alpha
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
        [DispId(0x60020007)]
        int Show
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
    }

    /// <summary>
    /// As with the high-resolution camera, the members of IAnalogCamera are redeclared first in
    /// their native order so that VideoInput, VideoConnector and Trim land in the correct later
    /// slots.
    /// </summary>
    [Guid("A9E8DA5E-4566-4E66-9A6D-EA20D0848D11"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
    public interface IUSBCamera : IAnalogCamera
    {
        [DispId(0x60020000)]
        string Name
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        [DispId(0x60020001)]
        double Brightness
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
        [DispId(0x60020003)]
        double Contrast
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
        [DispId(0x60020005)]
        int Owner
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetAcquirePosition(int DestX, int DestY, int DestWidth, int DestHeight);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetAcquirePosition(ref int DestX, ref int DestY, ref int DestWidth, ref int DestHeight);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void StartAcquire();
        [MethodImpl(MethodImplOptions.InternalCall)]
        void StopAcquire();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object Grab();
        [MethodImpl(MethodImplOptions.InternalCall)]
        int AdviseCameraEvents([param: MarshalAs(UnmanagedType.Interface), In] ICameraEvents CameraEvents);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void UnadviseCameraEvents(int Cookie);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Reset();
        [DispId(0x6002000f)]
        string SerialNumber
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Show(int Owner);
        [DispId(0x60040000)]
        VideoInputType VideoInput
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
        [DispId(0x60040002)]
        VideoConnectorType VideoConnector
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
        [DispId(0x60050000)]
        int Trim
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
    }

    /// <summary>
    /// Creates camera objects through the native side and resets them.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("B1C62819-230E-483F-A6A5-17C72987E076"), ComImport]
    public interface IVBHelperDirect
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        DirectFiberCamera CoCreateCamera();
        /// <summary>
        /// Without PreserveSig the int is the method's retval rather than its own HRESULT, and
        /// MarshalAs Error marks that int as an HRESULT-typed value in the type library; a failure
        /// of the call itself still arrives as an exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Error)]
        int ResetCamera([param: MarshalAs(UnmanagedType.Interface)] DirectFiberCamera Camera);
    }
    /// <summary>
    /// Mirrors the Win32 BITMAPINFO: a header followed immediately by the colour table.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct tagBITMAPINFO
    {
        public tagBITMAPINFOHEADER bmiHeader;
        /// <summary>
        /// ByValArray with SizeConst 1 marshals exactly one RGBQUAD inline after the header, so any
        /// larger palette does not travel through this struct.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=1, ArraySubType=UnmanagedType.Struct)]
        public tagRGBQUAD[] bmiColors;
    }
    /// <summary>
    /// The fields add up to 4+4+4+2+2+4+4+4+4+4+4 = 40 bytes; Pack 4 inserts no padding because the
    /// two ushort fields sit side by side on a 4-byte boundary.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct tagBITMAPINFOHEADER
    {
        /// <summary>
        /// By GDI convention this holds the header size, 40 for this layout, and readers check it
        /// to tell header versions apart.
        /// </summary>
        public uint biSize;
        public int biWidth;
        /// <summary>
        /// In GDI a positive height means the rows are stored bottom-up and a negative height means
        /// top-down.
        /// </summary>
        public int biHeight;
        public ushort biPlanes;
        public ushort biBitCount;
        public uint biCompression;
        public uint biSizeImage;
        public int biXPelsPerMeter;
        public int biYPelsPerMeter;
        public uint biClrUsed;
        public uint biClrImportant;
    }
    /// <summary>
    /// Pack 1 keeps this at exactly 4 bytes, stored in blue, green, red, reserved order as in a DIB
    /// colour table.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    public struct tagRGBQUAD
    {
        public byte rgbBlue;
        public byte rgbGreen;
        public byte rgbRed;
        public byte rgbReserved;
    }
    /// <summary>
    /// Members carry the implicit values 0 and 1, and those integers are what crosses to the native
    /// side.
    /// </summary>
    public enum VideoConnectorType
    {
        VC_Composite,
        VC_SVideo
    }
    /// <summary>
    /// VI_NTSC is 0 and VI_PAL is 1, by implicit numbering.
    /// </summary>
    public enum VideoInputType
    {
        VI_NTSC,
        VI_PAL
    }
    /// <summary>
    /// Only the first member is set explicitly, so ZT_2 is 2 but ZT_4 is 3, not 4; the numeric
    /// value of a member is therefore not the zoom factor its name suggests.
    /// </summary>
    public enum ZoomType
    {
        ZT_1 = 1,
        ZT_2,
        ZT_4
    }
}
