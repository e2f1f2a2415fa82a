/*
 * Declares managed views of native COM interfaces so .NET code can drive an image view control,
 * attach graphic overlays to it, receive its mouse and render callbacks, save JPEG output, work
 * with line calipers built on an image band, measure focus quality, and use the standard moniker
 * and persistence interfaces. Each interface is a ComImport declaration. The runtime uses its Guid
 * as the interface identifier and forwards every call to the native object, so no method has a
 * managed body. For IUnknown-based interfaces the declaration order is the vtable order, which is
 * why derived interfaces repeat their base members first. Event delivery pairs IImageView.Advise,
 * which returns an int, with Unadvise, which takes that int back as its Cookie.
 */
namespace FiberLib {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// IImageView is bound through its vtable (InterfaceIsIUnknown). Its slots follow IUnknown's
    /// three methods in exactly the order the members appear here, so inserting, removing or
    /// reordering any member shifts every later slot and sends calls to the wrong native method.
    /// The DispId attributes play no part in these early-bound calls.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("8243C53C-B4D9-45EB-83C9-A27C672AD3EA")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    public interface IImageView {
        
        /// <summary>
        /// BackColor travels as a 32-bit unsigned value. The ComAliasName attributes on the
        /// property, the getter's return and the setter's parameter only record that the value is
        /// an OLE_COLOR; they do not change how it is marshaled.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610678272)]
        [System.Runtime.InteropServices.ComAliasNameAttribute("stdole.OLE_COLOR")]
        uint BackColor {
            // The getter and the setter each take their own vtable slot. A read-write property
            // such as this uses two slots, while a read-only one such as NumberOfOverlays uses
            // one.
            [return: System.Runtime.InteropServices.ComAliasNameAttribute("stdole.OLE_COLOR")]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            // The In attribute on the setter parameter makes the value flow only into the native
            // call; nothing is copied back to the caller.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.ComAliasNameAttribute("stdole.OLE_COLOR")]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// BorderStyle is a plain 32-bit int in both directions. The managed side checks no range
        /// and passes any int through unchanged, so a value the native object rejects shows up only
        /// as an exception from the setter.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610678274)]
        int BorderStyle {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Appearance is a 16-bit short, unlike the int BorderStyle, so only values within short
        /// range can be expressed through it.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610678276)]
        short Appearance {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Enabled has no MarshalAs, so the interop marshaler uses its default for bool in COM
        /// interface methods: a two-byte VARIANT_BOOL in which true is sent as -1.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610678278)]
        bool Enabled {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// ShowStatusBar is an int rather than a bool, and it is passed through unchanged; the
        /// managed side places no limit on its values.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610678280)]
        int ShowStatusBar {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// The filename is marshaled as a BSTR. On set, a BSTR copy of the managed string is made
        /// for the call, and a null string goes over as a null BSTR. On get, the returned BSTR is
        /// copied into a new managed string and freed by the marshaler.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610678282)]
        string PictureFilename {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// PictureExZoom is exchanged as an IPictureExZoom interface pointer. Reading it gives a
        /// runtime callable wrapper around the object the control returns, and setting it hands the
        /// control an interface pointer for the assigned object.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610678284)]
        IPictureExZoom PictureExZoom {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            set;
        }
        
        /// <summary>
        /// No member in this file sets PreserveSig. The runtime therefore turns any failing HRESULT
        /// from the native side into a managed exception, and a method declared with a result, such
        /// as GetImageWindowRect or Advise, gets that result through a hidden trailing out
        /// parameter of the native signature.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Refresh();
        
        /// <summary>
        /// The overlay goes in as an IGraphicOverlay pointer. Because ILineGraphicOverlay derives
        /// from IGraphicOverlay, a line overlay object can be passed here directly.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void PushOverlay([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IGraphicOverlay Overlay);
        
        /// <summary>
        /// ResetOverlays has no parameters and no result. Its outcome can be seen only through
        /// NumberOfOverlays and the Overlay indexer, or through an exception if the call fails.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void ResetOverlays();
        
        /// <summary>
        /// NumberOfOverlays is read-only and has a single getter slot. Together with the Overlay
        /// indexer it is the only way this interface offers to walk the overlays it holds.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610678289)]
        int NumberOfOverlays {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// IndexerName gives the C# indexer's underlying property the name Overlay. Reflection and
        /// late-bound callers therefore see a property named Overlay that takes Index, while C#
        /// code writes view[i]. Index is a plain int that the managed side does not check against
        /// NumberOfOverlays.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerNameAttribute("Overlay")]
        [System.Runtime.InteropServices.DispIdAttribute(1610678290)]
        IGraphicOverlay this[int Index] {
            // The getter returns an IGraphicOverlay wrapper. Casting it to ILineGraphicOverlay
            // issues a QueryInterface and throws InvalidCastException if the native object does
            // not support that interface.
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Like ShowStatusBar, ShowOverlays is an int passed through unchanged in both directions.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610678291)]
        int ShowOverlays {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// The native call fills a tagRECT through the hidden out parameter, and the runtime copies
        /// that struct into the managed return value.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        tagRECT GetImageWindowRect();
        
        /// <summary>
        /// Advise hands the native side an IImageViewEvents sink and returns an int cookie. Keep
        /// the cookie, because Unadvise takes it as its only argument.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int Advise([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IImageViewEvents ImageViewEvents);
        
        /// <summary>
        /// Unadvise takes the cookie that Advise returned. What happens with a cookie that was
        /// never issued or was already used depends on the native side, and any failing HRESULT
        /// arrives as an exception.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Unadvise([System.Runtime.InteropServices.In()] int Cookie);
    }
    
    /// <summary>
    /// IImageViewDisp has no InterfaceType attribute, so the runtime treats it as dual: its vtable
    /// begins after the seven IUnknown and IDispatch methods, and late-bound callers can also reach
    /// its member by DispId. DefaultMember names ShowStatusBar as the default member for
    /// reflection-based late binding.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("F48FF2DF-6F85-4179-A1A4-96BB8C5AA48D")]
    [System.Runtime.InteropServices.TypeLibType(((short)(0x1040)))]
    [System.Reflection.DefaultMemberAttribute("ShowStatusBar")]
    public interface IImageViewDisp {
        
        /// <summary>
        /// Refresh is the only member, so it fills the first slot after IDispatch, and late-bound
        /// callers must use DispId 4 for it.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Refresh();
    }
    
    /// <summary>
    /// IImageViewEvents is the callback interface a managed class implements and passes to
    /// IImageView.Advise. The native side calls these methods through the vtable, so an
    /// implementation must keep these exact signatures. An exception thrown from a handler goes
    /// back to the native caller as a failing HRESULT and does not reach managed code further up.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("663CD943-759B-4A82-8C1C-E44F2CE61C9B")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    public interface IImageViewEvents {
        
        /// <summary>
        /// ILineGraphicOverlay.Render takes the same IPictureEx and int hdcDest pair, so a sink can
        /// forward both arguments of OnRender to an overlay's Render unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void OnRender([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IPictureEx Picture, [System.Runtime.InteropServices.In()] int hdcDest);
        
        /// <summary>
        /// Button and Shift arrive as 16-bit shorts and X and Y as 32-bit ints. OnMouseMove and
        /// OnMouseUp have the same four-argument shape, so one helper can serve all three handlers.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void OnMouseDown([System.Runtime.InteropServices.In()] short Button, [System.Runtime.InteropServices.In()] short Shift, [System.Runtime.InteropServices.In()] int X, [System.Runtime.InteropServices.In()] int Y);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void OnMouseMove([System.Runtime.InteropServices.In()] short Button, [System.Runtime.InteropServices.In()] short Shift, [System.Runtime.InteropServices.In()] int X, [System.Runtime.InteropServices.In()] int Y);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void OnMouseUp([System.Runtime.InteropServices.In()] short Button, [System.Runtime.InteropServices.In()] short Shift, [System.Runtime.InteropServices.In()] int X, [System.Runtime.InteropServices.In()] int Y);
        
        /// <summary>
        /// OnMouseWheel adds a trailing short Delta after the usual four mouse arguments.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void OnMouseWheel([System.Runtime.InteropServices.In()] short Button, [System.Runtime.InteropServices.In()] short Shift, [System.Runtime.InteropServices.In()] int X, [System.Runtime.InteropServices.In()] int Y, [System.Runtime.InteropServices.In()] short Delta);
        
        /// <summary>
        /// OnSetCursor receives only two ints, HitTest and Message, and no mouse position.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void OnSetCursor([System.Runtime.InteropServices.In()] int HitTest, [System.Runtime.InteropServices.In()] int Message);
        
        /// <summary>
        /// ToolTip is a ref BSTR. The native side passes its current text in, and whatever string
        /// the handler leaves in the parameter is turned into a new BSTR and returned when the
        /// method ends; if the handler leaves it unchanged, the same text goes back. The dispatch
        /// form in IImageViewEventsDisp takes the text by value, so only this vtable sink can
        /// return a tooltip.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void OnToolTip([System.Runtime.InteropServices.In()] short Button, [System.Runtime.InteropServices.In()] short Shift, [System.Runtime.InteropServices.In()] int X, [System.Runtime.InteropServices.In()] int Y, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string ToolTip);
    }
    
    /// <summary>
    /// IImageViewEventsDisp is a pure dispinterface. Every call arrives through IDispatch.Invoke
    /// and is matched by the DispIds 1 and 2, not by member order, so those numbers must match the
    /// ones the native side fires. The two delegates below copy these signatures.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.TypeLibType(((short)(0x1000)))]
    [System.Runtime.InteropServices.GuidAttribute("A844A15D-E8A2-4F06-B82B-27ED1BD67F4E")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface IImageViewEventsDisp {
        
        /// <summary>
        /// DispId 1 maps to OnMouseMove, whose parameters mirror the vtable version in
        /// IImageViewEvents.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void OnMouseMove([System.Runtime.InteropServices.InAttribute()] short Button, [System.Runtime.InteropServices.InAttribute()] short Shift, [System.Runtime.InteropServices.InAttribute()] int X, [System.Runtime.InteropServices.InAttribute()] int Y);
        
        /// <summary>
        /// Here ToolTip is an In-only BSTR, so anything a handler assigns to it is not returned to
        /// the caller.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void OnToolTip([System.Runtime.InteropServices.InAttribute()] short Button, [System.Runtime.InteropServices.InAttribute()] short Shift, [System.Runtime.InteropServices.InAttribute()] int X, [System.Runtime.InteropServices.InAttribute()] int Y, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string ToolTip);
    }
    
    /// <summary>
    /// This delegate has the same parameters as IImageViewEventsDisp.OnMouseMove, so a handler
    /// method can bind to it directly. ComVisible(false) keeps it out of what is exposed to COM.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IImageViewEventsDisp_OnMouseMoveEventHandler([System.Runtime.InteropServices.InAttribute()] short Button, [System.Runtime.InteropServices.InAttribute()] short Shift, [System.Runtime.InteropServices.InAttribute()] int X, [System.Runtime.InteropServices.InAttribute()] int Y);
    
    /// <summary>
    /// This delegate matches the dispatch OnToolTip, including the In-only BSTR text, so a handler
    /// bound to it cannot hand a tooltip back either.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IImageViewEventsDisp_OnToolTipEventHandler([System.Runtime.InteropServices.InAttribute()] short Button, [System.Runtime.InteropServices.InAttribute()] short Shift, [System.Runtime.InteropServices.InAttribute()] int X, [System.Runtime.InteropServices.InAttribute()] int Y, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string ToolTip);

/// <summary>
/// Its vtable holds three slots after IUnknown, in this order: the Compression getter, the
/// Compression setter, then SaveToJpeg.
/// </summary>
[System.Runtime.InteropServices.ComImportAttribute()]
[System.Runtime.InteropServices.GuidAttribute("B4822392-9CE2-443B-AEB8-4FE60896CE57")]
[System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
public interface IJointPhotographicExpertsGroup {
    
    /// <summary>
    /// Compression passes through as an unchecked 32-bit int. The native object decides which
    /// values it accepts, and a rejected set arrives as an exception.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(1610678272)]
    int Compression {
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        get;
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [param: System.Runtime.InteropServices.InAttribute()]
        set;
    }
    
    /// <summary>
    /// FileName is sent as a BSTR made for the call, and any failing HRESULT from the save arrives
    /// as an exception rather than a return code.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void SaveToJpeg([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string FileName);
}

/// <summary>
/// GetData, GetFiltered and LocationToCoordinates take no image or line of their own. They can only
/// work on what Create supplied, so Create must be called on the object before them.
/// </summary>
[System.Runtime.InteropServices.ComImportAttribute()]
[System.Runtime.InteropServices.GuidAttribute("EF8AB3F7-9010-4AE1-ADB8-D8D9C69F79F6")]
[System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
[System.Runtime.InteropServices.ComConversionLossAttribute()]
public interface ILineCaliper {
    
    /// <summary>
    /// Create takes the image as an IImageVPA pointer, a band index and the two endpoints as
    /// doubles. ILineCaliperPicture repeats this exact signature in the same first slot.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Create([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Image, [System.Runtime.InteropServices.In()] int lBandIndex, [System.Runtime.InteropServices.In()] double X1, [System.Runtime.InteropServices.In()] double Y1, [System.Runtime.InteropServices.In()] double X2, [System.Runtime.InteropServices.In()] double Y2);
    
    /// <summary>
    /// Data is a raw address passed as-is: the marshaler neither allocates, pins nor frees anything
    /// for it. The caller must supply memory that stays valid for the whole call, for example from
    /// Marshal.AllocHGlobal or a fixed buffer, and release it afterwards. Count goes by reference,
    /// so the native side can read the caller's value and overwrite it; read Count again after the
    /// call.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void GetData(nint Data, ref int Count);
    
    /// <summary>
    /// GetFiltered follows the same raw-address and by-reference-count contract as GetData.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void GetFiltered(nint Filtered, ref int Count);
    
    /// <summary>
    /// LocationToCoordinates writes X and Y back through the two ref doubles. Because they are ref
    /// rather than out, the caller's values for them are also passed in, and C# requires them to be
    /// assigned before the call.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void LocationToCoordinates([System.Runtime.InteropServices.In()] double Location, ref double X, ref double Y);
}

/// <summary>
/// ILineCaliperPicture extends ILineCaliper, but COM-imported interfaces do not take on their
/// base's vtable slots. So the four base methods are repeated with new, in the same order, at the
/// top, and removing them would move Render and every later member up by four slots.
/// </summary>
[System.Runtime.InteropServices.ComImportAttribute()]
[System.Runtime.InteropServices.GuidAttribute("F889ACD9-AC9D-4AD1-8EF4-56CC63E425CD")]
[System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
public interface ILineCaliperPicture : ILineCaliper {
    
    /// <summary>
    /// The two Create overloads sit in different slots. This one fills the inherited first slot,
    /// and the overload taking Parent and Title comes last.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    new void Create([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Image, [System.Runtime.InteropServices.In()] int lBandIndex, [System.Runtime.InteropServices.In()] double X1, [System.Runtime.InteropServices.In()] double Y1, [System.Runtime.InteropServices.In()] double X2, [System.Runtime.InteropServices.In()] double Y2);
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    new void GetData(nint Data, ref int Count);
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    new void GetFiltered(nint Filtered, ref int Count);
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    new void LocationToCoordinates([System.Runtime.InteropServices.In()] double Location, ref double X, ref double Y);
    
    /// <summary>
    /// Render takes hdcDest and a destination rectangle given as four ints: DestX, DestY, DestWidth
    /// and DestHeight.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Render([System.Runtime.InteropServices.In()] int hdcDest, [System.Runtime.InteropServices.In()] int DestX, [System.Runtime.InteropServices.In()] int DestY, [System.Runtime.InteropServices.In()] int DestWidth, [System.Runtime.InteropServices.In()] int DestHeight);
    
    /// <summary>
    /// EnableMarker, DisableMarker and GetMarker are declared in that slot order. Each takes or
    /// returns at most one double Location.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void EnableMarker([System.Runtime.InteropServices.In()] double Location);
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void DisableMarker();
    
    /// <summary>
    /// GetMarker returns the location through a ref double, so the variable passed must be assigned
    /// before the call even though only its value afterwards matters.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void GetMarker(ref double Location);
    
    /// <summary>
    /// Show and the second Create both take Parent as an int and Title as a BSTR, and they differ
    /// only in their slot.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Show([System.Runtime.InteropServices.In()] int Parent, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Title);
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Create([System.Runtime.InteropServices.In()] int Parent, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Title);
}

/// <summary>
/// Deriving from IGraphicOverlay is what lets instances be passed to IImageView.PushOverlay and
/// returned by its Overlay indexer. The members declared here follow in the order Render, Create,
/// Get.
/// </summary>
[System.Runtime.InteropServices.ComImportAttribute()]
[System.Runtime.InteropServices.GuidAttribute("F0B8E272-149D-41AD-9DA0-6DFDAB23BA06")]
[System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
public interface ILineGraphicOverlay : IGraphicOverlay {
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Render([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IPictureEx Picture, [System.Runtime.InteropServices.In()] int hdcDest);
    
    /// <summary>
    /// Create takes the endpoints as four doubles in the order X1, Y1, X2, Y2. Get writes four
    /// doubles back through ref parameters in the same order, so callers must assign those
    /// variables before the call.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Create([System.Runtime.InteropServices.In()] double X1, [System.Runtime.InteropServices.In()] double Y1, [System.Runtime.InteropServices.In()] double X2, [System.Runtime.InteropServices.In()] double Y2);
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Get(ref double X1, ref double Y1, ref double X2, ref double Y2);
}

/// <summary>
/// IMeasureFocusQuality has a single slot after IUnknown. GetFocusQuality takes an image through
/// IImageVPA and returns a double through the hidden out parameter.
/// </summary>
[System.Runtime.InteropServices.ComImportAttribute()]
[System.Runtime.InteropServices.GuidAttribute("AE9F680F-1EC7-4246-9C95-BDAFBBD1C04D")]
[System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
public interface IMeasureFocusQuality {
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    double GetFocusQuality([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Measure);
}

/// <summary>
/// IMoniker's vtable does not take on its base's slots, so it first repeats IPersist's GetClassID
/// and IPersistStream's IsDirty, Load, Save and GetSizeMax in that order. Its own methods start at
/// the sixth slot after IUnknown, and reordering any of the first five would misroute every moniker
/// call.
/// </summary>
[System.Runtime.InteropServices.ComImportAttribute()]
[System.Runtime.InteropServices.GuidAttribute("0000000F-0000-0000-C000-000000000046")]
[System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
public interface IMoniker : IPersistStream {
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void GetClassID(out System.Guid pClassID);
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void IsDirty();
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Load([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IStream pstm);
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Save([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IStream pstm, [System.Runtime.InteropServices.In()] int fClearDirty);
    
    /// <summary>
    /// GetSizeMax writes a _ULARGE_INTEGER struct through an out parameter, the same shape as in
    /// IPersistStream and IPersistStreamInit.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void GetSizeMax(out _ULARGE_INTEGER pCbSize);
    
    /// <summary>
    /// The bound object comes back through ppvResult as an object built from an IUnknown pointer.
    /// It must be cast to the interface requested in riidResult, which goes by reference, so a Guid
    /// variable has to be supplied.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void RemoteBindToObject([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IBindCtx pbc, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IMoniker pmkToLeft, [System.Runtime.InteropServices.In()] ref System.Guid riidResult, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IUnknown)] out object ppvResult);
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void RemoteBindToStorage([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IBindCtx pbc, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IMoniker pmkToLeft, [System.Runtime.InteropServices.In()] ref System.Guid riid, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IUnknown)] out object ppvObj);
    
    /// <summary>
    /// ppmkToLeft is both In and Out on a ref, so the native side can replace the caller's moniker
    /// and the variable must be checked after the call. ppmkReduced is out only.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Reduce([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IBindCtx pbc, [System.Runtime.InteropServices.In()] uint dwReduceHowFar, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Out()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ref IMoniker ppmkToLeft, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out IMoniker ppmkReduced);
    
    /// <summary>
    /// fOnlyIfNotGeneric is an int used as a BOOL flag, and the composite moniker comes back
    /// through ppmkComposite.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void ComposeWith([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IMoniker pmkRight, [System.Runtime.InteropServices.In()] int fOnlyIfNotGeneric, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out IMoniker ppmkComposite);
    
    /// <summary>
    /// fForward is an int flag, and the enumerator arrives as an IEnumMoniker wrapper through the
    /// out parameter.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Enum([System.Runtime.InteropServices.In()] int fForward, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out IEnumMoniker ppenumMoniker);
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void IsEqual([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IMoniker pmkOtherMoniker);
    
    /// <summary>
    /// Hash writes a 32-bit unsigned value through pdwHash; the method itself returns nothing.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Hash(out uint pdwHash);
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void IsRunning([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IBindCtx pbc, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IMoniker pmkToLeft, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IMoniker pmkNewlyRunning);
    
    /// <summary>
    /// GetTimeOfLastChange writes a _FILETIME struct through pfiletime.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void GetTimeOfLastChange([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IBindCtx pbc, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IMoniker pmkToLeft, out _FILETIME pfiletime);
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Inverse([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out IMoniker ppmk);
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void CommonPrefixWith([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IMoniker pmkOther, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out IMoniker ppmkPrefix);
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void RelativePathTo([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IMoniker pmkOther, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out IMoniker ppmkRelPath);
    
    /// <summary>
    /// The display name comes back as an LPWStr. The marshaler copies it into a managed string and
    /// frees the native buffer with CoTaskMemFree.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void GetDisplayName([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IBindCtx pbc, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IMoniker pmkToLeft, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] out string ppszDisplayName);
    
    /// <summary>
    /// pszDisplayName is sent as an LPWStr for the duration of the call. pchEaten reports how many
    /// characters were consumed, and ppmkOut receives the resulting moniker.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void ParseDisplayName([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IBindCtx pbc, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IMoniker pmkToLeft, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string pszDisplayName, out uint pchEaten, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out IMoniker ppmkOut);
    
    /// <summary>
    /// IsSystemMoniker writes a uint through pdwMksys.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void IsSystemMoniker(out uint pdwMksys);
}

/// <summary>
/// IPersist's single GetClassID slot is the one that IPersistStream, IPersistStreamInit and
/// IMoniker all repeat as their first member.
/// </summary>
[System.Runtime.InteropServices.ComImportAttribute()]
[System.Runtime.InteropServices.GuidAttribute("0000010C-0000-0000-C000-000000000046")]
[System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
public interface IPersist {
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void GetClassID(out System.Guid pClassID);
}

/// <summary>
/// IPersistRegistry does not derive from IPersist. Save and Load take the same pair of arguments,
/// an int Key and a BSTR Section, in slots one and two, and DefaultSection's getter takes the third
/// slot.
/// </summary>
[System.Runtime.InteropServices.ComImportAttribute()]
[System.Runtime.InteropServices.GuidAttribute("60932090-DA1F-47A3-A848-D6F4C36A5F1F")]
[System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
public interface IPersistRegistry {
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Save([System.Runtime.InteropServices.In()] int Key, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Section);
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Load([System.Runtime.InteropServices.In()] int Key, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Section);
    
    /// <summary>
    /// DefaultSection is read-only, and its BSTR result has the same type as the Section parameter
    /// of Save and Load.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(1610678274)]
    string DefaultSection {
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        get;
    }
}

/// <summary>
/// IPersistStream repeats IPersist's GetClassID with new so it keeps the first slot, and IsDirty,
/// Load, Save and GetSizeMax follow.
/// </summary>
[System.Runtime.InteropServices.ComImportAttribute()]
[System.Runtime.InteropServices.GuidAttribute("00000109-0000-0000-C000-000000000046")]
[System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
public interface IPersistStream : IPersist {
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    new void GetClassID(out System.Guid pClassID);
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void IsDirty();
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Load([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IStream pstm);
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Save([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IStream pstm, [System.Runtime.InteropServices.In()] int fClearDirty);
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void GetSizeMax(out _ULARGE_INTEGER pCbSize);
}

/// <summary>
/// IPersistStreamInit shares its first five slots with IPersistStream and adds InitNew last. Its
/// Guid differs, though, so a native object answers a cast to each of the two interfaces
/// separately.
/// </summary>
[System.Runtime.InteropServices.ComImportAttribute()]
[System.Runtime.InteropServices.GuidAttribute("7FD52380-4E07-101B-AE2D-08002B2EC713")]
[System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
public interface IPersistStreamInit : IPersist {
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    new void GetClassID(out System.Guid pClassID);
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void IsDirty();
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Load([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IStream pstm);
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Save([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IStream pstm, [System.Runtime.InteropServices.In()] int fClearDirty);
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void GetSizeMax(out _ULARGE_INTEGER pCbSize);
    
    /// <summary>
    /// InitNew takes no arguments and is the one slot that IPersistStream lacks.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void InitNew();
}
}
