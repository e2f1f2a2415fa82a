/*
 * Declares COM interfaces that managed code uses to drive a native image library: reading image
 * dimensions, band data types and pixel buffers, creating images from sizes, other images, files,
 * streams or caller buffers, and running per-band processing on them. Every interface is a
 * ComImport IUnknown interface, so each call goes through the native object's vtable in the order
 * the members are declared here. Derived interfaces repeat every base member first, in the base's
 * order, so that their slot layout matches the native one. Processing calls mostly take a source
 * image plus one band index and return nothing.
 */
namespace FiberLib
{
    using System;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Vtable-bound interface: ComImport with InterfaceIsIUnknown means the runtime calls members
    /// by slot position, not by name. Each slot is assigned in declaration order, and each property
    /// accessor takes its own slot. Reordering, inserting or removing a member shifts every slot
    /// after it, so later calls would reach the wrong native function. A failing HRESULT from any
    /// member surfaces in managed code as an exception, because no member uses PreserveSig.
    /// </summary>
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.GuidAttribute("1AD88CBF-B989-4D33-AF26-0102B9BDACA0")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IImageProcessBase
    {
        
        /// <summary>
        /// DispId values matter only for IDispatch late binding. Calls through this IUnknown
        /// interface ignore them and select the member by vtable position.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610678272)]
        int BandToProcess
        {
            // The getter is declared before the setter, so it takes the earlier of the two slots
            // this property occupies. Swapping the accessors would swap the native functions they
            // call.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Both accessors marshal the region as a raw COM interface pointer rather than a variant
        /// or IDispatch wrapper. A managed object assigned here must therefore be exposable to COM
        /// as IRegionOfInterest.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610678274)]
        FiberLib.IRegionOfInterest RegionOfInterest
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            set;
        }
        
        /// <summary>
        /// Both arguments are marshaled in and out by reference. C# requires the caller to assign
        /// them before the call, and the native side can overwrite them with the returned range.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetLuminanceRange(ref double Lower, ref double Upper);
        
        /// <summary>
        /// Getter only: this interface has no slot to change the bin count. IImageProcess adds a
        /// separate write-only member for that.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610678277)]
        int NumberOfBins
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Returns the bitmap as a COM interface pointer wrapped in a runtime-callable wrapper. The
        /// third argument crosses as a plain 32-bit integer, not as a marshaled bool.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        FiberLib.FiberBitmap Threshold(double Lower, double Upper, int bInside);
        
        /// <summary>
        /// Read-only property whose value is marshaled back as an interface pointer. Each read is a
        /// native call, so a caller that needs a stable reference should store the returned object.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610678279)]
        FiberLib.FiberHistogram Histogram
        {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// The enum goes in by value. The struct goes by reference so the native side can fill it
        /// in place, which means the field layout of SGrayMeasurements must match the native struct
        /// exactly.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GrayMeasurements(FiberLib.GrayExtractMeasurementType Desired, ref FiberLib.SGrayMeasurements Measure);
    }
    
    /// <summary>
    /// Vtable-bound interface for raw image access. ComConversionLoss marks that some native
    /// signature details could not be expressed in these managed declarations, which is why the
    /// pointer arguments below appear as plain IntPtr.
    /// </summary>
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.GuidAttribute("616D4949-6567-5056-4120-202020202020")]
    [System.Runtime.InteropServices.ComConversionLossAttribute()]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IImageVPA
    {
        /// <summary>
        /// Returns band count, width and height together through three by-reference integers. The
        /// caller must assign all three before the call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Dimensions(ref int Bands, ref int Width, ref int Height);
        
        /// <summary>
        /// The data type is reported per band as an integer through a by-reference argument, so
        /// bands of one image can be queried one index at a time.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DataType(int BandIndex, ref int DataType);
        
        /// <summary>
        /// Both pointers cross as bare addresses with no marshaling. hBase is by reference so the
        /// native side can return an address through it, while hVPA is passed by value and must
        /// already point to memory the native code can write.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void VPA(int BandIndex, ref System.IntPtr hBase, System.IntPtr hVPA);
        
        /// <summary>
        /// The coordinate map is passed by reference so the native side can fill it. Its managed
        /// layout must match the native struct.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetCoords(ref FiberLib.TCoordinateMap CoordinateMap);
        
        /// <summary>
        /// SetCoords takes the map by value, so the native side receives its own copy for this call
        /// and changes to it do not flow back.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetCoords(FiberLib.TCoordinateMap CoordinateMap);
    }
    
