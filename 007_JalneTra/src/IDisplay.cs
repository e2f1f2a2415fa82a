/*
 * Declares two IUnknown-based COM interfaces: one that receives a picture, refreshes, and takes
 * overlays through PushOverlay and ResetOverlays, and one that exposes a settable reference to
 * such a display.
 */
namespace JalneTra
{
    using FiberLib;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("CCEF25C6-950C-47ae-8E19-61EE86B9AB46"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDisplay
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void PutPicture([MarshalAs(UnmanagedType.Interface)] IPictureEx Picture);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void DisplayRefresh();
        /// <summary>
        /// PushOverlay and ResetOverlays follow PutPicture and DisplayRefresh in slot order, so any
        /// new member belongs after ResetOverlays.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void PushOverlay([MarshalAs(UnmanagedType.Interface)] IGraphicOverlay Overlay);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ResetOverlays();
    }

    [Guid("65106121-E9A2-4e4d-B41E-BD8D99A91AA5"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
    public interface IDisplayProperty
    {
        /// <summary>
        /// Lets another component hold and swap the IDisplay it works with; get and set both
        /// marshal it as an interface pointer.
        /// </summary>
        [DispId(1610678272)]
        IDisplay Display { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }
    }
}
