/*
 * Declares a COM interface, found by its GUID and called through IUnknown vtable slots, for an
 * overlay that draws inspection results onto a FiberLib picture and exposes a color, a description
 * and three integer display settings. The runtime binds each member to a vtable slot in
 * declaration order, so members must not be reordered, inserted or removed.
 */
namespace JalneTra
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("3750511F-2E43-467B-932C-8AE0B12BFF98"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInspectionResultGraphicOverlay : FiberLib.IGraphicOverlay
    {
        /// <summary>
        /// hdcDest carries the target device context handle as a 32-bit int rather than an IntPtr.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Render([MarshalAs(UnmanagedType.Interface)] FiberLib.IPictureEx Picture, int hdcDest);
        [ComAliasName("stdole.OLE_COLOR")]
        [DispId(0x60010001)]
        uint Color { [MethodImpl(MethodImplOptions.InternalCall)][return: ComAliasName("stdole.OLE_COLOR")] get; [MethodImpl(MethodImplOptions.InternalCall)][param: In][param: ComAliasName("stdole.OLE_COLOR")] set; }
        [DispId(0x60010003)]
        string Description { [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)][param: In][param: MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(0x60020000)]
        int HighlightFailures { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)][param: In] set; }
        [DispId(0x60020002)]
        int ShowRings { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)][param: In] set; }
        [DispId(0x60020004)]
        int RenderRastersOnly { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)][param: In] set; }
    }
}
