/*
 * Declares a COM helper that locates the glass in an image, returning its center and radius
 * through ref parameters, and builds a scratch-view image from one image into a second image
 * object.
 */
namespace JalneTra
{
    using FiberLib;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("ED5F72A6-DCA0-4f7c-B66C-FCEDFD442D03"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
    public interface IInspectFiberHelper
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void LocateGlass([MarshalAs(UnmanagedType.Interface)] IImageVPA Image, ref double XCenter, ref double YCenter, ref double Radius);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void CreateScratchViewImage([MarshalAs(UnmanagedType.Interface)] IImageVPA Image, [MarshalAs(UnmanagedType.Interface)] IImageVPAExPlus ScratchView);
    }
}
