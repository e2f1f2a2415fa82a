/*
 * Declares the OLE stream, bind context, moniker enumerator and advise sink interfaces, and the
 * handle unions that FiberLib's own signatures name. Each interface is IUnknown-based, so the
 * runtime reaches a method by its position in the declaration, not by its name; reordering or
 * removing a member shifts every later call into the wrong slot. Each union puts all of its fields
 * at offset 0, so writing one field overwrites the others, and only the enclosing structure tells
 * which field holds the value.
 */
namespace FiberLib {
    using System;
    using System.Runtime.InteropServices;

    // The OLE types that the type library import brings into this namespace because the
    // FiberLib interfaces name them (streams, monikers, advise sinks and the wire unions of
    // the structs in Intop.FiberLibInterop.cs). IIDs and slot orders are those of objidl.idl.

    [ComImport]
    [Guid("0C733A30-2A1C-11CE-ADE5-00AA0044773D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISequentialStream {
        /// <summary>
        /// pv is marshaled as a reference to one byte, and cb tells the object how many bytes to
        /// transfer; pcbRead receives the count actually read, which can be less than cb at the end
        /// of the stream.
        /// </summary>
        void RemoteRead(out byte pv, uint cb, out uint pcbRead);
        void RemoteWrite([In] ref byte pv, uint cb, out uint pcbWritten);
    }

    [ComImport]
    [Guid("0000000C-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IStream : ISequentialStream {
        /// <summary>
        /// COM interop interfaces take no vtable slots from a base interface, so IStream repeats
        /// the two ISequentialStream methods first, with new, to keep the methods after them in
        /// their slots.
        /// </summary>
        new void RemoteRead(out byte pv, uint cb, out uint pcbRead);
        new void RemoteWrite([In] ref byte pv, uint cb, out uint pcbWritten);
        /// <summary>
        /// dwOrigin is a STREAM_SEEK value (0 from the start, 1 from the current position, 2 from
        /// the end), and plibNewPosition receives the position after the move.
        /// </summary>
        void RemoteSeek(_LARGE_INTEGER dlibMove, uint dwOrigin, out _ULARGE_INTEGER plibNewPosition);
        void SetSize(_ULARGE_INTEGER libNewSize);
        void RemoteCopyTo([In, MarshalAs(UnmanagedType.Interface)] IStream pstm, _ULARGE_INTEGER cb, out _ULARGE_INTEGER pcbRead, out _ULARGE_INTEGER pcbWritten);
        void Commit(uint grfCommitFlags);
        void Revert();
        void LockRegion(_ULARGE_INTEGER libOffset, _ULARGE_INTEGER cb, uint dwLockType);
        void UnlockRegion(_ULARGE_INTEGER libOffset, _ULARGE_INTEGER cb, uint dwLockType);
        void Stat(out tagSTATSTG pstatstg, uint grfStatFlag);
        void Clone([MarshalAs(UnmanagedType.Interface)] out IStream ppstm);
    }

    [ComImport]
    [Guid("0000000E-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBindCtx {
        void RegisterObjectBound([In, MarshalAs(UnmanagedType.IUnknown)] object punk);
        void RevokeObjectBound([In, MarshalAs(UnmanagedType.IUnknown)] object punk);
        void ReleaseBoundObjects();
        /// <summary>
        /// Setting passes the options in only, while getting passes them in and out, so the
        /// caller's structure, with its size field set, is read and then filled.
        /// </summary>
        void RemoteSetBindOptions([In] ref tagBIND_OPTS2 pbindopts);
        void RemoteGetBindOptions([In, Out] ref tagBIND_OPTS2 pbindopts);
        void GetRunningObjectTable([MarshalAs(UnmanagedType.IUnknown)] out object pprot);
        void RegisterObjectParam([In, MarshalAs(UnmanagedType.LPWStr)] string pszKey, [In, MarshalAs(UnmanagedType.IUnknown)] object punk);
        void GetObjectParam([In, MarshalAs(UnmanagedType.LPWStr)] string pszKey, [MarshalAs(UnmanagedType.IUnknown)] out object ppunk);
        void EnumObjectParam([MarshalAs(UnmanagedType.IUnknown)] out object ppenum);
        void RevokeObjectParam([In, MarshalAs(UnmanagedType.LPWStr)] string pszKey);
    }

    [ComImport]
    [Guid("00000102-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumMoniker {
        /// <summary>
        /// rgelt is a single interface pointer, so each call can hand back one moniker;
        /// pceltFetched reports how many were returned.
        /// </summary>
        void RemoteNext(uint celt, [MarshalAs(UnmanagedType.Interface)] out IMoniker rgelt, out uint pceltFetched);
        void Skip(uint celt);
        void Reset();
        void Clone([MarshalAs(UnmanagedType.Interface)] out IEnumMoniker ppenum);
    }

    [ComImport]
    [Guid("0000010F-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAdviseSink {
        /// <summary>
        /// Both structures are passed by reference and marked in only, so the sink reads the format
        /// and medium but changes neither.
        /// </summary>
        void RemoteOnDataChange([In] ref tagFORMATETC pFormatetc, [In] ref _userSTGMEDIUM pStgmed);
        void RemoteOnViewChange(uint dwAspect, int lindex);
        void RemoteOnRename([In, MarshalAs(UnmanagedType.Interface)] IMoniker pmk);
        void RemoteOnSave();
        void RemoteOnClose();
    }

    /// <summary>userCLIPFORMAT.u: a clipboard format number or the name of a registered format.</summary>
    [StructLayout(LayoutKind.Explicit, Pack = 4)]
    public struct __MIDL_IWinTypes_0001 {
        /// <summary>
        /// The two fields overlap: a number written to dwValue occupies the low 4 bytes that
        /// pwszName reads as a pointer.
        /// </summary>
        [FieldOffset(0)] public uint dwValue;
        [FieldOffset(0)] public IntPtr pwszName;
    }

    /// <summary>userHGLOBAL.u.</summary>
    [StructLayout(LayoutKind.Explicit, Pack = 8)]
    public struct __MIDL_IWinTypes_0003 {
        /// <summary>
        /// Pack 8 lets the 64-bit field align, and the union is 8 bytes long. Writing 0x1234 to
        /// hInproc sets only the low 4 bytes, so hInproc64 reads 0x1234 only when its upper 4 bytes
        /// were already zero.
        /// </summary>
        [FieldOffset(0)] public int hInproc;
        [FieldOffset(0)] public IntPtr hRemote;
        [FieldOffset(0)] public long hInproc64;
    }

    /// <summary>userHMETAFILE.u.</summary>
    [StructLayout(LayoutKind.Explicit, Pack = 8)]
    public struct __MIDL_IWinTypes_0004 {
        [FieldOffset(0)] public int hInproc;
        [FieldOffset(0)] public IntPtr hRemote;
        [FieldOffset(0)] public long hInproc64;
    }

    /// <summary>userHMETAFILEPICT.u.</summary>
    [StructLayout(LayoutKind.Explicit, Pack = 8)]
    public struct __MIDL_IWinTypes_0005 {
        [FieldOffset(0)] public int hInproc;
        [FieldOffset(0)] public IntPtr hRemote;
        [FieldOffset(0)] public long hInproc64;
    }

    /// <summary>userHENHMETAFILE.u.</summary>
    [StructLayout(LayoutKind.Explicit, Pack = 8)]
    public struct __MIDL_IWinTypes_0006 {
        [FieldOffset(0)] public int hInproc;
        [FieldOffset(0)] public IntPtr hRemote;
        [FieldOffset(0)] public long hInproc64;
    }

    /// <summary>userHBITMAP.u.</summary>
    [StructLayout(LayoutKind.Explicit, Pack = 8)]
    public struct __MIDL_IWinTypes_0007 {
        [FieldOffset(0)] public int hInproc;
        [FieldOffset(0)] public IntPtr hRemote;
        [FieldOffset(0)] public long hInproc64;
    }

    /// <summary>userHPALETTE.u.</summary>
    [StructLayout(LayoutKind.Explicit, Pack = 8)]
    public struct __MIDL_IWinTypes_0008 {
        [FieldOffset(0)] public int hInproc;
        [FieldOffset(0)] public IntPtr hRemote;
        [FieldOffset(0)] public long hInproc64;
    }

    /// <summary>STGMEDIUM's handle union (tagSTGMEDIUM.__MIDL_0001).</summary>
    [StructLayout(LayoutKind.Explicit, Pack = 4)]
    public struct __MIDL_IAdviseSink_0001 {
        /// <summary>
        /// All seven fields are pointer-sized and overlap, so the union is 4 bytes in a 32-bit
        /// process and 8 in a 64-bit one; the medium's type field decides which member holds the
        /// handle.
        /// </summary>
        [FieldOffset(0)] public IntPtr hBitmap;
        [FieldOffset(0)] public IntPtr hMetaFilePict;
        [FieldOffset(0)] public IntPtr hEnhMetaFile;
        [FieldOffset(0)] public IntPtr hGlobal;
        [FieldOffset(0)] public IntPtr lpszFileName;
        [FieldOffset(0)] public IntPtr pstm;
        [FieldOffset(0)] public IntPtr pstg;
    }

    /// <summary>_GDI_OBJECT.u.</summary>
    [StructLayout(LayoutKind.Explicit, Pack = 4)]
    public struct __MIDL_IAdviseSink_0002 {
        [FieldOffset(0)] public IntPtr hBitmap;
        [FieldOffset(0)] public IntPtr hPalette;
        [FieldOffset(0)] public IntPtr hGeneric;
    }

    /// <summary>_STGMEDIUM_UNION.u.</summary>
    [StructLayout(LayoutKind.Explicit, Pack = 4)]
    public struct __MIDL_IAdviseSink_0003 {
        [FieldOffset(0)] public IntPtr hMetaFilePict;
        [FieldOffset(0)] public IntPtr hHEnhMetaFile;
        [FieldOffset(0)] public IntPtr hGdiHandle;
        [FieldOffset(0)] public IntPtr hGlobal;
        [FieldOffset(0)] public IntPtr lpszFileName;
        [FieldOffset(0)] public IntPtr pstm;
        [FieldOffset(0)] public IntPtr pstg;
    }
}
