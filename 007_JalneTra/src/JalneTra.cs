/*
 * Declares the managed view of a COM fiber-end inspection library: two enums, three COM interfaces
 * and a set of creatable classes whose members are all extern and run in native code. Writing
 * `new` on one of the classes makes the runtime create the COM object named by its Guid. Every
 * call then goes through an interface that object implements, so the member order in those
 * interfaces is the binary contract that must match the native side. Images enter through the
 * Inspect*Fiber classes' Exec. InspectionResult objects carry measurements, scratches, particles
 * and overlays, and they are what InspectionCriteria, InspectionZone and the stitched overlay's
 * Create take as input. No managed state is kept; a failing HRESULT from any call comes back as a
 * COMException.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace JalneTra
{
    #pragma warning disable 1591

    /// <summary>
    /// Enum values cross COM as plain 32-bit integers, so 0 and 1 must stay as the native side
    /// numbers them. Renaming a member is harmless to callers across the boundary; renumbering one
    /// changes what native code receives.
    /// </summary>
    public enum ParticleKindType
    {
        PK_Dirt = 0x0,
        PK_Chip = 0x1
    }

    /// <summary>
    /// The profile names count from one but the values count from zero, so profile N carries N-1:
    /// ST_Profile5 is 4 and ST_Profile10 is 9. InspectionResultClass.ScratchSensitivity returns
    /// this type, and an integer with no named member would still arrive cast to it.
    /// </summary>
    public enum ScratchSensitivityType
    {
        ST_Profile1 = 0x0,
        ST_Profile2 = 0x1,
        ST_Profile3 = 0x2,
        ST_Profile4 = 0x3,
        ST_Profile5 = 0x4,
        ST_Profile6 = 0x5,
        ST_Profile7 = 0x6,
        ST_Profile8 = 0x7,
        ST_Profile9 = 0x8,
        ST_Profile10 = 0x9
    }

    /// <summary>
    /// With InterfaceIsIUnknown, the vtable slots follow IUnknown's three methods in the order
    /// members are declared here, and the C# base IScratch contributes no slots. Moving, inserting
    /// or deleting a member shifts every later slot, so calls would reach a different native method
    /// whatever the DispIds say. New members belong after MaxRadiusHoleUM.
    /// </summary>
    [ComImport]
    [Guid("1A38B977-0CBD-4F7C-879A-2A30027CDEFC")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IScratchAux : IScratch
    {
        /// <summary>
        /// DispIds only steer late-bound IDispatch callers. Early-bound calls from C# use the slot
        /// position. A read-only property like this one takes a single getter slot.
        /// </summary>
        [DispId(0x60010000)]
        double MinRadiusUM
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        [DispId(0x60010001)]
        double MaxRadiusUM
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// X1UM, Y1UM, X2UM and Y2UM read back two end points in the same X1, Y1, X2, Y2 order that
        /// Create takes.
        /// </summary>
        [DispId(0x60010002)]
        double X1UM
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        [DispId(0x60010003)]
        double Y1UM
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        [DispId(0x60010004)]
        double X2UM
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        [DispId(0x60010005)]
        double Y2UM
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// Create carries no DispId, and the numbering of its neighbours skips 0x60010006 around
        /// it. For early-bound calls, its position between Y2UM and LengthUM is what fixes its
        /// slot. All four arguments are doubles, so passing them in the wrong order still compiles.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Create([In] double X1, [In] double Y1, [In] double X2, [In] double Y2);

        [DispId(0x60010007)]
        double LengthUM
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        [DispId(0x60010008)]
        double WidthUM
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// Returned as a 32-bit int rather than a bool, and nothing here limits it to 0 and 1.
        /// </summary>
        [DispId(0x60010009)]
        int Dark
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        [DispId(0x6001000a)]
        double Quality
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// IndexerName makes the accessor get_XMLSummary, so COM sees a parameterised XMLSummary
        /// property taking a locale number. The marshaler turns the returned BSTR into a managed
        /// string and frees the native copy.
        /// </summary>
        [DispId(0x6001000b)]
        [IndexerName("XMLSummary")]
        string this[int Locale]
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// The value travels as a raw IUnknown in both directions. The getter hands back a runtime
        /// wrapper for whatever COM object it is, and the setter accepts any COM-visible object
        /// without an interface check. Getter and setter are two slots, in the order the accessors
        /// are written.
        /// </summary>
        [DispId(0x60020000)]
        object Unknown
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.IUnknown)]
            get;

            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: MarshalAs(UnmanagedType.IUnknown)]
            [param: In]
            set;
        }

        /// <summary>
        /// Read-write ints such as OverWidth, Passes and IntersectsCore take two slots each, getter
        /// then setter, as written. Swapping the accessor order would swap those slots.
        /// </summary>
        [DispId(0x60020002)]
        int OverWidth
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;

            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In]
            set;
        }

        [DispId(0x60020004)]
        int Passes
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;

            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In]
            set;
        }

        [DispId(0x60020006)]
        int IntersectsCore
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;

            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In]
            set;
        }

        /// <summary>
        /// The zone result is passed as an interface pointer. The method returns void, so a failure
        /// shows up only as a COMException raised from its HRESULT.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Intersects([In, MarshalAs(UnmanagedType.Interface)] InspectionZoneResult InspectionZoneResult);

        /// <summary>
        /// Read-only BSTR: each read allocates a fresh managed string.
        /// </summary>
        [DispId(0x60020009)]
        string Comment
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Zones is the only read-write string in this interface. Its setter marshals the managed
        /// string into a new BSTR for the duration of the call.
        /// </summary>
        [DispId(0x6002000a)]
        string Zones
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;

            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In]
            set;
        }

        /// <summary>
        /// MinRadiusHoleUM and MaxRadiusHoleUM occupy the last two slots of this interface.
        /// </summary>
        [DispId(0x6002000c)]
        double MinRadiusHoleUM
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        [DispId(0x6002000d)]
        double MaxRadiusHoleUM
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }
    }

    /// <summary>
    /// The FiberLib.IGraphicOverlay base adds no slots here. The vtable after IUnknown is built
    /// from the members below in order, starting with Render, so their order must not change.
    /// </summary>
    [ComImport]
    [Guid("EA9B9EDB-5198-45B9-A9AA-D3B4C36653CC")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IScratchGraphicOverlay : FiberLib.IGraphicOverlay
    {
        /// <summary>
        /// Draws using the given picture, with the destination context handle hdcDest passed as a
        /// 32-bit int.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Render([In, MarshalAs(UnmanagedType.Interface)] FiberLib.IPictureEx Picture, [In] int hdcDest);

        /// <summary>
        /// Takes two end points as X1, Y1, X2, Y2. Get returns them in the same order.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Create([In] double X1, [In] double Y1, [In] double X2, [In] double Y2);

        /// <summary>
        /// Tool tip text of the scratch. Compile-only: its slot after the listed members is assumed.
        /// </summary>
        string Description { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// Each ref parameter goes out as a pointer, and whatever the native side writes comes
        /// back. C# requires all four variables to be assigned before the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Get(ref double X1, ref double Y1, ref double X2, ref double Y2);

        /// <summary>
        /// Markers come in W1/W2 pairs, with Get and Put as a read/write round trip. A second pair
        /// has its own GetSecondMarkers and PutSecondMarkers slots.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetMarkers(ref double W1, ref double W2);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void PutMarkers([In] double W1, [In] double W2);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetSecondMarkers(ref double W1, ref double W2);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void PutSecondMarkers([In] double W1, [In] double W2);
    }

    /// <summary>
    /// As with the other IUnknown interfaces here, the C# base FiberLib.IToolTipGraphicOverlay
    /// gives no slots. Render, GetToolTip and Create fill the slots in that order.
    /// </summary>
    [ComImport]
    [Guid("D563DC4F-2B7D-4089-9586-118EBF9C95B2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IStitchedGraphicOverlay : FiberLib.IToolTipGraphicOverlay
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Render([In, MarshalAs(UnmanagedType.Interface)] FiberLib.IPictureEx Picture, [In] int hdcDest);

        /// <summary>
        /// Takes a point in destination coordinates and returns the tip text as a BSTR. Distance is
        /// in-out by pointer: the caller must set it before calling, and any value the native side
        /// writes is copied back.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetToolTip([In] int DestX, [In] int DestY, ref int Distance);

        /// <summary>
        /// Both arguments are InspectionResult, so swapping source and destination compiles without
        /// complaint. The first argument is pSource and the second is pDestination.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Create([In, MarshalAs(UnmanagedType.Interface)] InspectionResult pSource, [In, MarshalAs(UnmanagedType.Interface)] InspectionResult pDestination);
    }

    /// <summary>
    /// ClassInterfaceType.None means no extra class interface is generated, so each extern member
    /// here forwards to the interface member it implements. ComSourceInterfaces lists source
    /// interfaces as a null-separated string ended by a double null. That lets the runtime connect
    /// OnContinueInspection to the native connection point.
    /// </summary>
    [ComImport]
    [Guid("D85692CF-F959-4649-9A87-EC8C7F836391")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComSourceInterfaces("JalneTra.IInspectFiberAdviseSink\0\0")]
    public class InspectFiberClass : IInspectFiber, InspectFiber, IInspectFiberAdviseSink_Event
    {
        /// <summary>
        /// Adding or removing a handler makes the runtime advise or unadvise a managed sink on the
        /// object's connection point. Advise and Unadvise below are a separate, explicit route that
        /// takes a sink object directly.
        /// </summary>
        public virtual extern event IInspectFiberAdviseSink_OnContinueInspectionEventHandler OnContinueInspection;

        /// <summary>
        /// The four doubles come as a high pair, then a low pair: UMPerPixelHigh, RadiusHigh,
        /// UMPerPixelLow, RadiusLow. All are the same type, so mixing up the pairs compiles
        /// silently.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void EnableDualMagnification([In] double UMPerPixelHigh, [In] double RadiusHigh, [In] double UMPerPixelLow, [In] double RadiusLow);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void DisableDualMagnification();

        /// <summary>
        /// Reads back the same four values by pointer, in the order EnableDualMagnification takes
        /// them. All four variables must be assigned before the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void GetDualMagnification(ref double UMPerPixelHigh, ref double RadiusHigh, ref double UMPerPixelLow, ref double RadiusLow);

        /// <summary>
        /// SumImage is passed as a FiberLib.IImageVPA interface pointer, with NumberSummed as a
        /// separate int alongside it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void Exec([In, MarshalAs(UnmanagedType.Interface)] FiberLib.IImageVPA SumImage, [In] int NumberSummed);

        /// <summary>
        /// The native side writes a cookie into Cookie. That same number is what Unadvise needs to
        /// detach this sink later.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void Advise([In, MarshalAs(UnmanagedType.Interface)] IInspectFiberAdviseSink InspectFiberSink, ref int Cookie);

        /// <summary>
        /// Takes the cookie that Advise returned for the sink to remove.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void Unadvise([In] int Cookie);
    }

    /// <summary>
    /// Has the same members as InspectFiberClass but no ComSourceInterfaces and no event. The only
    /// way to attach a sink here is an explicit Advise call.
    /// </summary>
    [ComImport]
    [Guid("2A3111E8-170C-431F-A273-4A4820CC6D5D")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class InspectJewelFiberClass : IInspectFiber, InspectJewelFiber
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void EnableDualMagnification([In] double UMPerPixelHigh, [In] double RadiusHigh, [In] double UMPerPixelLow, [In] double RadiusLow);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void DisableDualMagnification();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void GetDualMagnification(ref double UMPerPixelHigh, ref double RadiusHigh, ref double UMPerPixelLow, ref double RadiusLow);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void Exec([In, MarshalAs(UnmanagedType.Interface)] FiberLib.IImageVPA SumImage, [In] int NumberSummed);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void Advise([In, MarshalAs(UnmanagedType.Interface)] IInspectFiberAdviseSink InspectFiberSink, ref int Cookie);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void Unadvise([In] int Cookie);
    }

    /// <summary>
    /// Same shape as InspectFiberClass, including the OnContinueInspection event wired through
    /// ComSourceInterfaces.
    /// </summary>
    [ComImport]
    [Guid("9F49018B-FC70-4B20-A0CD-E384ADD142AE")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComSourceInterfaces("JalneTra.IInspectFiberAdviseSink\0\0")]
    public class InspectRibbonFiberClass : IInspectFiber, InspectRibbonFiber, IInspectFiberAdviseSink_Event
    {
        public virtual extern event IInspectFiberAdviseSink_OnContinueInspectionEventHandler OnContinueInspection;

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void EnableDualMagnification([In] double UMPerPixelHigh, [In] double RadiusHigh, [In] double UMPerPixelLow, [In] double RadiusLow);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void DisableDualMagnification();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void GetDualMagnification(ref double UMPerPixelHigh, ref double RadiusHigh, ref double UMPerPixelLow, ref double RadiusLow);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void Exec([In, MarshalAs(UnmanagedType.Interface)] FiberLib.IImageVPA SumImage, [In] int NumberSummed);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void Advise([In, MarshalAs(UnmanagedType.Interface)] IInspectFiberAdviseSink InspectFiberSink, ref int Cookie);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void Unadvise([In] int Cookie);
    }

    /// <summary>
    /// Exec takes one raw result. Exec2 takes two, low magnification first and high magnification
    /// second. Both parameters are InspectionResult, so the compiler will not catch a swapped pair.
    /// </summary>
    [ComImport]
    [Guid("63E06118-B067-4FFA-9D04-FCA0BC58C4CB")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class InspectionCriteriaClass : IInspectionCriteria, InspectionCriteria
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void Exec([In, MarshalAs(UnmanagedType.Interface)] InspectionResult RawResult);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void Exec2([In, MarshalAs(UnmanagedType.Interface)] InspectionResult LowMagRawResult, [In, MarshalAs(UnmanagedType.Interface)] InspectionResult HighMagRawResult);
    }

    /// <summary>
    /// Implements IInspectionHelperDisp. DispIds 1 and 2 number Load and InitializeImageView for
    /// IDispatch callers.
    /// </summary>
    [ComImport]
    [Guid("5D02E1DC-7CC9-4D2F-87CF-22D7C4C3244D")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class InspectionHelperClass : IInspectionHelperDisp, InspectionHelper
    {
        /// <summary>
        /// The file name is marshaled as a BSTR for the duration of the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(1)]
        public extern virtual void Load([In, MarshalAs(UnmanagedType.BStr)] string FileName);

        /// <summary>
        /// Typed as object marshaled as IUnknown, so any COM-visible object compiles here. Whether
        /// it is a suitable image view is decided only on the native side.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(2)]
        public extern virtual void InitializeImageView([In, MarshalAs(UnmanagedType.IUnknown)] object ImageView);
    }

    /// <summary>
    /// Collects both the main result members and the Aux members that InspectionResult exposes.
    /// Each extern member forwards through whichever interface declares it.
    /// </summary>
    [ComImport]
    [Guid("4B8BA770-487F-4BC5-8CF3-B51C3FA98D53")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class InspectionResultClass : IInspectionResult, InspectionResult
    {
        /// <summary>
        /// A plain method with an accessor-style name that takes an integer index. It returns the
        /// Scratch interface pointer wrapped by the runtime.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public extern virtual Scratch get_Scratch(int Index);

        /// <summary>
        /// Same locale-number-to-BSTR pattern as the XMLSummary indexer on IScratchAux.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public extern virtual string get_XMLSummary(int Locale);

        // IInspectionResultAux, which InspectionResult exposes.
        [global::System.Runtime.InteropServices.DispId(1610678272)]
        public virtual extern int ParticleCount
        {
            // ParticleCount's DispId 1610678272 is 0x60010000 written in decimal. The DispIds that
            // follow count up from that value.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// IndexerName turns the indexer's accessor into get_Particle, so COM sees a Particle
        /// property with an Index argument.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1610678273)]
        [global::System.Runtime.CompilerServices.IndexerName("Particle")]
        public virtual extern Particle this[int Index]
        {
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        [global::System.Runtime.InteropServices.DispId(1610678274)]
        public virtual extern int ScratchCount
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// Glass and Hole positions come as separate read-only X and Y doubles, in both Pix and UM
        /// forms.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1610678276)]
        public virtual extern double XGlassPix
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        [global::System.Runtime.InteropServices.DispId(1610678277)]
        public virtual extern double YGlassPix
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        [global::System.Runtime.InteropServices.DispId(1610678278)]
        public virtual extern double XHolePix
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        [global::System.Runtime.InteropServices.DispId(1610678279)]
        public virtual extern double YHolePix
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        [global::System.Runtime.InteropServices.DispId(1610678280)]
        public virtual extern double XHoleUM
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        [global::System.Runtime.InteropServices.DispId(1610678281)]
        public virtual extern double YHoleUM
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        [global::System.Runtime.InteropServices.DispId(1610678282)]
        public virtual extern double HoleDiameterUM
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// Read-only double. Nothing in this declaration bounds its range.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1610678283)]
        public virtual extern double CoreSaturationPercent
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// The native integer is cast to the enum, so a returned 2 reads as ST_Profile3.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1610678284)]
        public virtual extern ScratchSensitivityType ScratchSensitivity
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// CladdingDirtSensitivity, CladdingChipSensitivity and FerruleDirtSensitivity are three
        /// independent read-only doubles.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1610678285)]
        public virtual extern double CladdingDirtSensitivity
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        [global::System.Runtime.InteropServices.DispId(1610678286)]
        public virtual extern double CladdingChipSensitivity
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        [global::System.Runtime.InteropServices.DispId(1610678287)]
        public virtual extern double FerruleDirtSensitivity
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// AcquisitionDevice, Microscope, FiberKind, Magnification and Sensor each return a BSTR.
        /// Every read converts a new managed string.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1610678288)]
        public virtual extern string AcquisitionDevice
        {
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        [global::System.Runtime.InteropServices.DispId(1610678289)]
        public virtual extern string Microscope
        {
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        [global::System.Runtime.InteropServices.DispId(1610678290)]
        public virtual extern string FiberKind
        {
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        [global::System.Runtime.InteropServices.DispId(1610678291)]
        public virtual extern string Magnification
        {
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        [global::System.Runtime.InteropServices.DispId(1610678292)]
        public virtual extern string Sensor
        {
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// FindScratches, FindDarkScratches and MaximumScratches are plain 32-bit ints. None of
        /// them is marshaled as a bool.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1610678293)]
        public virtual extern int FindScratches
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        [global::System.Runtime.InteropServices.DispId(1610678294)]
        public virtual extern int FindDarkScratches
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        [global::System.Runtime.InteropServices.DispId(1610678295)]
        public virtual extern int MaximumScratches
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        [global::System.Runtime.InteropServices.DispId(1610678296)]
        public virtual extern double CoreDiameterUM
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        [global::System.Runtime.InteropServices.DispId(1610678297)]
        public virtual extern double CladdingDiameterUM
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        [global::System.Runtime.InteropServices.DispId(1610678298)]
        public virtual extern double UMPerPixel
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        [global::System.Runtime.InteropServices.DispId(1610678299)]
        public virtual extern double ElapsedTimeSec
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        [global::System.Runtime.InteropServices.DispId(1610678300)]
        public virtual extern string TimeStamp
        {
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// DispId 1610743808 is 0x60020000, so the members from here on are numbered in a second
        /// range above the first block.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1610743808)]
        public virtual extern int GraphicOverlayCount
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// Returns a FiberLib.IGraphicOverlay for the given index. GraphicOverlayCount above is the
        /// matching count member.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern FiberLib.IGraphicOverlay get_GraphicOverlay(int Index);
        /// <summary>
        /// Returns an IImageVPA, the same interface type Exec takes as its summed image.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1610743810)]
        public virtual extern FiberLib.IImageVPA LabelImage
        {
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// FiberKind_2 returns the FiberKindType enum. The string FiberKind above is a separate
        /// member with its own DispId.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1610743811)]
        public virtual extern FiberKindType FiberKind_2
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// Passes and PassesDirt are read-write ints. Their setters take the value with In
        /// marshaling.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1610743812)]
        public virtual extern int Passes
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [param: global::System.Runtime.InteropServices.In()]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }
        [global::System.Runtime.InteropServices.DispId(1610743814)]
        public virtual extern int PassesDirt
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [param: global::System.Runtime.InteropServices.In()]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }
        /// <summary>
        /// This XMLSummary_2 property has no locale argument and is read-write, unlike
        /// get_XMLSummary(Locale) above.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1610743816)]
        public virtual extern string XMLSummary_2
        {
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }
        /// <summary>
        /// Failures is a read-write BSTR. The setter copies the managed string into a new BSTR for
        /// the call.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1610743818)]
        public virtual extern string Failures
        {
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }
        /// <summary>
        /// PushOverlayAux, ResetOverlaysAux, NumberOfOverlaysAux and get_OverlayAux form a second
        /// set of overlay members, apart from GraphicOverlayCount and get_GraphicOverlay. The
        /// overlay is passed in as an interface pointer.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void PushOverlayAux([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IGraphicOverlay Overlay);
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void ResetOverlaysAux();
        [global::System.Runtime.InteropServices.DispId(1610743822)]
        public virtual extern int NumberOfOverlaysAux
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get ;
        }
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern FiberLib.IGraphicOverlay get_OverlayAux(int Index);
    }

    /// <summary>
    /// Same Exec and Exec2 shape as InspectionCriteriaClass: one raw result, or a low-magnification
    /// result followed by a high-magnification result.
    /// </summary>
    [ComImport]
    [Guid("ED76F2BE-AC19-401C-86FD-3FB71D205E0A")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class InspectionZoneClass : IInspectionZone, InspectionZone
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void Exec([In, MarshalAs(UnmanagedType.Interface)] InspectionResult RawResult);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void Exec2([In, MarshalAs(UnmanagedType.Interface)] InspectionResult LowMagRawResult, [In, MarshalAs(UnmanagedType.Interface)] InspectionResult HighMagRawResult);
    }

    /// <summary>
    /// Create and Get are overloaded by arity, and each overload maps to its own native member.
    /// </summary>
    [ComImport]
    [Guid("477C2EF2-7AA9-4F66-8859-4DFBBAD9C95E")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class ProfileLineGraphicOverlayClass : IProfileLineGraphicOverlay, ProfileLineGraphicOverlay
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void Render([In, MarshalAs(UnmanagedType.Interface)] FiberLib.IPictureEx Picture, [In] int hdcDest);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void Create([In] double X1, [In] double Y1, [In] double X2, [In] double Y2);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void Get(ref double X1, ref double Y1, ref double X2, ref double Y2);

        /// <summary>
        /// C# picks the overload by argument count, so Create(1.0, 2.0) binds here and a
        /// four-double call binds to the point form above.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void Create([In] double TA, [In] double TB);

        /// <summary>
        /// CreateP and GetP are a separate pair taking the same TA and TB arguments as the
        /// two-value Create and Get.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void CreateP([In] double TA, [In] double TB);

        /// <summary>
        /// Fills TA and TB by pointer. Both variables must be assigned before the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void Get(ref double TA, ref double TB);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void GetP(ref double TA, ref double TB);

        /// <summary>
        /// W1/W2 marker pair. GetMarkers reads it back and PutMarkers writes it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void GetMarkers(ref double W1, ref double W2);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void PutMarkers([In] double W1, [In] double W2);
    }

    /// <summary>
    /// Declares only Create on the class. Other IScratch members are reached through that
    /// interface, whose declaration is not in this source.
    /// </summary>
    [ComImport]
    [Guid("8C04B79B-6B33-426B-A0B5-FF24B6FD0A13")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class ScratchClass : IScratch, Scratch
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void Create([In] double X1, [In] double Y1, [In] double X2, [In] double Y2);
    }

    /// <summary>
    /// Implements IScratchGraphicOverlay. Member order in this class does not set slots; the
    /// runtime maps each member to its interface counterpart.
    /// </summary>
    [ComImport]
    [Guid("3A4D1732-B754-4F04-9165-0320A3B28153")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class ScratchGraphicOverlayClass : IScratchGraphicOverlay, ScratchGraphicOverlay
    {
        /// <summary>
        /// Declared first here, but that does not change where the interface places Description.
        /// </summary>
        public extern virtual string Description { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void Render([In, MarshalAs(UnmanagedType.Interface)] FiberLib.IPictureEx Picture, [In] int hdcDest);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void Create([In] double X1, [In] double Y1, [In] double X2, [In] double Y2);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void Get(ref double X1, ref double Y1, ref double X2, ref double Y2);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void GetMarkers(ref double W1, ref double W2);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void PutMarkers([In] double W1, [In] double W2);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void GetSecondMarkers(ref double W1, ref double W2);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void PutSecondMarkers([In] double W1, [In] double W2);
    }

    /// <summary>
    /// Implements IStitchedGraphicOverlay. The Color, Description and BoundingBox members appear
    /// here alongside that interface's Render, GetToolTip and Create.
    /// </summary>
    [ComImport]
    [Guid("A840622C-042C-45BD-B54B-3F87F40AD66A")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class StitchInspectionResultsClass : IStitchedGraphicOverlay, StitchInspectionResults
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void Render([In, MarshalAs(UnmanagedType.Interface)] FiberLib.IPictureEx Picture, [In] int hdcDest);

        /// <summary>
        /// OLE_COLOR is a 32-bit unsigned colour value. ComAliasName only records the alias for
        /// tools, so the value marshals as a plain uint.
        /// </summary>
        [DispId(0x60010001), ComAliasName("stdole.OLE_COLOR")]
        public extern virtual uint Color { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: ComAliasName("stdole.OLE_COLOR")] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In, ComAliasName("stdole.OLE_COLOR")] set; }

        [DispId(0x60010003)]
        public extern virtual string Description { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// tagRECT comes back as a struct by value. Changing the copy a caller receives does not
        /// alter the overlay.
        /// </summary>
        [DispId(0x60020000)]
        public extern virtual FiberLib.tagRECT BoundingBox { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }

        /// <summary>
        /// Same contract as IStitchedGraphicOverlay.GetToolTip: Distance must be set before the
        /// call, and it is copied back afterwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public extern virtual string GetToolTip([In] int DestX, [In] int DestY, ref int Distance);

        /// <summary>
        /// Takes the source result first and the destination second, both as InspectionResult
        /// interface pointers.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public extern virtual void Create([In, MarshalAs(UnmanagedType.Interface)] InspectionResult pSource, [In, MarshalAs(UnmanagedType.Interface)] InspectionResult pDestination);
    }
}
