/*
 * Declares COM interop interfaces through which .NET code drives a native imaging library: stream
 * persistence, a picture object with coordinate mapping, rendering, render callbacks and zoom,
 * polygon geometry, a polygon overlay, and PNG metadata and encoding. Each interface is ComImport
 * with a fixed Guid, so calls go through the native object's vtable in declaration order. None
 * uses PreserveSig, so a failing HRESULT surfaces as an exception rather than a return value. A
 * caller registers an IPictureExEvents sink with IPictureEx.Advise and keeps the returned cookie
 * to pass to Unadvise later. Derived interfaces repeat their base members with new so that the
 * base slots come first.
 */
namespace FiberLib
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;


    /// <summary>
    /// IPersistStreamInitEx Interface
    /// </summary>
    [Guid("7E4F69C8-6ABD-4C92-874D-82145D69902F"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPersistStreamInitEx : IPersistStreamInit
    {
        /// <summary>
        /// These are redeclared with new in the base interface's order because a ComImport
        /// interface only gets vtable slots for members it declares itself. Reordering or dropping
        /// one shifts every later slot, so a call would reach the wrong native method.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void GetClassID(out Guid pClassID);
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void IsDirty();
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void Load([In, MarshalAs(UnmanagedType.Interface)]IStream pstm);
        /// <summary>
        /// fClearDirty is a 32-bit int rather than bool, so it is marshalled as a plain integer
        /// flag.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void Save([In, MarshalAs(UnmanagedType.Interface)]IStream pstm, [In]int fClearDirty);
        /// <summary>
        /// The maximum size comes back through an out _ULARGE_INTEGER rather than a return value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void GetSizeMax(out _ULARGE_INTEGER pCbSize);
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void InitNew();
        /// <summary>
        /// ReLoad is the only slot added past the six redeclared methods, so it must stay last in
        /// this declaration.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ReLoad([In, MarshalAs(UnmanagedType.Interface)]IStream Stm);
    }

    /// <summary>
    /// IPersistStreamInitVB Interface
    /// </summary>
    [Guid("5FD52253-5B2B-4C8C-8856-A7FFC4E27CF6"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPersistStreamInitVB : IPersistStreamInit
    {
        /// <summary>
        /// This interface adds no members; it has the same slot layout as IPersistStreamInitEx
        /// without ReLoad and is told apart only by its Guid.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void GetClassID(out Guid pClassID);
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void IsDirty();
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void Load([In, MarshalAs(UnmanagedType.Interface)]IStream pstm);
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void Save([In, MarshalAs(UnmanagedType.Interface)]IStream pstm, [In]int fClearDirty);
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void GetSizeMax(out _ULARGE_INTEGER pCbSize);
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void InitNew();
    }

    /// <summary>
    /// IPictureEx Interface
    /// </summary>
    [Guid("5CE15130-49E1-480D-A3DC-731312E2CB0B"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPictureEx
    {
        /// <summary>
        /// Width and Height are get-only, so the picture's size cannot be changed through this
        /// interface.
        /// </summary>
        [DispId(1610678272)]
        int Width { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(1610678273)]
        int Height { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        /// <summary>
        /// OLE_COLOR is carried as a uint, and the ComAliasName attributes keep that alias in the
        /// type information for both accessors.
        /// </summary>
        [DispId(1610678274), ComAliasName("stdole.OLE_COLOR")]
        uint Surround { [MethodImpl(MethodImplOptions.InternalCall)] [return: ComAliasName("stdole.OLE_COLOR")] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In, ComAliasName("stdole.OLE_COLOR")] set; }
        /// <summary>
        /// These two properties hand out TCoordinateMap values for the two directions that
        /// PixelToDest and DestToPixel convert between.
        /// </summary>
        [DispId(1610678276)]
        TCoordinateMap PixelToDestCoords { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(1610678277)]
        TCoordinateMap DestToPixelCoords { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        /// <summary>
        /// Pixel coordinates are doubles and destination coordinates are ints, and results come
        /// back through the ref parameters. A round trip can lose precision: pixel (10.4, 7.6) maps
        /// to some whole destination point, and DestToPixel on that point need not give back 10.4
        /// and 7.6.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void PixelToDest(double X, double Y, ref int DestX, ref int DestY);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void DestToPixel(int DestX, int DestY, ref double X, ref double Y);
        /// <summary>
        /// tagRECT is returned by value as a struct, so changing the copy does not move the native
        /// rectangle.
        /// </summary>
        [DispId(1610678280)]
        tagRECT DestRect { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        /// <summary>
        /// The native BSTR is marshalled into a managed string, and the interop layer releases the
        /// BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetPixelInfo(int DestX, int DestY);
        /// <summary>
        /// The int returned by Advise is the only handle to this registration, so the caller must
        /// keep it for Unadvise.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        int Advise([MarshalAs(UnmanagedType.Interface)] IPictureExEvents PictureExEvents);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Unadvise(int Cookie);
        /// <summary>
        /// All four render methods share one signature, with the device context passed as a 32-bit
        /// int next to a destination rectangle.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Render(int hdcDest, int DestX, int DestY, int DestWidth, int DestHeight);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void RenderTopLeft(int hdcDest, int DestX, int DestY, int DestWidth, int DestHeight);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void RenderBlt(int hdcDest, int DestX, int DestY, int DestWidth, int DestHeight);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void RenderStretch(int hdcDest, int DestX, int DestY, int DestWidth, int DestHeight);
        /// <summary>
        /// The bitmap handle comes back as a 32-bit int, matching how hdcDest is passed.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        int CreateHBITMAP(int Width, int Height);
        /// <summary>
        /// CreateDIBSection and AttachBuffer both return a FiberBuffer marshalled as a COM
        /// interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        FiberBuffer CreateDIBSection();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        FiberBuffer AttachBuffer();
    }

    /// <summary>
    /// IPictureExEvents Interface
    /// </summary>
    [Guid("98BEFAE3-D758-48AF-A306-0514863AE92A"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPictureExEvents
    {
        /// <summary>
        /// The sink receives the picture that is rendering, the target device context and a
        /// RenderSourceType value telling the sink which render source produced the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnRender([MarshalAs(UnmanagedType.Interface)] IPictureEx Picture, int hdcDest, RenderSourceType RenderSource);
    }

    /// <summary>
    /// The parameters mirror IPictureExEvents.OnRender one for one, so a handler of this type can
    /// take the same arguments. ComVisible(false) keeps the delegate out of COM type information.
    /// </summary>
    [ComVisible(false)]
    public delegate void IPictureExEvents_OnRenderEventHandler([MarshalAs(UnmanagedType.Interface)] IPictureEx Picture, int hdcDest, RenderSourceType RenderSource);

    /// <summary>
    /// IPictureExZoom Interface
    /// </summary>
    [Guid("9E5DA4DF-29A3-4151-9757-725253A413CB"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPictureExZoom : IPictureEx
    {
        /// <summary>
        /// Every IPictureEx member is repeated here with the same DispIds and in the same order, so
        /// the inherited slots line up before the zoom members.
        /// </summary>
        [DispId(1610678272)]
        new int Width { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(1610678273)]
        new int Height { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(1610678274), ComAliasName("stdole.OLE_COLOR")]
        new uint Surround { [MethodImpl(MethodImplOptions.InternalCall)] [return: ComAliasName("stdole.OLE_COLOR")] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In, ComAliasName("stdole.OLE_COLOR")] set; }
        [DispId(1610678276)]
        new TCoordinateMap PixelToDestCoords { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(1610678277)]
        new TCoordinateMap DestToPixelCoords { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void PixelToDest(double X, double Y, ref int DestX, ref int DestY);
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void DestToPixel(int DestX, int DestY, ref double X, ref double Y);
        [DispId(1610678280)]
        new tagRECT DestRect { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        new string GetPixelInfo(int DestX, int DestY);
        [MethodImpl(MethodImplOptions.InternalCall)]
        new int Advise([MarshalAs(UnmanagedType.Interface)] IPictureExEvents PictureExEvents);
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void Unadvise(int Cookie);
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void Render(int hdcDest, int DestX, int DestY, int DestWidth, int DestHeight);
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void RenderTopLeft(int hdcDest, int DestX, int DestY, int DestWidth, int DestHeight);
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void RenderBlt(int hdcDest, int DestX, int DestY, int DestWidth, int DestHeight);
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void RenderStretch(int hdcDest, int DestX, int DestY, int DestWidth, int DestHeight);
        [MethodImpl(MethodImplOptions.InternalCall)]
        new int CreateHBITMAP(int Width, int Height);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        new FiberBuffer CreateDIBSection();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        new FiberBuffer AttachBuffer();
        /// <summary>
        /// ZoomFactor and the two centre properties are read/write and are the first slots that
        /// IPictureEx does not have.
        /// </summary>
        [DispId(1610743808)]
        double ZoomFactor { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        [DispId(1610743810)]
        double ZoomCenterX { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        [DispId(1610743812)]
        double ZoomCenterY { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        /// <summary>
        /// The point-based zoom calls take integer destination coordinates, the same space as
        /// PixelToDest's output.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ResetZoom();
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ZoomInFromPoint(int DestX, int DestY);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ZoomOutFromPoint(int DestX, int DestY);
        /// <summary>
        /// The zoom rectangle is given as an origin plus width and height in destination
        /// coordinates.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ZoomFromRectangle(int DestX, int DestY, int DestWidth, int DestHeight);
        /// <summary>
        /// These six calls take no arguments, so the step sizes are chosen inside the native
        /// object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ZoomIn();
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ZoomOut();
        [MethodImpl(MethodImplOptions.InternalCall)]
        void PanLeft();
        [MethodImpl(MethodImplOptions.InternalCall)]
        void PanRight();
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ScrollUp();
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ScrollDown();
        /// <summary>
        /// The pan is given as two destination points: a first point and a second point.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void PanScrollFromPoints(int FirstDestX, int FirstDestY, int SecondDestX, int SecondDestY);
    }

    /// <summary>
    /// IPictureExZoomDisp Interface
    /// </summary>
    [Guid("E8941C64-3FD7-42AE-BF52-C8E2C8A8C8DD"), ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface IPictureExZoomDisp
    {
        /// <summary>
        /// This interface is dual and dispatchable, so late-bound clients can reach Width, Height
        /// and the zoom values through IDispatch using the small DispIds 1 to 5. It does not
        /// inherit IPictureEx.
        /// </summary>
        [DispId(1)]
        int Width { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] get; }
        [DispId(2)]
        int Height { [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] get; }
        /// <summary>
        /// Each accessor repeats its property's DispId, so the getter and setter share one dispatch
        /// identifier.
        /// </summary>
        [DispId(3)]
        double ZoomFactor { [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] [param: In] set; }
        [DispId(4)]
        double ZoomCenterX { [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] [param: In] set; }
        [DispId(5)]
        double ZoomCenterY { [MethodImpl(MethodImplOptions.InternalCall), DispId(5)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(5)] [param: In] set; }
    }

    /// <summary>
    /// IPolygon Interface
    /// </summary>
    [Guid("97520849-F4DF-4687-82AD-14BA512D6E10"), ComImport, ComConversionLoss, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPolygon
    {
        /// <summary>
        /// Vertices is passed by ref, so the native side receives a pointer to the first element.
        /// Passing element zero of an SVertice array lets the call read NumberOfVertices
        /// consecutive entries.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Create(int NumberOfVertices, ref SVertice Vertices);
        /// <summary>
        /// Smooth and ConvexHull return a new FiberPolygon as a COM interface rather than changing
        /// this polygon in place.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        FiberPolygon Smooth(double Tolerance);
        /// <summary>
        /// The count comes back through a ref int instead of a return value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void NumberOfVertices(ref int NumberOfVertices);
        /// <summary>
        /// Vertices is a raw pointer that the native side writes into, so the caller must supply
        /// memory large enough for the output.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Vertice(int Index, IntPtr Vertices);
        /// <summary>
        /// SpecialName with the get_ prefix makes this a parameterized property getter exposed as
        /// an ordinary method taking a reference point.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName]
        double get_SubtendedAngle(double XReference, double YReference);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetCentroid(ref double XCentroid, ref double YCentroid);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetDiameter(ref double X1, ref double Y1, ref double X2, ref double Y2, ref double Diameter);
        /// <summary>
        /// A single call returns both the nearest and the farthest point from the reference, each
        /// with its distance, through six ref outputs.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetDistancesFromPoint(double XReference, double YReference, ref double XNearest, ref double YNearest, ref double NearestDistance, ref double XFarthest, ref double YFarthest, ref double FarthestDistance);
        /// <summary>
        /// GoodVerticeProbability is passed in as a double; the fitted centre, radius and error
        /// come back through ref parameters.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void RobustCircleFit(double GoodVerticeProbability, ref double XCenter, ref double YCenter, ref double Radius, ref double Error);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        FiberPolygon ConvexHull();
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetBounds(ref double Left, ref double Top, ref double Right, ref double Bottom);
    }

    /// <summary>
    /// IPolygonGraphicOverlay Interface
    /// </summary>
    [Guid("2C052422-9209-42CD-846C-B1E803FF1004"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPolygonGraphicOverlay : IGraphicOverlay
    {
        /// <summary>
        /// The overlay draws onto a device context passed as an int and receives the IPictureEx it
        /// is drawn over.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Render([MarshalAs(UnmanagedType.Interface)] IPictureEx Picture, int hdcDest);
        [DispId(1610678273), ComAliasName("stdole.OLE_COLOR")]
        uint Color { [MethodImpl(MethodImplOptions.InternalCall)] [return: ComAliasName("stdole.OLE_COLOR")] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In, ComAliasName("stdole.OLE_COLOR")] set; }
        [DispId(1610678275)]
        string Description { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// Filled is an int flag rather than a bool, so it crosses the boundary as a 32-bit value.
        /// </summary>
        [DispId(1610743808)]
        int Filled { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
    }

    /// <summary>
    /// IPortableNetworkGraphic Interface
    /// </summary>
    [Guid("24FB2B5F-5F61-4A87-838F-03FBA3B298CF"), ComImport, ComConversionLoss, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPortableNetworkGraphic
    {
        /// <summary>
        /// File names travel as BSTRs.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SaveToPng([MarshalAs(UnmanagedType.BStr)] string FileName);
        [DispId(1610678273)]
        int NumberOftEXt { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        /// <summary>
        /// Keyword and Text are passed by ref sbyte, so the native side gets pointers to the first
        /// bytes of caller-owned byte buffers, not managed strings.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void PushtEXt([In] ref sbyte Keyword, [In] ref sbyte Text);
        /// <summary>
        /// Keyword and Text are output pointers into buffers that the caller allocates before the
        /// call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GettEXt([In] int Index, [Out] IntPtr Keyword, [Out] IntPtr Text);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ResettEXt();
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ReadtEXtFromPng([MarshalAs(UnmanagedType.BStr)] string FileName);
        /// <summary>
        /// The zbIn entries are kept apart from the tEXt entries, each with its own count, push,
        /// get, reset and read-from-file calls.
        /// </summary>
        [DispId(1610678278)]
        int NumberOfzbIn { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        [MethodImpl(MethodImplOptions.InternalCall)]
        void PushzbIn([In] ref sbyte Keyword, [MarshalAs(UnmanagedType.Interface)] IStream BinaryData);
        /// <summary>
        /// The binary payload comes back as an IStream through the ref parameter, while the keyword
        /// is written to caller-supplied memory.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetzbIn([In] int Index, [Out] IntPtr Keyword, [MarshalAs(UnmanagedType.Interface)] ref IStream BinaryData);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ResetzbIn();
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ReadzbInFromPng([MarshalAs(UnmanagedType.BStr)] string FileName);
    }

    /// <summary>
    /// IPortableNetworkGraphicEx Interface
    /// </summary>
    [Guid("59B2947F-7EDB-4724-ACB1-6BCA71508D8E"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPortableNetworkGraphicEx
    {
        /// <summary>
        /// These overloads work on IStream sinks and sources instead of file names.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SaveToPng([MarshalAs(UnmanagedType.Interface)] IStream Sink);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void CreateFromPng([MarshalAs(UnmanagedType.Interface)] IStream Source);
        /// <summary>
        /// The Base64 text is returned through a ref BSTR, so whatever string the caller passes in
        /// is replaced.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SaveToBase64Png([MarshalAs(UnmanagedType.BStr)] ref string bstrBase64);
    }
}
