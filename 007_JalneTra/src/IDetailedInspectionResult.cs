/*
 * Declares COM interop views of a detailed inspection result: a read-only interface exposing the
 * raw result and zone results by index, a creatable coclass with the same members, and an extended
 * interface that adds a settable name, pass values, summary strings and a method taking a zone
 * result. Every member is marked InternalCall with runtime code type, so calls go through COM
 * interop to the underlying object rather than to managed bodies. Because the interfaces are
 * IUnknown-based, each member's vtable slot comes from its position in the declaration, so members
 * must not be reordered or removed.
 */
namespace JalneTra
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("D540E3CB-D320-42cf-B7C3-C36F3D9AC05F")]
    public interface IDetailedInspectionResult
    {
        /// <summary>
        /// Returns the zone result at an integer index as an interface pointer; being declared
        /// first, it takes the first slot after the three IUnknown methods.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SpecialName]
        [return: MarshalAs(UnmanagedType.Interface)]
        InspectionZoneResult get_InspectionZoneResult(int Index);

        /// <summary>
        /// The raw result the zones were evaluated from, and the number of zone results.
        /// Compile-only: their slots after get_InspectionZoneResult are assumed.
        /// </summary>
        InspectionResult InspectionResult { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        int NumberOfInspectionZoneResults { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
    }

    /// <summary>
    /// Creatable coclass (FCanCreate) with no generated class interface; its members are extern,
    /// and creating it with new activates the COM object registered under the class GUID.
    /// </summary>
    [Guid("35B83594-C759-4205-AC98-75E69691D1CC"), ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate), ComImport]
    public class DetailedInspectionResultClass : IDetailedInspectionResult, DetailedInspectionResult
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SpecialName]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern InspectionZoneResult get_InspectionZoneResult(int Index);

        public virtual extern InspectionResult InspectionResult { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        public virtual extern int NumberOfInspectionZoneResults { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
    }

    /// <summary>
    /// Unlike IDetailedInspectionResult, this interface places NumberOfInspectionZoneResults before
    /// get_InspectionZoneResult and makes InspectionResult settable, so its slot layout differs and
    /// the two interfaces cannot be used in place of each other.
    /// </summary>
    [ComImport, Guid("D7757869-07F7-4E66-8798-11D39B0B7CAA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDetailedInspectionResultEx
    {
        [DispId(1610678272)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(1610678274)]
        int Passes { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }
        /// <summary>
        /// Exposed to COM under the name XMLSummary; it takes a locale number and returns a
        /// read-only BSTR.
        /// </summary>
        [DispId(1610678276), IndexerName("XMLSummary")]
        string this[int Locale] { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(1610678277)]
        string FailuresSummary { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(1610678278)]
        int NumberOfInspectionZoneResults { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SpecialName]
        [return: MarshalAs(UnmanagedType.Interface)]
        InspectionZoneResult get_InspectionZoneResult(int Index);

        /// <summary>
        /// Takes a zone result marshaled as an interface pointer; like get_InspectionZoneResult, it
        /// carries no DispId.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void PushInspectionZoneResult([MarshalAs(UnmanagedType.Interface)] InspectionZoneResult pVal);

        [DispId(1610678281)]
        int PassesEpoxyRing { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }
        [DispId(1610678283)]
        int PassesCoreSaturation { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }
        /// <summary>
        /// Settable here, whereas IDetailedInspectionResult only exposes a getter; the value is
        /// passed in as an interface pointer.
        /// </summary>
        [DispId(1610678285)]
        InspectionResult InspectionResult { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }
    }
}
