/*
 * Declares the COM stream persistence interface, through which an object loads its state from an
 * IStream, saves it, reports changes with IsDirty, or starts fresh with InitNew.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace EVTARA.FIT.FiberChek.Utils
{
    [ComImport,
        ComVisible(true),
        Guid("7FD52380-4E07-101B-AE2D-08002B2EC713"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPersistStreamInit
    {
        void GetClassID([In, Out] ref Guid pClassID);

        /// <summary>
        /// PreserveSig methods return the raw HRESULT as an int instead of throwing, so callers
        /// must check it.
        /// </summary>
        [PreserveSig]
        int IsDirty();

        [PreserveSig]
        int Load([In, MarshalAs(UnmanagedType.Interface)] IStream pstm);

        [PreserveSig]
        int Save([In, MarshalAs(UnmanagedType.Interface)] IStream pstm, [In, MarshalAs(UnmanagedType.Bool)] bool fClearDirty);

        void GetSizeMax([Out, MarshalAs(UnmanagedType.LPArray)] long pcbSize);

        [PreserveSig]
        int InitNew();
    }
}
