#pragma warning disable 1591

namespace UCam2Lib
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Binds to the native interface by this IID; renaming is harmless, but reordering or inserting
    /// members silently changes which native slot is called, with no compile error.
    /// </summary>
    [Guid("7CABE373-BCFD-4260-8D4E-F4760D98D391")]
    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUEyeCamera : IHighResolutionCamera
    {
        [DispId(1610678272)]
        string Name
        {
            // The getter returns a BSTR, which the interop marshaller turns into a managed string
            // and then frees.
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(1610678273)]
        double Brightness
        {
            get;
            // In marks the setter value as flowing only to the camera, so nothing is copied back
            // to the caller.
            [param: In()]
            set;
        }
        [DispId(1610678275)]
        double Contrast
        {
            get;
            [param: In()]
            set;
        }
        [DispId(1610678277)]
        int Owner
        {
            get;
            set;
        }

        void SetAcquirePosition(int DestX, int DestY, int DestWidth, int DestHeight);
        /// <summary>
        /// The ref arguments are passed as pointers for the native side to fill, so the rectangle
        /// is read from the four variables after the call returns.
        /// </summary>
        void GetAcquirePosition(ref int DestX, ref int DestY, ref int DestWidth, ref int DestHeight);
        void StartAcquire();
        void StopAcquire();
        /// <summary>
        /// The frame comes back as a raw IUnknown wrapped in a runtime callable wrapper; callers
        /// cast it to a concrete interface, which performs a QueryInterface.
        /// </summary>
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object Grab();
        /// <summary>
        /// Registers an ICameraEvents sink and returns a cookie; that same cookie is what
        /// UnadviseCameraEvents takes to detach the sink.
        /// </summary>
        int AdviseCameraEvents([In()] [MarshalAs(UnmanagedType.Interface)] ICameraEvents CameraEvents);
        void UnadviseCameraEvents(int Cookie);
        void Reset();

        [DispId(1610678287)]
        string SerialNumber
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        void Show(int Owner);

        [DispId(1610743808)]
        FrameSizeType FrameSize
        {
            get;
            [param: In()]
            set;
        }

        /// <summary>
        /// UpperFrameSize and VirtualFrameSize expose getters only, so FrameSize is the one frame
        /// size that can be changed through this interface.
        /// </summary>
        [DispId(1610743810)]
        FrameSizeType UpperFrameSize
        {
            get;
        }

        [DispId(1610743811)]
        FrameSizeType VirtualFrameSize
        {
            get;
        }

        /// <summary>
        /// Converts a FrameSizeType into pixel dimensions, which are written into XSize and YSize
        /// through their pointers.
        /// </summary>
        void FrameSizeToSize([In()] FrameSizeType FrameSize, ref int XSize, ref int YSize);

        [DispId(1610743813)]
        ZoomType Zoom
        {
            get;
            [param: In()]
            set;
        }

        [DispId(1610743815)]
        ZoomType UpperZoom
        {
            get;
        }

        [DispId(1610743816)]
        double XCenterP
        {
            get;
            [param: In()]
            set;
        }

        [DispId(1610743818)]
        double YCenterP
        {
            get;
            [param: In()]
            set;
        }

        [DispId(1610743820)]
        int XCenter
        {
            get;
            [param: In()]
            set;
        }

        [DispId(1610743822)]
        int YCenter
        {
            get;
            [param: In()]
            set;
        }

        /// <summary>
        /// These combined setters pass frame size, zoom and centre values together in one call
        /// rather than through the separate property setters.
        /// </summary>
        void PutCenter(int XCenter, int YCenter);
        void PutZoomAndCenter(ZoomType eZoom, int XCenter, int YCenter);
        void PutFrameSizeAndZoom(FrameSizeType eFrameSize, ZoomType eZoom);
        void PutFrameSizeZoomAndCenter(FrameSizeType eFrameSize, ZoomType eZoom, int XCenter, int YCenter);

        void WaitCameraRequestComplete();

        [DispId(1610743829)]
        int MessageDrain
        {
            get;
            [param: In()]
            set;
        }

        /// <summary>
        /// ReadI2C and WriteI2C move one byte at the given Device and Offset; the 2-suffixed pair
        /// moves a 16-bit ushort instead.
        /// </summary>
        void ReadI2C(int Device, int Offset, ref byte Value);
        void WriteI2C(int Device, int Offset, byte Value);
        void ReadI2C2(int Device, int Offset, ref ushort Value);
        void WriteI2C2(int Device, int Offset, ushort Value);
        void EnableAutoGain();
        /// <summary>
        /// Switching auto gain off takes a Gain value, and GetAutoGain reads the current gain back
        /// through its ref argument; the exposure methods below follow the same shape.
        /// </summary>
        void DisableAutoGain(double Gain);
        void GetAutoGain(ref double Gain);
        void EnableAutoExposure();
        void DisableAutoExposure(double Exposure);
        void GetAutoExposure(ref double Exposure);
        void GetBandingExposure(ref double Exposure);

        [DispId(1610809355)]
        int OverlayFrameTime
        {
            get;
            set;
        }

        [DispId(1610809357)]
        string Sensor
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }

    /// <summary>
    /// Colour camera interface with its own IID; in C# it derives from IUEyeCamera, but its vtable
    /// is built only from the members listed inside it.
    /// </summary>
    [Guid("E2095ABD-78B1-4579-9EDC-69FE14C5365A")]
    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUEyeColorCamera : IUEyeCamera
    {
        /// <summary>
        /// Every IUEyeCamera member is repeated here in the same order with the same DispIds, so
        /// the colour members land after the inherited slots.
        /// </summary>
        [DispId(1610678272)]
        string Name
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(1610678273)]
        double Brightness
        {
            get;
            [param: In()]
            set;
        }
        [DispId(1610678275)]
        double Contrast
        {
            get;
            [param: In()]
            set;
        }
        [DispId(1610678277)]
        int Owner
        {
            get;
            set;
        }

        void SetAcquirePosition(int DestX, int DestY, int DestWidth, int DestHeight);
        void GetAcquirePosition(ref int DestX, ref int DestY, ref int DestWidth, ref int DestHeight);
        void StartAcquire();
        void StopAcquire();
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object Grab();
        int AdviseCameraEvents([In()] [MarshalAs(UnmanagedType.Interface)] ICameraEvents CameraEvents);
        void UnadviseCameraEvents(int Cookie);
        void Reset();

        [DispId(1610678287)]
        string SerialNumber
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        void Show(int Owner);

        [DispId(1610743808)]
        FrameSizeType FrameSize
        {
            get;
            [param: In()]
            set;
        }

        [DispId(1610743810)]
        FrameSizeType UpperFrameSize
        {
            get;
        }

        [DispId(1610743811)]
        FrameSizeType VirtualFrameSize
        {
            get;
        }

        void FrameSizeToSize([In()] FrameSizeType FrameSize, ref int XSize, ref int YSize);

        [DispId(1610743813)]
        ZoomType Zoom
        {
            get;
            [param: In()]
            set;
        }

        [DispId(1610743815)]
        ZoomType UpperZoom
        {
            get;
        }

        [DispId(1610743816)]
        double XCenterP
        {
            get;
            [param: In()]
            set;
        }

        [DispId(1610743818)]
        double YCenterP
        {
            get;
            [param: In()]
            set;
        }

        [DispId(1610743820)]
        int XCenter
        {
            get;
            [param: In()]
            set;
        }

        [DispId(1610743822)]
        int YCenter
        {
            get;
            [param: In()]
            set;
        }

        void PutCenter(int XCenter, int YCenter);
        void PutZoomAndCenter(ZoomType eZoom, int XCenter, int YCenter);
        void PutFrameSizeAndZoom(FrameSizeType eFrameSize, ZoomType eZoom);
        void PutFrameSizeZoomAndCenter(FrameSizeType eFrameSize, ZoomType eZoom, int XCenter, int YCenter);

        void WaitCameraRequestComplete();

        [DispId(1610743829)]
        int MessageDrain
        {
            get;
            [param: In()]
            set;
        }

        void ReadI2C(int Device, int Offset, ref byte Value);
        void WriteI2C(int Device, int Offset, byte Value);
        void ReadI2C2(int Device, int Offset, ref ushort Value);
        void WriteI2C2(int Device, int Offset, ushort Value);
        void EnableAutoGain();
        void DisableAutoGain(double Gain);
        void GetAutoGain(ref double Gain);
        void EnableAutoExposure();
        void DisableAutoExposure(double Exposure);
        void GetAutoExposure(ref double Exposure);
        void GetBandingExposure(ref double Exposure);

        [DispId(1610809355)]
        int OverlayFrameTime
        {
            get;
            set;
        }

        [DispId(1610809357)]
        string Sensor
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Colour controls follow the inherited members; anything added must go after
        /// SampleWhiteBalance so that earlier slots keep their positions.
        /// </summary>
        [DispId(1610874880)]
        double Hue
        {
            get;
            [param: In()]
            set;
        }
        [DispId(1610874882)]
        double Saturation
        {
            get;
            [param: In()]
            set;
        }
        [DispId(1610874884)]
        double Red
        {
            get;
            [param: In()]
            set;
        }
        [DispId(1610874886)]
        double Green
        {
            get;
            [param: In()]
            set;
        }
        [DispId(1610874888)]
        double Blue
        {
            get;
            [param: In()]
            set;
        }

        void SampleWhiteBalance();
    }

    /// <summary>
    /// Creatable COM class: instantiating it asks COM for the class with this CLSID, and
    /// ClassInterfaceType.None exposes no generated class interface, so it is used through its
    /// interfaces.
    /// </summary>
    [Guid("DCCEFFA3-1C88-4529-BFD5-A1EEAE24715D")]
    [ComImport()]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class UCam2CameraCreatorClass : ICameraCreator, UCam2CameraCreator
    {
        /// <summary>
        /// Having no body, this extern method is forwarded by the runtime to the COM object, and
        /// the string comes back through a ref BSTR.
        /// </summary>
        public virtual extern void Error([MarshalAs(UnmanagedType.BStr)] ref string pVal);
    }

    /// <summary>
    /// Monochrome camera coclass; ComSourceInterfaces names ICameraEvents as its event source,
    /// written in the double-null-terminated list format the attribute expects.
    /// </summary>
    [Guid("E6C0EEF0-6192-4364-8CFE-D16B2248F151")]
    [ComImport()]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComSourceInterfaces("UCam2Lib.ICameraEvents\0\0")]
    public class UCam2USB2CameraClass : ICamera, UCam2USB2Camera, ICameraEvents_Event
    {
        /// <summary>
        /// The event comes from ICameraEvents_Event, so handlers are attached with += instead of
        /// passing a sink to AdviseCameraEvents and keeping a cookie.
        /// </summary>
        public virtual extern event ICameraEvents_OnReceiveImageEventHandler OnReceiveImage;

        public virtual extern void SetAcquirePosition(int DestX, int DestY, int DestWidth, int DestHeight);
        public virtual extern void GetAcquirePosition(ref int DestX, ref int DestY, ref int DestWidth, ref int DestHeight);
        public virtual extern void StartAcquire();
        public virtual extern void StopAcquire();
        [return: MarshalAs(UnmanagedType.IUnknown)]
        public virtual extern object Grab();
        public virtual extern int AdviseCameraEvents([In()] [MarshalAs(UnmanagedType.Interface)] ICameraEvents CameraEvents);
        public virtual extern void UnadviseCameraEvents(int Cookie);
        public virtual extern void Reset();
        public virtual extern void Show(int Owner);
    }

    /// <summary>
    /// Colour camera coclass with the same extern members as the monochrome class, but implementing
    /// IColorCamera.
    /// </summary>
    [Guid("16AE7045-0F85-46EE-BFF3-B912DF31F064")]
    [ComImport()]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComSourceInterfaces("UCam2Lib.ICameraEvents\0\0")]
    public class UCam2USB2ColorCameraClass : IColorCamera, UCam2USB2ColorCamera, ICameraEvents_Event
    {
        public virtual extern event ICameraEvents_OnReceiveImageEventHandler OnReceiveImage;

        public virtual extern void SetAcquirePosition(int DestX, int DestY, int DestWidth, int DestHeight);
        public virtual extern void GetAcquirePosition(ref int DestX, ref int DestY, ref int DestWidth, ref int DestHeight);
        public virtual extern void StartAcquire();
        public virtual extern void StopAcquire();
        [return: MarshalAs(UnmanagedType.IUnknown)]
        public virtual extern object Grab();
        public virtual extern int AdviseCameraEvents([In()] [MarshalAs(UnmanagedType.Interface)] ICameraEvents CameraEvents);
        public virtual extern void UnadviseCameraEvents(int Cookie);
        public virtual extern void Reset();
        public virtual extern void Show(int Owner);
    }

    /// <summary>
    /// Zoom levels used by the Zoom property, UpperZoom and the combined Put methods.
    /// </summary>
    public enum ZoomType
    {
        ZT_1 = 1,

        ZT_2 = 2,

        /// <summary>
        /// Values are ordinals, not factors: ZT_4 is 3, so (int)ZoomType.ZT_4 yields 3 rather than
        /// 4, while ZT_1 and ZT_2 happen to equal their factors.
        /// </summary>
        ZT_4 = 3,
    }
}
