/*
 * Declares a COM interface extending FiberLib.ILineGraphicOverlay. Every member is redeclared with
 * new so the vtable order matches the native layout. Create and Get are overloaded in C#, but each
 * overload sits in its own slot. Which native method runs therefore depends on declaration
 * position, and reordering overloads would swap their targets.
 */
namespace JalneTra
{
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    
    [Guid("035AE710-FF44-4EB6-B1FA-576557F5D11E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport()]
    public interface IProfileLineGraphicOverlay : FiberLib.ILineGraphicOverlay
    {
        /// <summary>
        /// Picture crosses as an interface pointer, and the target drawing surface is passed as an
        /// int.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void Render([MarshalAs(UnmanagedType.Interface)] FiberLib.IPictureEx Picture, int hdcDest);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void Create(double X1, double Y1, double X2, double Y2);
        
        /// <summary>
        /// The four ref doubles are copied in and back out, so callers must initialize them before
        /// the call even though only the results matter.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void Get(ref double X1, ref double Y1, ref double X2, ref double Y2);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void Create(double TA, double TB);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void CreateP(double TA, double TB);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void Get(ref double TA, ref double TB);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void GetP(ref double TA, ref double TB);
        
        /// <summary>
        /// PutMarkers writes two doubles and GetMarkers reads two back through ref. Both are plain
        /// slot calls with no managed-side validation.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void GetMarkers(ref double W1, ref double W2);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void PutMarkers(double W1, double W2);
    }
}
