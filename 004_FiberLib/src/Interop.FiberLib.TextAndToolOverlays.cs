/*
 * Declares early-bound COM interfaces for a structuring element, for text, tool and tooltip
 * overlays, and for a helper object. Each is IUnknown-based, so the runtime reaches every member
 * through a vtable slot fixed by declaration order under the matching Guid, and members must not
 * be reordered, inserted or removed. The three overlay interfaces extend IGraphicOverlay yet
 * redeclare Render first, because COM interop does not carry base-interface slots into a derived
 * interface's vtable. Pictures travel as IPictureEx together with a device-context handle passed
 * as int.
 */
namespace FiberLib
{
    using System.Runtime.InteropServices;
    using System;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// ComConversionLoss marks that some type-library information could not be expressed in C#,
    /// which is why the pointer parameters below appear as bare IntPtr.
    /// </summary>
    [ComImport, Guid("74198221-74F8-4EC8-AE06-65C96C59AD32"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComConversionLoss]
    public interface IStructuringElement
    {
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void AddElement([In] int X, [In] int Y);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void ResetElements();
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void Elements([In, ComAliasName("FiberLib.wireSElement*")] IntPtr Elements);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void Reflect();
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void Translate([In] int X, [In] int Y);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void GetExtent([In, Out] ref int Left, [In, Out] ref int Top, [In, Out] ref int Right, [In, Out] ref int Bottom);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void CreateDisk([In] double Radius);
        /// <summary>
        /// The same raw-pointer rule as Elements applies to both hBegin and hEnd: nothing about the
        /// range they delimit is checked on the managed side.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void BinaryElements([In] int lBit, [In, ComAliasName("FiberLib.wireSElement*")] IntPtr hBegin, [In, ComAliasName("FiberLib.wireSElement*")] IntPtr hEnd);
    }

    [ComImport, Guid("CF7E4F67-6089-4990-B05E-94E8D76F452B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITextGraphicOverlay : IGraphicOverlay
    {

        #region IGraphicOverlay Methods

        /// <summary>
        /// This redeclaration holds the first slot after IUnknown, matching IGraphicOverlay's
        /// layout. Without it, Create would land in Render's slot and calls would reach the wrong
        /// native method.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void Render([In, MarshalAs(UnmanagedType.Interface)] IPictureEx Picture, [In] int hdcDest);

        #endregion

        #region ITextGraphicOverlay Methods

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void Create([In, MarshalAs(UnmanagedType.BStr)] string Text, [In] double X, [In] double Y);

        #endregion
    }

    [ComImport, Guid("DA7215CE-BE2E-4D4D-BABD-3CE86A9257A1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IToolGraphicOverlay : IGraphicOverlay
    {
        #region IGraphicOverlay Methods

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void Render([In, MarshalAs(UnmanagedType.Interface)] IPictureEx Picture, [In] int hdcDest);

        #endregion

        #region IToolGraphicOverlay Properties

        /// <summary>
        /// Each property accessor takes its own vtable slot, getter before setter, in declaration
        /// order. The DispId values only matter to IDispatch callers, and this interface is
        /// IUnknown-only.
        /// </summary>
        [DispId(0x60010001), ComAliasName("stdole.OLE_COLOR")]
        uint Color { [MethodImplAttribute(MethodImplOptions.InternalCall)] [return: ComAliasName("stdole.OLE_COLOR")] get; [MethodImplAttribute(MethodImplOptions.InternalCall)] [param: In, ComAliasName("stdole.OLE_COLOR")] set; }

        [DispId(0x60010003)]
        string Description { [MethodImplAttribute(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImplAttribute(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x60020000)]
        int ShowPickPoints { [MethodImplAttribute(MethodImplOptions.InternalCall)] get; [MethodImplAttribute(MethodImplOptions.InternalCall)] [param: In] set; }

        #endregion

        #region IToolGraphicOverlay Methods

        /// <summary>
        /// Results come back through PickPoint and PickDistance rather than a return value, so pass
        /// initialised variables and read them after the call.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void QueryPick([In] int DestX, [In] int DestY, [In, Out] ref int PickPoint, [In, Out] ref int PickDistance);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void QueryCursor([In] int PickPoint, [In, Out] ref int Cursor);
        /// <summary>
        /// The three pick calls share one shape: a pick-point number plus the picture and device
        /// context. MovePick and EndPick also take the destination position.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void StartPick([In] int PickPoint, [In, MarshalAs(UnmanagedType.Interface)] IPictureEx Picture, [In] int hdcDest);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void MovePick([In] int PickPoint, [In, MarshalAs(UnmanagedType.Interface)] IPictureEx Picture, [In] int hdcDest, [In] int DestX, [In] int DestY);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void EndPick([In] int PickPoint, [In, MarshalAs(UnmanagedType.Interface)] IPictureEx Picture, [In] int hdcDest, [In] int DestX, [In] int DestY);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void HitTest([In] int DestX, [In] int DestY, [In] int lDestWidth, [In] int DestHeight);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void Translate([In] double dX, [In] double dY);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void GetBoundingBox([In, Out] ref double Left, [In, Out] ref double Top, [In, Out] ref double Right, [In, Out] ref double Bottom);

        #endregion
    }

    [ComImport, Guid("EE70AC83-43E7-4CD6-BBC5-9B0FC2BBF016"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IToolTipGraphicOverlay : IGraphicOverlay
    {
        #region IGraphicOverlay Methods

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void Render([In, MarshalAs(UnmanagedType.Interface)] IPictureEx Picture, [In] int hdcDest);

        #endregion

        #region IToolTipGraphicOverlay Properties

        [DispId(0x60010001), ComAliasName("stdole.OLE_COLOR")]
        uint Color { [MethodImplAttribute(MethodImplOptions.InternalCall)] [return: ComAliasName("stdole.OLE_COLOR")] get; [MethodImplAttribute(MethodImplOptions.InternalCall)] [param: In, ComAliasName("stdole.OLE_COLOR")] set; }

        [DispId(0x60010003)]
        string Description { [MethodImplAttribute(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImplAttribute(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// This is a get-only property, so it occupies a single slot. It returns a 16-byte tagRECT
        /// by value.
        /// </summary>
        [DispId(0x60020000)]
        tagRECT BoundingBox { [MethodImplAttribute(MethodImplOptions.InternalCall)] get; }

        #endregion

        #region IToolTipGraphicOverlay Methods

        /// <summary>
        /// The returned BSTR is converted to a managed string and the native copy is freed by the
        /// marshaller. Distance is both sent and written back.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetToolTip([In] int DestX, [In] int DestY, [In, Out] ref int Distance);

        #endregion
    }

    [ComImport, Guid("7BC93A81-73D2-46B7-A7D7-88E12AF76EB0"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVBHelper
    {
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void CopyLogoToClipboard();
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        int BrowseForFolder([In] int Owner, [In, MarshalAs(UnmanagedType.BStr)] string Message, [In] int NewFolder);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IStream CreateInputStream([In, MarshalAs(UnmanagedType.BStr)] string FileName);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IStream CreateOutputStream([In, MarshalAs(UnmanagedType.BStr)] string FileName);
    }
}
