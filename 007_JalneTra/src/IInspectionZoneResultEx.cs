/*
 * Declares a COM interface through which managed code reads and writes a per-zone inspection
 * result held by a native object. Calls go through vtable slots, and COM interop builds those
 * slots only from members declared on this interface, in declaration order. That is why each
 * member is redeclared here with new. The order is: read-only properties, then write-only
 * counterparts with a _2 suffix, then BuildOverlay, then more read-only counts and sums. Callers
 * get an instance by casting a runtime-callable wrapper to this interface, which makes the runtime
 * call QueryInterface with the Guid below.
 */
namespace JalneTra
{
    
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    
    
    /// <summary>
    /// This is the IID that QueryInterface asks for. It must match the native interface exactly, or
    /// the cast to this interface throws InvalidCastException.
    /// </summary>
    [Guid("45368226-E133-4F73-9E1B-D9ADD9930F57")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport()]
    public interface IInspectionZoneResultEx : IInspectionZoneResultAux
    {
        
        /// <summary>
        /// On an IUnknown-only interface, DispId values are metadata only. The call reaches the
        /// native method through the vtable slot fixed by declaration order, so inserting, removing
        /// or reordering any member shifts every slot after it.
        /// </summary>
        [DispId(0x60010000)]
        new string Name
        {
            // The native getter returns a BSTR. The marshaler turns it into a managed string and
            // frees the BSTR, so the caller owns nothing unmanaged.
            [return : MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Passes and the four PassesX getters are plain 32-bit ints read straight from the native
        /// object. Nothing on the managed side interprets them.
        /// </summary>
        [DispId(0x60010001)]
        new int Passes
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60010002)]
        new int PassesDirt
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60010003)]
        new int PassesChips
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60010004)]
        new int PassesScratches
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60010005)]
        new int PassesDefects
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60010006)]
        new double InnerDiameterUM
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60010007)]
        new double OuterDiameterUM
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// C# exposes this as an indexer, read as result[locale], but IndexerName compiles it as a
        /// parameterized property called XMLSummary. The int Locale passes through unchanged and a
        /// BSTR comes back.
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
        /// CenterType is an enum, so it crosses the boundary as its underlying integer. A value the
        /// enum does not name still arrives unchanged.
        /// </summary>
        [DispId(0x60020000)]
        new JalneTra.CenterType Center
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// ComAliasName only records the OLE_COLOR alias for type-library tools. The value itself
        /// crosses as a raw 32-bit unsigned int with no colour conversion.
        /// </summary>
        [DispId(0x60020001)]
        [ComAliasName("stdole.OLE_COLOR")]
        new uint OuterDiameterColor
        {
            [return : ComAliasName("stdole.OLE_COLOR")]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60020002)]
        new double XCenterPix
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60020003)]
        new double YCenterPix
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60020004)]
        new double InnerRadiusPix
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60020005)]
        new double OuterRadiusPix
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60020006)]
        new int DirtParticleCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60020007)]
        new double DirtParticleAreaUM2
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60020008)]
        new int ChipParticleCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60020009)]
        new double ChipParticleAreaUM2
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x6002000A)]
        new int ScratchCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x6002000B)]
        new int DefectParticleCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x6002000C)]
        new double DefectParticleAreaUM2
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// A C# property keeps its getter and setter in adjacent slots. This setter therefore lives
        /// in a separate write-only property with a _2 suffix, so that it can occupy a slot after
        /// the whole getter block.
        /// </summary>
        [DispId(0x60030000)]
        new JalneTra.CenterType Center_2
        {
            // In marks the value as flowing into the native call only. Nothing is copied back to
            // the caller.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In()]
            set;
        }
        
        [DispId(0x60030001)]
        [ComAliasName("stdole.OLE_COLOR")]
        new uint OuterDiameterColor_2
        {
            // The alias is repeated on the setter parameter so the parameter carries the same
            // OLE_COLOR metadata as the getter's return value.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In()]
            [param: ComAliasName("stdole.OLE_COLOR")]
            set;
        }
        
        [DispId(0x60030002)]
        new double XCenterPix_2
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In()]
            set;
        }
        
        [DispId(0x60030003)]
        new double YCenterPix_2
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In()]
            set;
        }
        
        [DispId(0x60030004)]
        new double InnerRadiusPix_2
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In()]
            set;
        }
        
        [DispId(0x60030005)]
        new double OuterRadiusPix_2
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In()]
            set;
        }
        
        /// <summary>
        /// The write-only count setters take plain ints. No range check happens on the managed
        /// side, so a negative or oversized count reaches the native object as given.
        /// </summary>
        [DispId(0x60030006)]
        new int DirtParticleCount_2
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In()]
            set;
        }
        
        [DispId(0x60030007)]
        new double DirtParticleAreaUM2_2
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In()]
            set;
        }
        
        [DispId(0x60030008)]
        new int ChipParticleCount_2
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In()]
            set;
        }
        
        [DispId(0x60030009)]
        new double ChipParticleAreaUM2_2
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In()]
            set;
        }
        
        [DispId(0x6003000A)]
        new int ScratchCount_2
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In()]
            set;
        }
        
        [DispId(0x6003000B)]
        new int DefectParticleCount_2
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In()]
            set;
        }
        
        [DispId(0x6003000C)]
        new double DefectParticleAreaUM2_2
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In()]
            set;
        }
        
        /// <summary>
        /// BuildOverlay carries no DispId. Only its position, between the _2 setters and the
        /// Failed/Ignored getters, locates its slot, so it must stay exactly here.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void BuildOverlay();
        
        /// <summary>
        /// The Failed/Ignored getters are read-only, with no _2 setters. They can be observed but
        /// not written through this interface.
        /// </summary>
        [DispId(0x6003000E)]
        new int FailedDefectParticleCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x6003000F)]
        new int IgnoredDefectParticleCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60030010)]
        new int FailedDirtParticleCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60030011)]
        new int IgnoredDirtParticleCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60030012)]
        new int FailedChipParticleCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60030013)]
        new int IgnoredChipParticleCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60030014)]
        new int FailedScratchCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60030015)]
        new int IgnoredScratchCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// The three sums are doubles read directly from the native object. No averaging or unit
        /// conversion happens here.
        /// </summary>
        [DispId(0x60030016)]
        new double DirtParticleDiameterSum
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60030017)]
        new double ChipParticleDiameterSum
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0x60030018)]
        new double ChipParticleRadialExtSum
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }
}
