/*
 * Declares the COM interface for a particle record, extending IParticle. The IParticle members
 * come first, redeclared with new, because interop builds the vtable only from this declaration.
 * The interface's own members follow: Label, MinRadiusHoleUM and MaxRadiusHoleUM are read-only.
 * Unknown, Passes and Description each pair a getter and a setter in adjacent slots.
 */
namespace JalneTra
{
    
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    
    
    /// <summary>
    /// This IID is what a cast from the wrapper object requests via QueryInterface. A mismatch
    /// makes the cast fail.
    /// </summary>
    [Guid("27498AE4-ACA4-4C31-BACB-988F8CD51517")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport()]
    public interface IParticleAux : JalneTra.IParticle
    {
        
        [DispId(0x60010000)]
        new double MinRadiusUM
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60010001)]
        new double MaxRadiusUM
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60010002)]
        new JalneTra.ParticleKindType ParticleKind
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60010003)]
        new double DiameterUM
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60010004)]
        new double AreaUM2
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60010005)]
        new double XCentroidUM
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60010006)]
        new double YCentroidUM
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60010007)]
        new double Contrast
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// IndexerName compiles this indexer as a property called XMLSummary that takes the Locale
        /// argument. The native BSTR result becomes a managed string.
        /// </summary>
        [DispId(0x60010008)]
        [IndexerName("XMLSummary")]
        new string this[int Locale]
        {
            [return : MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Label is declared as a 16-bit unsigned value. Its width must match the native signature,
        /// or the returned value is read with the wrong size.
        /// </summary>
        [DispId(0x60020000)]
        ushort Label
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60020001)]
        double MinRadiusHoleUM
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60020002)]
        double MaxRadiusHoleUM
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Marshaled as a raw IUnknown pointer in both directions. The setter accepts any COM
        /// object, or a managed object exposed through its COM-callable wrapper. The getter returns
        /// an object the caller must cast to a known interface before use.
        /// </summary>
        [DispId(0x60020003)]
        object Unknown
        {
            [return : MarshalAs(UnmanagedType.IUnknown)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [param: In()]
            [param: MarshalAs(UnmanagedType.IUnknown)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
        
        /// <summary>
        /// Unlike the read-only Passes elsewhere, this one has a setter, so managed code can
        /// overwrite the particle's stored value.
        /// </summary>
        [DispId(0x60020005)]
        int Passes
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [param: In()]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
        
        /// <summary>
        /// Description crosses as a BSTR both ways. The setter passes the managed string in, and
        /// the getter returns a fresh managed string.
        /// </summary>
        [DispId(0x60020007)]
        string Description
        {
            [return : MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
    }
}
