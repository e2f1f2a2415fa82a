/*
 * Declares a COM interface extending FiberLib.IPersist. It redeclares GetClassID first to keep its
 * slot, then adds SaveCSV.
 */
namespace JalneTra
{
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    
    
    [Guid("005CA358-75FE-47E4-A84A-77FEB09089CF")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport()]
    public interface IPersistCSV : FiberLib.IPersist
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void GetClassID(out System.Guid pClassID);
        
        /// <summary>
        /// A ref string marshals as an in/out BSTR. The caller's string goes in, and whatever the
        /// native side stores comes back in the same variable.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SaveCSV(int Locale, [MarshalAs(UnmanagedType.BStr)] ref string bstrCSV);
    }
}
