/*
 * Declares COM interfaces for inspection criteria that run against raw inspection results, either
 * a single result or a low- and high-magnification pair. The Aux interface extends the base with a
 * name, a detailed result, indexed inspection zones with a count and an active index, epoxy ring
 * gap and core saturation limits, a pass value and an opaque IUnknown slot.
 */
namespace JalneTra
{
    using FiberLib;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("EAFF6165-50CB-4256-9B1C-84168DB34B3C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInspectionCriteria
    {
        /// <summary>
        /// Single-result run; Exec2 takes the low-magnification result first, then the high one.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Exec([MarshalAs(UnmanagedType.Interface)] InspectionResult RawResult);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Exec2([MarshalAs(UnmanagedType.Interface)] InspectionResult LowMagRawResult, [MarshalAs(UnmanagedType.Interface)] InspectionResult HighMagRawResult);
    }
    [ComImport, Guid("B4E28B11-2BB8-4311-8A0C-8B16B7FEF25A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInspectionCriteriaAux : IInspectionCriteria
    {
        [DispId(1610678272)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// Exec and Exec2 are declared again with the base signatures; these hide the inherited
        /// members, so calls through an IInspectionCriteriaAux reference bind here, in this
        /// interface's slot order after Name.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Exec([MarshalAs(UnmanagedType.Interface)] InspectionResult RawResult);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Exec2([MarshalAs(UnmanagedType.Interface)] InspectionResult LowMagRawResult, [MarshalAs(UnmanagedType.Interface)] InspectionResult HighMagRawResult);
        [DispId(1610678276)]
        DetailedInspectionResult DetailedInspectionResult { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(1610678277)]
        int NumberOfInspectionZones { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set; }
        /// <summary>
        /// Exposed to COM as InspectionZone and indexed by an int; the setter marshals the zone in
        /// as an interface pointer.
        /// </summary>
        [IndexerName("InspectionZone"), DispId(1610678279)]
        InspectionZone this[int Index] { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }
        /// <summary>
        /// Double-valued limits whose names carry the units, micrometres and percent respectively.
        /// </summary>
        [DispId(1610678281)]
        double MaximumEpoxyRingGapUM { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set; }
        [DispId(1610678283)]
        double MaximumCoreSaturationPercent { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set; }
        /// <summary>
        /// Getter only, unlike Passes on IDetailedInspectionResultEx, which can also be set.
        /// </summary>
        [DispId(1610743808)]
        int Passes { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
        /// <summary>
        /// Holds any COM object as a raw IUnknown, marshaled in both directions without a specific
        /// interface.
        /// </summary>
        [DispId(1610743809)]
        object Unknown { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.IUnknown)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In, MarshalAs(UnmanagedType.IUnknown)] set; }
        [DispId(1610743811)]
        int ActiveInspectionZone { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }
    }
}