    /// <summary>
    /// Declares no new members of its own. It repeats the five IImageVPA methods under a different
    /// interface ID, so it can be obtained through QueryInterface as a separate interface with the
    /// same leading slots.
    /// </summary>
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.GuidAttribute("39FE4778-2F31-46E0-AFEF-0AF92F26A15F")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IImageVPAEx : FiberLib.IImageVPA
    {
        /// <summary>
        /// The `new` redeclarations repeat the base methods in the same order. COM interop does not
        /// lay out inherited members in a derived interface's vtable, so these lines fill slots
        /// that would otherwise be missing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void Dimensions(ref int Bands, ref int Width, ref int Height);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void DataType(int BandIndex, ref int DataType);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void VPA(int BandIndex, ref System.IntPtr hBase, System.IntPtr hVPA);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void GetCoords(ref FiberLib.TCoordinateMap CoordinateMap);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void SetCoords(FiberLib.TCoordinateMap CoordinateMap);
    }
    
    /// <summary>
    /// Extends IImageVPAEx with creation and description members. The five inherited methods must
    /// stay first and in the same order, and the new members follow in the order declared.
    /// </summary>
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.GuidAttribute("A13051CD-0F21-4A98-ACCB-79A8C00C8515")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IImageVPAExPlus : IImageVPAEx
    {
        /// <summary>
        /// Repeated base method holding its inherited slot position. The added members below rely
        /// on these five slots coming first.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void Dimensions(ref int Bands, ref int Width, ref int Height);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void DataType(int BandIndex, ref int DataType);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void VPA(int BandIndex, ref System.IntPtr hBase, System.IntPtr hVPA);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void GetCoords(ref FiberLib.TCoordinateMap CoordinateMap);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void SetCoords(FiberLib.TCoordinateMap CoordinateMap);
        
        /// <summary>
        /// The description is marshaled as a BSTR in both directions, so it can hold embedded
        /// characters of any kind and its length is carried with the string.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610809344)]
        string Description
        {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// Creates the image from size, band count and an integer data type. All arguments are
        /// passed by value, and the result stays inside the native object because the method
        /// returns nothing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Create(int Width, int Height, int Bands, int DataType, int Zero);
        
        /// <summary>
        /// The source image is passed [In] as an interface pointer together with a band index, so
        /// any IImageVPA implementation, including one from another library object, can serve as
        /// the source.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void CreateFromImage([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Image, int BandIndex);
        
        /// <summary>
        /// Adds four edge coordinates to the CreateFromImage arguments. They cross as plain
        /// integers, and any checks on their order or bounds happen on the native side, surfacing
        /// as an exception if that side reports failure.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void CreateFromSubImage([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Image, int BandIndex, int Left, int Top, int Right, int Bottom);
        
        /// <summary>
        /// The file name is marshaled as a BSTR. A failing HRESULT, such as one returned for an
        /// unreadable file, surfaces as an exception rather than a return value.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void CreateFromFile([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string FileName);
        
        /// <summary>
        /// Reads from a stream passed as a COM interface pointer, so a managed stream must be
        /// exposed through the IStream interface declared in this library.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void CreateFromStream([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IStream pstm);
        
        /// <summary>
        /// Only the buffer's address crosses the boundary; nothing is pinned or converted for this
        /// call. If the memory is managed, the caller has to keep it pinned for as long as the
        /// native object may use it, and the size arguments must describe that memory correctly.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void AttachBuffer(System.IntPtr pBuffer, int Width, int Height, int Bands, int DataType, int Zero);
    }
    
    /// <summary>
    /// Extends IImageProcessBase with settable bins, luminance range control, lookup tables and
    /// many filters. All base members are repeated first in the base's order, then the new members
    /// follow, each at a fixed vtable slot.
    /// </summary>
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.GuidAttribute("C6C3B897-D76E-4E1C-9D54-7225227B0A3C")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IImageProcess : FiberLib.IImageProcessBase
    {
        
        /// <summary>
        /// From here through GrayMeasurements, every member restates a base member with the same
        /// accessors, in the same order, so the vtable prefix matches IImageProcessBase.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610678272)]
        new int BandToProcess
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(1610678274)]
        new FiberLib.IRegionOfInterest RegionOfInterest
        {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            set;
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void GetLuminanceRange(ref double Lower, ref double Upper);
        
        [System.Runtime.InteropServices.DispIdAttribute(1610678277)]
        new int NumberOfBins
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new FiberLib.FiberBitmap Threshold(double Lower, double Upper, int bInside);
        
        [System.Runtime.InteropServices.DispIdAttribute(1610678279)]
        new FiberLib.FiberHistogram Histogram
        {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void GrayMeasurements(FiberLib.GrayExtractMeasurementType Desired, ref FiberLib.SGrayMeasurements Measure);
        
        /// <summary>
        /// Write-only member in its own slot after all inherited members. Adding a setter to the
        /// inherited NumberOfBins instead would insert a slot there and shift every later member.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743808)]
        int NumberOfBins_2
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Takes the range by value, unlike GetLuminanceRange, which exchanges it through
        /// by-reference arguments. The two form a set/get pair split across separate slots.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void PutLuminanceRange(double Lower, double Upper);
        
        /// <summary>
        /// The two trim values are doubles and the last argument is a plain 32-bit integer. The
        /// method returns nothing, so any adjusted range has to be read back with
        /// GetLuminanceRange.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SnapLuminanceRange(double TrimLower, double TrimUpper, int RoundOut);
        
        /// <summary>
        /// IndexerName makes this C# indexer appear in metadata as the parameterized property
        /// LocalMaxima. C# code reads it as obj[halfSize], and each read is a native call that
        /// returns a new interface pointer.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerNameAttribute("LocalMaxima")]
        [System.Runtime.InteropServices.DispIdAttribute(1610743811)]
        FiberLib.FiberBitmap this[int HalfSize]
        {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Declared as a SpecialName get_ method because C# allows only one indexer per type.
        /// Callers invoke get_LocalMinima(halfSize) directly, and it takes the slot right after the
        /// LocalMaxima getter.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialNameAttribute()]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        FiberLib.FiberBitmap get_LocalMinima(int HalfSize);
        
        /// <summary>
        /// Getter half of a parameterized Table property, written as explicit methods for the same
        /// one-indexer reason. The getter slot comes before the setter slot, matching the
        /// declaration order here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialNameAttribute()]
        double get_Table(int Entry);
        
        /// <summary>
        /// Setter half: the entry index comes first and the value last, following the COM
        /// convention for indexed property setters. The value is marked [In].
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialNameAttribute()]
        void set_Table(int Entry, [System.Runtime.InteropServices.InAttribute()] double pVal);
        
        /// <summary>
        /// Takes the equalization choice as an enum by value and returns nothing, so the effect can
        /// only be observed through later Table reads or other members.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void EqualizeTable(FiberLib.EqualizationType eDesired);
        
        /// <summary>
        /// No arguments and no result: the call works only on state already set in the native
        /// object, such as the Table entries and the band chosen through BandToProcess.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void LUT();
        
        /// <summary>
        /// Parameterless operation on the object's own image. Any band or region selection has to
        /// be set beforehand through BandToProcess or RegionOfInterest.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Invert();
        
        /// <summary>
        /// Tile width and height are passed as plain integers. Checks on their range, including
        /// zero or sizes larger than the image, are left to the native side.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void LocalBackgroundCorrect(int TileWidth, int TileHeight);
        
        /// <summary>
        /// The scalar methods take one double by value and change this object in place. They differ
        /// only in slot position and in the native function each slot reaches.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void ScalarEquals(double Value);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void ScalarDivideEquals(double Value);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void ScalarPlusEquals(double Value);
        
        /// <summary>
        /// Takes a source image plus one band index from it. Most processing methods below follow
        /// the same source-and-band pattern and write the result into this object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void CastEquals([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void PlusEquals([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess);
        
        /// <summary>
        /// Single-source filter following the same shape: the source is passed as an interface
        /// pointer, the band index selects one band of it, and there is no return value.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Sobel([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Laplacian([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SharpenLow([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SharpenMedium([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Gaussian3x3([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Gaussian5x5([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess);
        
        /// <summary>
        /// Unlike the fixed-size filters around it, this one takes its neighborhood size as the
        /// first argument, before the source and band.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void ExtremumSharpening(int HalfSize, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Median3x3([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess);
        
        /// <summary>
        /// The rectangle size and its origin are four plain integers after the source and band. Any
        /// validation, such as an origin outside the rectangle, happens on the native side.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void ErodeRectangle([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess, int Width, int Height, int XOrigin, int YOrigin);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DilateRectangle([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess, int Width, int Height, int XOrigin, int YOrigin);
        
        /// <summary>
        /// Takes the rectangle size only, with no origin arguments, unlike ErodeRectangle and
        /// DilateRectangle above.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void OpenRectangle([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess, int Width, int Height);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void CloseRectangle([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess, int Width, int Height);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void TopHatRectangle([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess, int Width, int Height);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void WellRectangle([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess, int Width, int Height);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void MedianRectangle([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess, int Width, int Height);
        
        /// <summary>
        /// The shape comes as a FiberStructuringElement interface pointer instead of integer sizes,
        /// and it is passed after the source and band arguments.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Erode([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.FiberStructuringElement SE);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Dilate([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.FiberStructuringElement SE);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Open([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.FiberStructuringElement SE);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Close([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.FiberStructuringElement SE);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void TopHat([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.FiberStructuringElement SE);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Well([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.FiberStructuringElement SE);
        
        /// <summary>
        /// Three doubles follow the neighborhood size and go to the native side in this exact
        /// order: desired mean, desired standard deviation, minimum standard deviation. Swapping
        /// two of them compiles without error but changes the arguments received.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Wallis([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess, int HalfSize, double DesiredMean, double DesiredStandardDeviation, double MinimumStandardDeviation);
        
        /// <summary>
        /// Takes a FiberBitmap instead of an IImageVPA, so there is no band index argument, unlike
        /// every other source-taking method here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DistanceTransform([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.FiberBitmap Source);
        
        /// <summary>
        /// The size limit is passed as an integer pixel count, while the attribute methods below
        /// take a double threshold instead.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void PixelCountOpen([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess, int PixelCount);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void PixelCountClose([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess, int PixelCount);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void PixelCountAlternatingFilter([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess, int MaximumPixelCount);
        
        /// <summary>
        /// Attribute operations share one signature: source, band and a double threshold. Changing
        /// only the method name in a call still compiles, but it reaches a different vtable slot.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void AttributeOpen([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess, double AttributeThreshold);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void AttributeClose([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess, double AttributeThreshold);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void AttributeThin([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess, double AttributeThreshold);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void AttributeThicken([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IImageVPA Source, int SourceBandToProcess, double AttributeThreshold);
    }
}
