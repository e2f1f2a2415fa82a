/*
 * Supplies the constants, enums and fixed-layout structs that FiberLib's COM signatures exchange
 * with native code. The constant holders are abstract classes, so they cannot be instantiated
 * directly. Every struct uses LayoutKind.Sequential with an explicit Pack, so declaration order
 * and packing alone decide the byte offsets that native code reads. Image-analysis records (fits,
 * measurements, runs, coordinate maps) come first, followed by mirrors of Windows COM, OLE and GDI
 * structures. Renaming a field is harmless, but reordering or retyping one, or changing Pack,
 * moves offsets and garbles what the native side sees.
 */
using System;
using System.Runtime.InteropServices;

namespace FiberLib
{
    public abstract class ImageVPAExSupport
    {
        public const Int32 BI_AllBands = -1;
        public const Int32 DT_UnsignedChar = 8;
        /// <summary>
        /// Several names are aliases for one value: DT_BYTE and DT_UnsignedChar are both 8, as are
        /// the WORD/UnsignedShort and DWORD/UnsignedLong pairs, so either name passes identical
        /// data.
        /// </summary>
        public const Int32 DT_BYTE = 8;
        public const Int32 DT_UnsignedShort = 16;
        public const Int32 DT_WORD = 16;
        public const Int32 DT_UnsignedLong = 32;
        public const Int32 DT_DWORD = 32;
        public const Int32 DT_Float = 1056;
        public const Int32 DT_Double = 1088;
        public const Int32 DT_Char = 520;
        public const Int32 DT_Short = 528;
        public const Int32 DT_Long = 544;
    }
    public abstract class ImageViewSupport
    {
        public const Int32 BS_None = 0;
        public const Int32 BS_SingleLine = 1;
        public const Int32 BA_Flat = 0;
        public const Int32 BA_3D = 1;
        /// <summary>
        /// These are plain C# bool constants, so they carry managed true and false values rather
        /// than a separate integer encoding.
        /// </summary>
        public const bool vbTrue = true;
        public const bool vbFalse = false;
        /// <summary>
        /// This value and TT_HitDistance below are independent constants that happen to be equal;
        /// changing one does not change the other.
        /// </summary>
        public const Int32 HitDistance = 5;
    }
    public abstract class ToolTipGraphicOverlaySupport
    {
        public const Int32 TT_HitDistance = 5;
    }

    public enum PolarityType
    {
        PT_Inside = 0,
        PT_Outside = 1,
        PT_Frame = 2
    }
    public enum RenderSourceType
    {
        RS_Render = 0,
        RS_RenderTopLeft = 1,
        RS_RenderBlt = 2,
        RS_RenderStretch = 3,
        RS_CreateHBITMAP = 4,
        RS_CreateDIBSection = 5
    }
    public enum SortMeasurementType
    {
        /// <summary>
        /// Each value is a distinct power of two, so values can be OR-ed together, e.g. SMT_Left |
        /// SMT_Top = 2 + 4 = 6. The enum has no [Flags] attribute, so ToString on such a
        /// combination prints "6".
        /// </summary>
        SMT_PixelCount = 1,
        SMT_Left = 2,
        SMT_Top = 4,
        SMT_Right = 8,
        SMT_Bottom = 16,
        SMT_XCentroid = 32,
        SMT_YCentroid = 64,
        SMT_Touches = 128,
        SMT_PixelCountEquivalentRadius = 256,
        SMT_GrayXCentroid = 512,
        SMT_GrayYCentroid = 1024,
        SMT_GrayAverage = 2048,
        SMT_GrayStandardDeviation = 4096
    }
    public enum XAxisType
    {
        XAT_Range = 0,
        XAT_Bins = 1
    }

