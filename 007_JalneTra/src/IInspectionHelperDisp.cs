/*
 * Declares a dual, dispatchable COM interface that loads from a file name and initializes an image
 * view passed as a raw IUnknown; DispIds 1 and 2 identify the two calls for late binding.
 */
namespace JalneTra
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual), Guid("8BF1EC4B-3DAA-4E14-9357-785438347E01")]
    public interface IInspectionHelperDisp
    {
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Load([MarshalAs(UnmanagedType.BStr)] string FileName);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)]
        void InitializeImageView([In, MarshalAs(UnmanagedType.IUnknown)] object ImageView);
    }
}
