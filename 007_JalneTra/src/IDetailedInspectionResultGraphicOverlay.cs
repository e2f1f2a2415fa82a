/*
 * Declares an IUnknown-based COM overlay interface, derived from IGraphicOverlay, that renders
 * onto a picture and a device context and holds a color, a description, two further overlays named
 * PreDraw and PostDraw, and a raster-only setting.
 */
namespace JalneTra
{
    using FiberLib;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("CCF37708-ED2A-4efd-9D93-964B038B2D75")]
    public interface IDetailedInspectionResultGraphicOverlay : IGraphicOverlay
    {
        /// <summary>
        /// The destination device context handle is passed as a 32-bit int rather than an IntPtr.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Render([MarshalAs(UnmanagedType.Interface)] IPictureEx Picture, int hdcDest);
        /// <summary>
        /// The color travels as an unsigned 32-bit value carrying the stdole OLE_COLOR alias in
        /// both directions.
        /// </summary>
        [DispId(1610678273), ComAliasName("stdole.OLE_COLOR")]
        uint Color { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: ComAliasName("stdole.OLE_COLOR")] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In, ComAliasName("stdole.OLE_COLOR")] set; }
        [DispId(1610678275)]
        string Description { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// PreDraw and PostDraw each hold another FiberLib IGraphicOverlay, passed and returned as
        /// interface pointers, so overlays can reference other overlays.
        /// </summary>
        [DispId(1610743808)]
        FiberLib.IGraphicOverlay PreDraw { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }
        [DispId(1610743810)]
        FiberLib.IGraphicOverlay PostDraw { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }
        /// <summary>
        /// Marshaled as a plain 32-bit int with no boolean conversion.
        /// </summary>
        [DispId(1610743812)]
        int RenderRastersOnly { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }
    }
}
