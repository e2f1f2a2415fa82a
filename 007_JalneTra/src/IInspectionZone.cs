/*
 * Declares a COM interface through which an inspection zone is run against raw InspectionResult
 * objects, one at a time or as a magnification pair.
 */
namespace JalneTra
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("40754747-0E6A-435E-A21C-071A2A414F09"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInspectionZone
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Exec([MarshalAs(UnmanagedType.Interface)] InspectionResult RawResult);
        /// <summary>
        /// The low-magnification result must come first, then the high-magnification one.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Exec2([MarshalAs(UnmanagedType.Interface)] InspectionResult LowMagRawResult, [MarshalAs(UnmanagedType.Interface)] InspectionResult HighMagRawResult);
    }
}
