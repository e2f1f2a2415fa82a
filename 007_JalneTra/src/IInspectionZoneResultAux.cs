/*
 * Declares a managed view of a COM interface whose read-only properties report one inspection
 * zone's counts, sizes, centre position and an XML summary. No getter has a managed body; the
 * runtime forwards each call to the native object, so a caller casts a COM object to this type and
 * may then read properties in any order.
 */
namespace JalneTra
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Casting a COM object to this interface makes the runtime call QueryInterface with this GUID,
    /// and the cast throws InvalidCastException if the object does not support it. Because the
    /// interface is IUnknown-based, calls bind to vtable slots in declaration order, so members
    /// must not be reordered, inserted or removed.
    /// </summary>
    [Guid("BA414174-0CD1-4D95-B104-9FCA8E78211E")]
    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInspectionZoneResultAux : IInspectionZoneResult
    {
        
        [DispId(0x60010000)]
        string Name
        {
            // The native getter returns a BSTR, which the marshaller turns into a managed string
            // and then frees.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        [DispId(0x60010001)]
        int Passes
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60010002)]
        int PassesDirt
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60010003)]
        int PassesChips
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60010004)]
        int PassesScratches
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60010005)]
        int PassesDefects
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60010006)]
        double InnerDiameterUM
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60010007)]
        double OuterDiameterUM
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// In C# this reads as result[locale]; IndexerName makes other .NET languages see a
        /// property named XMLSummary that takes the locale as its argument.
        /// </summary>
        [IndexerName("XMLSummary")]
        [DispId(0x60010008)]
        string this[int Locale]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// The DispId values switch to a second numbering block here, but with vtable binding they
        /// do not decide which getter runs; slot position does.
        /// </summary>
        [DispId(0x60020000)]
        CenterType Center
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// The uint carries an OLE_COLOR value exactly as the native side returns it.
        /// </summary>
        [DispId(0x60020001)]
        [ComAliasName("stdole.OLE_COLOR")]
        uint OuterDiameterColor
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: ComAliasName("stdole.OLE_COLOR")]
            get;
        }
        
        [DispId(0x60020002)]
        double XCenterPix
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60020003)]
        double YCenterPix
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60020004)]
        double InnerRadiusPix
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60020005)]
        double OuterRadiusPix
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60020006)]
        int DirtParticleCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60020007)]
        double DirtParticleAreaUM2
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60020008)]
        int ChipParticleCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60020009)]
        double ChipParticleAreaUM2
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x6002000a)]
        int ScratchCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x6002000b)]
        int DefectParticleCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// As the last declared member this getter holds the final vtable slot, so any new member
        /// belongs after it.
        /// </summary>
        [DispId(0x6002000c)]
        double DefectParticleAreaUM2
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }
}