    /// <summary>
    /// With Pack = 8, m_lSize sits at offset 0 and is followed by 4 padding bytes, so the eight
    /// doubles start at offset 8. Marshal.SizeOf therefore gives 8 + 8 × 8 = 72 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct SAngledHemisphereFit
    {
        public Int32 m_lSize;
        public Double m_dAverage;
        public Double m_dXCenter;
        public Double m_dYCenter;
        public Double m_dZCenter;
        public Double m_dZScale;
        public Double m_dRadius;
        public Double m_dAlpha;
        public Double m_dBeta;
    }
    /// <summary>
    /// The layout is m_lSize plus 4 padding bytes, then m_dAverage and K0 through K9, which is 11
    /// doubles: 8 + 88 = 96 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct SBicubicFit
    {
        public Int32 m_lSize;
        public Double m_dAverage;
        public Double m_dK0;
        public Double m_dK1;
        public Double m_dK2;
        public Double m_dK3;
        public Double m_dK4;
        public Double m_dK5;
        public Double m_dK6;
        public Double m_dK7;
        public Double m_dK8;
        public Double m_dK9;
    }
    /// <summary>
    /// The layout is m_lSize plus padding, then m_dAverage and K0 through K5, which is 7 doubles: 8
    /// + 56 = 64 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct SBiquadraticFit
    {
        public Int32 m_lSize;
        public Double m_dAverage;
        public Double m_dK0;
        public Double m_dK1;
        public Double m_dK2;
        public Double m_dK3;
        public Double m_dK4;
        public Double m_dK5;
    }
    // SBinaryMeasurements
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct SBinaryMeasurements
    {
        /// <summary>
        /// The fifteen Int32 fields, through m_bTouches, fill offsets 0 to 60. Four padding bytes
        /// follow, so the thirteen doubles start at 64 and the struct totals 64 + 104 = 168 bytes.
        /// </summary>
        public Int32 m_lSize;
        public Int32 m_lPixelCount;
        public Int32 m_lLeft;
        public Int32 m_lTop;
        public Int32 m_lRight;
        public Int32 m_lBottom;
        public Int32 m_lLeftMostTop;
        public Int32 m_lLeftMostBottom;
        public Int32 m_lRightMostTop;
        public Int32 m_lRightMostBottom;
        public Int32 m_lTopMostLeft;
        public Int32 m_lTopMostRight;
        public Int32 m_lBottomMostLeft;
        public Int32 m_lBottomMostRight;
        public Int32 m_bTouches;
        public Double m_dXCentroid;
        public Double m_dYCentroid;
        public Double m_dPixelCountEquivalentRadius;
        public Double m_dXVariance;
        public Double m_dYVariance;
        public Double m_dXYCovariance;
        public Double m_dA;
        public Double m_dB;
        public Double m_dC;
        public Double m_dResidual;
        public Double m_dRectangleWidth;
        public Double m_dRectangleHeight;
        public Double m_dRectangleOrientation;
    }
    // SElement
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SElement
    {
        /// <summary>
        /// Three Int32 fields plus one byte make 13 bytes, and Pack = 4 rounds the size up to 16.
        /// That 16-byte stride is what arrays of SElement use in memory.
        /// </summary>
        public Int32 m_lX;
        public Int32 m_lY;
        public Int32 m_lOffset;
        public byte m_yValue;
    }
    /// <summary>
    /// The two Int32 fields fill exactly 8 bytes, so there is no padding and the four doubles bring
    /// the total to 40 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct SGrayMeasurements
    {
        public Int32 m_lSize;
        public Int32 m_lPixelCount;
        public Double m_dGrayXCentroid;
        public Double m_dGrayYCentroid;
        public Double m_dGrayAverage;
        public Double m_dGrayStandardDeviation;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct SHemisphereFit
    {
        /// <summary>
        /// The layout is m_lSize plus padding, then six doubles: 8 + 48 = 56 bytes.
        /// </summary>
        public Int32 m_lSize;
        public Double m_dAverage;
        public Double m_dXCenter;
        public Double m_dYCenter;
        public Double m_dZCenter;
        public Double m_dZScale;
        public Double m_dRadius;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct SPlanarFit
    {
        /// <summary>
        /// The layout is m_lSize plus padding, then four doubles: 8 + 32 = 40 bytes.
        /// </summary>
        public Int32 m_lSize;
        public Double m_dAverage;
        public Double m_dAlpha;
        public Double m_dBeta;
        public Double m_dGamma;
    }
    // SRun
    [StructLayout(LayoutKind.Sequential, Pack = 4), ComConversionLoss]
    public struct SRun
    {
        /// <summary>
        /// Pack = 4 keeps the pointers at 4-byte offsets even in a 64-bit process. The size is 12 +
        /// 4 × 8 = 44 bytes there, with pointers at 12, 20, 28 and 36, and 12 + 4 × 4 = 28 bytes in
        /// a 32-bit process.
        /// </summary>
        public Int32 m_lStart;
        public Int32 m_lStop;
        public Int32 m_lLabel;
        /// <summary>
        /// These fields hold raw addresses. Copying an SRun copies only the addresses, never the
        /// runs they point to.
        /// </summary>
        [ComConversionLoss]
        public IntPtr m_pRightBridge;
        [ComConversionLoss]
        public IntPtr m_pLeftOverpass;
        [ComConversionLoss]
        public IntPtr m_pLeftParent;
        [ComConversionLoss]
        public IntPtr m_pRightChild;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct SVertice
    {
        /// <summary>
        /// There are two doubles at offsets 0 and 8, for 16 bytes in total.
        /// </summary>
        public Double m_dX;
        public Double m_dY;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct TCoordinateMap
    {
        public Double OrgX;
        public Double OrgY;
        /// <summary>
        /// TMatrix is a value type, so it is embedded inline at offset 16 after OrgX and OrgY,
        /// making TCoordinateMap 48 bytes.
        /// </summary>
        public TMatrix Matrix;
    }
    // TMatrix
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct TMatrix
    {
        /// <summary>
        /// The four doubles lie at offsets 0, 8, 16 and 24 in declaration order. Swapping A12 and
        /// A21 would transpose the matrix as the native side reads it.
        /// </summary>
        public Double A11;
        public Double A12;
        public Double A21;
        public Double A22;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct VPAEntry
    {
        /// <summary>
        /// There are two Int32 fields, for 8 bytes with no padding.
        /// </summary>
        public Int32 XEntry;
        public Int32 YEntry;
    }

	// Structures
	[StructLayout(LayoutKind.Sequential, Pack = 4), ComConversionLoss]
	public struct _BYTE_BLOB
	{
		/// <summary>
		/// clSize and abData are not linked by the marshaller. Only the pointer value is copied, so
		/// the byte count must be kept consistent by hand.
		/// </summary>
		public uint clSize;
		[ComConversionLoss]
		public IntPtr abData;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4), ComConversionLoss]
	public struct _COAUTHIDENTITY
	{
		/// <summary>
		/// Text fields are bare pointers paired with explicit length fields, so the runtime
		/// converts no characters here. The caller fills both the pointer and its length.
		/// </summary>
		[ComConversionLoss]
		public IntPtr User;
		public uint UserLength;
		[ComConversionLoss]
		public IntPtr Domain;
		public uint DomainLength;
		[ComConversionLoss]
		public IntPtr Password;
		public uint PasswordLength;
		public uint Flags;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4), ComConversionLoss]
	public struct _COAUTHINFO
	{
		public uint dwAuthnSvc;
		public uint dwAuthzSvc;
		/// <summary>
		/// Unlike the IntPtr fields beside it, this string is converted by the marshaller to a
		/// null-terminated UTF-16 copy, and null becomes a null pointer.
		/// </summary>
		[MarshalAs(UnmanagedType.LPWStr)]
		public string pwszServerPrincName;
		public uint dwAuthnLevel;
		public uint dwImpersonationLevel;
		[ComConversionLoss]
		public IntPtr pAuthIdentityData;
		public uint dwCapabilities;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4), ComConversionLoss]
	public struct _COSERVERINFO
	{
		public uint dwReserved1;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string pwszName;
		[ComConversionLoss]
		public IntPtr pAuthInfo;
		public uint dwReserved2;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct _FILETIME
	{
		/// <summary>
		/// The 64-bit value is ((ulong)dwHighDateTime &lt;&lt; 32) | dwLowDateTime. For example,
		/// high = 1 and low = 0 gives 4294967296.
		/// </summary>
		public uint dwLowDateTime;
		public uint dwHighDateTime;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4), ComConversionLoss]
	public struct _FLAGGED_BYTE_BLOB
	{
		public uint fFlags;
		public uint clSize;
		[ComConversionLoss]
		public IntPtr abData;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct _GDI_OBJECT
	{
		public uint ObjectType;
		public __MIDL_IAdviseSink_0002 u;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct _LARGE_INTEGER
	{
		/// <summary>
		/// This is a single signed 64-bit field, so the struct is 8 bytes; _ULARGE_INTEGER below is
		/// the unsigned counterpart.
		/// </summary>
		public long QuadPart;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct _STGMEDIUM_UNION
	{
		public uint tymed;
		public __MIDL_IAdviseSink_0003 u;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct _ULARGE_INTEGER
	{
		public ulong QuadPart;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4), ComConversionLoss]
	public struct _remoteMETAFILEPICT
	{
		public int mm;
		public int xExt;
		public int yExt;
		[ComConversionLoss]
		public IntPtr hMF;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4), ComConversionLoss]
	public struct _userBITMAP
	{
		public int bmType;
		public int bmWidth;
		public int bmHeight;
		public int bmWidthBytes;
		public ushort bmPlanes;
		public ushort bmBitsPixel;
		public uint cbSize;
		/// <summary>
		/// pBuffer is a raw address paired with the cbSize byte count. The runtime copies only the
		/// address.
		/// </summary>
		[ComConversionLoss]
		public IntPtr pBuffer;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct _userCLIPFORMAT
	{
		public int fContext;
		public __MIDL_IWinTypes_0001 u;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct _userFLAG_STGMEDIUM
	{
		public int ContextFlags;
		public int fPassOwnership;
		public _userSTGMEDIUM Stgmed;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct _userHBITMAP
	{
		public int fContext;
		public __MIDL_IWinTypes_0007 u;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct _userHENHMETAFILE
	{
		public int fContext;
		public __MIDL_IWinTypes_0006 u;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct _userHGLOBAL
	{
		public int fContext;
		public __MIDL_IWinTypes_0003 u;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct _userHMETAFILE
	{
		public int fContext;
		public __MIDL_IWinTypes_0004 u;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct _userHMETAFILEPICT
	{
		public int fContext;
		public __MIDL_IWinTypes_0005 u;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct _userHPALETTE
	{
		public int fContext;
		public __MIDL_IWinTypes_0008 u;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct _userSTGMEDIUM
	{
		public _STGMEDIUM_UNION __MIDL_0003;
		/// <summary>
		/// An IUnknown-marshalled object field is converted between a runtime-callable wrapper and
		/// a native interface pointer; null maps to a null pointer.
		/// </summary>
		[MarshalAs(UnmanagedType.IUnknown)]
		public object pUnkForRelease;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4), ComConversionLoss]
	public struct tagBIND_OPTS2
	{
		public uint cbStruct;
		public uint grfFlags;
		public uint grfMode;
		public uint dwTickCountDeadline;
		public uint dwTrackFlags;
		public uint dwClassContext;
		public uint locale;
		[ComConversionLoss]
		public IntPtr pServerInfo;
	}
	/// <summary>
	/// Six fields take 20 bytes before bmBits. The struct is therefore 24 bytes in a 32-bit process
	/// and 28 in a 64-bit one, since Pack = 4 adds no padding before the pointer.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct tagBITMAP
	{
		public int bmType;
		public int bmWidth;
		public int bmHeight;
		public int bmWidthBytes;
		public ushort bmPlanes;
		public ushort bmBitsPixel;
		public IntPtr bmBits;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct tagBITMAPINFO
	{
		public tagBITMAPINFOHEADER bmiHeader;
		/// <summary>
		/// SizeConst = 1 makes the marshaller copy exactly one tagRGBQUAD inline after the header,
		/// no matter how many colours the bitmap uses.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 1, ArraySubType = (UnmanagedType)80)]
		public tagRGBQUAD[] bmiColors;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct tagBITMAPINFOHEADER
	{
		/// <summary>
		/// The fields add up to 4+4+4+2+2+4+4+4+4+4+4 = 40 bytes.
		/// </summary>
		public uint biSize;
		public int biWidth;
		public int biHeight;
		public ushort biPlanes;
		public ushort biBitCount;
		public uint biCompression;
		public uint biSizeImage;
		public int biXPelsPerMeter;
		public int biYPelsPerMeter;
		public uint biClrUsed;
		public uint biClrImportant;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4), ComConversionLoss]
	public struct tagDVTARGETDEVICE
	{
		public uint tdSize;
		public ushort tdDriverNameOffset;
		public ushort tdDeviceNameOffset;
		public ushort tdPortNameOffset;
		public ushort tdExtDevmodeOffset;
		[ComConversionLoss]
		public IntPtr tdData;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4), ComConversionLoss]
	public struct tagFORMATETC
	{
		[ComConversionLoss, ComAliasName("FiberLib.wireCLIPFORMAT")]
		public IntPtr cfFormat;
		[ComConversionLoss]
		public IntPtr ptd;
		public uint dwAspect;
		public int lindex;
		public uint tymed;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 2), ComConversionLoss]
	public struct tagLOGPALETTE
	{
		/// <summary>
		/// Pack = 2 places palPalEntry directly after the two ushorts, at offset 4, even in a
		/// 64-bit process.
		/// </summary>
		public ushort palVersion;
		public ushort palNumEntries;
		[ComConversionLoss]
		public IntPtr palPalEntry;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct tagPALETTEENTRY
	{
		/// <summary>
		/// With Pack = 1, the four bytes sit back to back for 4 bytes in total, red first.
		/// </summary>
		public byte peRed;
		public byte peGreen;
		public byte peBlue;
		public byte peFlags;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct tagRECT
	{
		/// <summary>
		/// Four ints make 16 bytes; this is the type that IToolTipGraphicOverlay.BoundingBox
		/// returns by value.
		/// </summary>
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct tagRGBQUAD
	{
		/// <summary>
		/// Blue comes first and red third, so reading the bytes as red, green, blue swaps the two
		/// outer channels.
		/// </summary>
		public byte rgbBlue;
		public byte rgbGreen;
		public byte rgbRed;
		public byte rgbReserved;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4), ComConversionLoss]
	public struct tagRemSNB
	{
		/// <summary>
		/// The two counts and the rgString pointer are copied as plain values, and the strings
		/// behind the pointer are not marshalled.
		/// </summary>
		public uint ulCntStr;
		public uint ulCntChar;
		[ComConversionLoss]
		public IntPtr rgString;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct tagSTATDATA
	{
		public tagFORMATETC formatetc;
		public uint advf;
		/// <summary>
		/// This field is marshalled as an interface pointer: the runtime wraps the native pointer
		/// in a runtime-callable wrapper, or passes a managed object's COM interface.
		/// </summary>
		[MarshalAs(UnmanagedType.Interface)]
		public IAdviseSink pAdvSink;
		public uint dwConnection;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct tagSTATSTG
	{
		/// <summary>
		/// Pack = 8 aligns cbSize to an 8-byte offset. In a 64-bit process it follows pwcsName and
		/// type after 4 padding bytes, at 16; in a 32-bit process it lands at 8.
		/// </summary>
		[MarshalAs(UnmanagedType.LPWStr)]
		public string pwcsName;
		public uint type;
		public _ULARGE_INTEGER cbSize;
		public _FILETIME mtime;
		public _FILETIME ctime;
		public _FILETIME atime;
		public uint grfMode;
		public uint grfLocksSupported;
		public Guid clsid;
		public uint grfStateBits;
		public uint reserved;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct tagSTGMEDIUM
	{
		public uint tymed;
		public __MIDL_IAdviseSink_0001 __MIDL_0001;
		/// <summary>
		/// As in _userSTGMEDIUM, this object is converted between a wrapper and a native IUnknown
		/// pointer, with null passed as a null pointer.
		/// </summary>
		[MarshalAs(UnmanagedType.IUnknown)]
		public object pUnkForRelease;
	}
}
