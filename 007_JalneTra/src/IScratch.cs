/*
 * Declares a COM interface whose only method beyond IUnknown is Create, which takes two points as
 * four doubles.
 */
namespace JalneTra
{
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    
    [Guid("E083CD5A-C966-4E25-913C-B1A716C1857E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport()]
    public interface IScratch
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Create(double X1, double Y1, double X2, double Y2);
    }
}
