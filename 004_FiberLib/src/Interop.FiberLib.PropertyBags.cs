namespace FiberLib
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    // Automation (VB) interfaces of FiberLib objects that the inspection programs use but the decompiled
    // interop lost. Compile-only: their IIDs are not in the repo, so the GUIDs below are placeholders and
    // a cast of a live COM object to them yields null.

    /// <summary>
    /// Named values stored with an image or a FiberChek 2 profile.
    /// </summary>
    [ComImport]
    [Guid("6B1D4F2E-1C55-4C7B-9E0A-3A4F3E6C2A01")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPropertyBag
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Write([MarshalAs(UnmanagedType.BStr)] string Name, [MarshalAs(UnmanagedType.Struct)] ref object Value);
    }

    /// <summary>
    /// The property bag as seen from VB: Read reports whether the name exists.
    /// </summary>
    [ComImport]
    [Guid("6B1D4F2E-1C55-4C7B-9E0A-3A4F3E6C2A02")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPropertyBagVB
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool Read([MarshalAs(UnmanagedType.BStr)] string Name, [MarshalAs(UnmanagedType.Struct)] out object Value);

        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Write([MarshalAs(UnmanagedType.BStr)] string Name, [MarshalAs(UnmanagedType.Struct)] ref object Value);
    }

    /// <summary>
    /// The tEXt chunks of a PNG image as strings.
    /// </summary>
    [ComImport]
    [Guid("6B1D4F2E-1C55-4C7B-9E0A-3A4F3E6C2A03")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPortableNetworkGraphicVB
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void GettEXtVB(int Index, [MarshalAs(UnmanagedType.BStr)] ref string Keyword, [MarshalAs(UnmanagedType.BStr)] ref string Text);
    }
}
