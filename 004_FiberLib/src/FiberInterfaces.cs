/*
 * Declares three COM interfaces through which managed code drives a native image-processing
 * engine: an image object with band selection, luminance range, thresholding, filters, morphology
 * and fitted-surface background correction; an overlay that renders onto a picture and a device
 * context; and a histogram with statistics and automatic threshold selection. Results pass between
 * them as interface pointers: Threshold and the local-extremum accessors hand out FiberBitmap
 * objects, and the Histogram property hands out a FiberHistogram that
 * IHistogram.CreateFromHistogram accepts. Each method and accessor is marked InternalCall and has
 * no managed body, so the runtime forwards every call to the native object. All three interfaces
 * are IUnknown-based, so calls bind by vtable slot and member order here must match the native
 * layout.
 */
namespace FiberLib {
    /// <summary>
    /// Image-processing surface of one native image object, extending IImageProcess. Since
    /// ComInterfaceType 1 means an IUnknown-only interface, each member is reached by its position
    /// in the vtable, and its DispId plays no part in that binding. Adding, removing or reordering
    /// members shifts every later slot and sends calls to the wrong native method. With default
    /// interop settings, a failing HRESULT from the native side arrives as an exception, not as a
    /// return value.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport()]
    [global::System.Runtime.InteropServices.InterfaceType(((short)(1)))]
    [global::System.Runtime.InteropServices.Guid("D0FFE859-6D8A-448A-984B-9911225CCAC0")]
    public interface IFiberImageProcess : IImageProcess {
        
        /// <summary>
        /// Selects which band of this object the native operations read and write. Operations that
        /// take a second image also take their own SourceBandToProcess, so the band of the receiver
        /// and the band of the source are chosen independently.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1610678272)]
        int BandToProcess {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            // In marks the value as flowing only from caller to callee, so the setter passes the
            // band index and nothing comes back through the parameter.
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: global::System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        /// Region the native object is asked to restrict its work to. Both accessors marshal it as
        /// a plain COM interface pointer, so the getter returns the native object itself, not a
        /// managed copy of its data.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1610678274)]
        IRegionOfInterest RegionOfInterest {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            set;
        }
        
        /// <summary>
        /// Reads the current luminance bounds into the two ref variables. C# requires both to be
        /// assigned before the call even though the callee overwrites them. PutLuminanceRange
        /// writes the same pair, and SnapLuminanceRange adjusts it.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetLuminanceRange(ref double Lower, ref double Upper);
        
        /// <summary>
        /// Read-only here. The write accessor sits in a later vtable slot and is exposed separately
        /// as NumberOfBins_2, so reading and writing the bin count go through different members.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1610678277)]
        int NumberOfBins {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Returns a new FiberBitmap built from the Lower and Upper bounds. bInside is passed as a
        /// 32-bit integer, not a bool, so callers supply an integer value for it. The returned
        /// bitmap is the input DistanceTransform expects.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        FiberBitmap Threshold(double Lower, double Upper, int bInside);
        
        /// <summary>
        /// Exposes the histogram as a FiberHistogram interface pointer. That is the type
        /// IHistogram.CreateFromHistogram takes, so a histogram read here can seed another
        /// histogram object.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1610678279)]
        FiberHistogram Histogram {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// The struct goes by reference, so the native side writes its measurements straight into
        /// the caller's variable. Desired picks which measurements to extract. The managed layout
        /// of SGrayMeasurements must match the native one field for field, or the values land in
        /// the wrong fields.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GrayMeasurements(GrayExtractMeasurementType Desired, ref SGrayMeasurements Measure);
        
        /// <summary>
        /// Write-only counterpart of NumberOfBins. Its DispId belongs to a different numeric group
        /// from the getter's, and the vtable position it holds between the other members must be
        /// kept.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1610743808)]
        int NumberOfBins_2 {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: global::System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        /// Writes the luminance range that GetLuminanceRange reads back. Both bounds go by value,
        /// so nothing comes back through them.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void PutLuminanceRange(double Lower, double Upper);
        
        /// <summary>
        /// Takes trim amounts for both ends and a RoundOut value, then changes the stored range in
        /// place; the result is seen only by calling GetLuminanceRange afterwards. RoundOut is a
        /// 32-bit integer, not a bool.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SnapLuminanceRange(double TrimLower, double TrimUpper, int RoundOut);
        
        /// <summary>
        /// C# allows one indexer per type, and IndexerName gives its accessor the metadata name
        /// get_LocalMaxima, so callers write image[halfSize] to get a FiberBitmap of local maxima
        /// for that HalfSize.
        /// </summary>
        [global::System.Runtime.CompilerServices.IndexerName("LocalMaxima")]
        [global::System.Runtime.InteropServices.DispId(1610743811)]
        FiberBitmap this[int HalfSize] {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// The matching minima accessor cannot also be an indexer, so it is declared as a plain
        /// method. SpecialName keeps the get_ naming while callers invoke get_LocalMinima(halfSize)
        /// directly. It returns a FiberBitmap like the maxima indexer.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.CompilerServices.SpecialName()]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        FiberBitmap get_LocalMinima(int HalfSize);
        
        /// <summary>
        /// get_Table and set_Table together form an indexed Table property keyed by Entry. C#
        /// cannot declare a second named indexed property, so both accessors appear as methods, and
        /// their order here fixes their two vtable slots.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.CompilerServices.SpecialName()]
        double get_Table(int Entry);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.CompilerServices.SpecialName()]
        void set_Table(int Entry, [global::System.Runtime.InteropServices.In()] double pVal);
        
        /// <summary>
        /// Fills the table from eDesired and takes nothing else. Its effect is seen only through
        /// get_Table or by calling LUT afterwards.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void EqualizeTable(EqualizationType eDesired);
        
        /// <summary>
        /// Takes no arguments, so it can work only from state already held by the object, such as
        /// the table and the selected band.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void LUT();
        
        /// <summary>
        /// Acts on the receiver alone, with no parameters or return value.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Invert();
        
        /// <summary>
        /// TileWidth and TileHeight size the tiles the correction works over. Nothing is returned,
        /// so the corrected pixels are read back through the object.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void LocalBackgroundCorrect(int TileWidth, int TileHeight);
        
        /// <summary>
        /// Scalar operations on the receiver's own pixels: assign, divide by, and add Value. None
        /// takes a source image, and none returns a value.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void ScalarEquals(double Value);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void ScalarDivideEquals(double Value);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void ScalarPlusEquals(double Value);
        
        /// <summary>
        /// CastEquals and PlusEquals combine another image into the receiver. Source is any
        /// IImageVPA, and SourceBandToProcess picks its band independently of this object's
        /// BandToProcess.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void CastEquals([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void PlusEquals([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess);
        
        /// <summary>
        /// Fixed-kernel filters that read from Source and its band and return nothing, so the
        /// result is visible only through the receiver's state. Sobel, Laplacian, both sharpen
        /// variants, both Gaussian sizes and Median3x3 share this signature.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Sobel([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Laplacian([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SharpenLow([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SharpenMedium([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Gaussian3x3([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Gaussian5x5([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess);
        
        /// <summary>
        /// Same source-and-band pattern with a leading HalfSize that sizes the neighbourhood, like
        /// the HalfSize key of the local-extremum accessors.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void ExtremumSharpening(int HalfSize, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Median3x3([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess);
        
        /// <summary>
        /// Rectangular erosion with explicit Width, Height and origin. DilateRectangle below takes
        /// the same six parameters, and XOrigin and YOrigin set where the rectangle sits relative
        /// to each pixel.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void ErodeRectangle([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess, int Width, int Height, int XOrigin, int YOrigin);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DilateRectangle([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess, int Width, int Height, int XOrigin, int YOrigin);
        
        /// <summary>
        /// OpenRectangle, CloseRectangle, TopHatRectangle, WellRectangle and MedianRectangle take
        /// only Width and Height, with no origin parameters, so the rectangle's placement is not
        /// set by the caller.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void OpenRectangle([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess, int Width, int Height);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void CloseRectangle([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess, int Width, int Height);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void TopHatRectangle([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess, int Width, int Height);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void WellRectangle([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess, int Width, int Height);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void MedianRectangle([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess, int Width, int Height);
        
        /// <summary>
        /// The same morphological family, shaped by a FiberStructuringElement instead of a
        /// rectangle. The element goes as an interface pointer, so the native side uses the
        /// caller's object as it stands at call time.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Erode([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] FiberStructuringElement SE);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Dilate([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] FiberStructuringElement SE);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Open([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] FiberStructuringElement SE);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Close([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] FiberStructuringElement SE);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void TopHat([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] FiberStructuringElement SE);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Well([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] FiberStructuringElement SE);
        
        /// <summary>
        /// Neighbourhood sized by HalfSize, with target mean, target standard deviation and a
        /// minimum standard deviation, all doubles. Like the other source operations it returns
        /// nothing.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Wallis([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess, int HalfSize, double DesiredMean, double DesiredStandardDeviation, double MinimumStandardDeviation);
        
        /// <summary>
        /// The only operation here whose source is a FiberBitmap, not an IImageVPA, and it takes no
        /// band index. A bitmap from Threshold or the local-extremum accessors fits this parameter
        /// type.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DistanceTransform([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] FiberBitmap Source);
        
        /// <summary>
        /// PixelCountOpen, PixelCountClose and PixelCountAlternatingFilter follow the
        /// source-and-band pattern with an integer pixel-count parameter; the alternating filter
        /// names it MaximumPixelCount.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void PixelCountOpen([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess, int PixelCount);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void PixelCountClose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess, int PixelCount);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void PixelCountAlternatingFilter([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess, int MaximumPixelCount);
        
        /// <summary>
        /// The attribute family takes a double AttributeThreshold. AttributeOpen, AttributeClose,
        /// AttributeThin and AttributeThicken share this exact signature, so only the method name
        /// tells them apart.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void AttributeOpen([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess, double AttributeThreshold);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void AttributeClose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess, double AttributeThreshold);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void AttributeThin([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess, double AttributeThreshold);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void AttributeThicken([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IImageVPA Source, int SourceBandToProcess, double AttributeThreshold);

        /// <summary>
        /// Fitted-surface pattern, repeated for five models: a get_Robust...Fit method taking
        /// GoodPixelProbability, a plain ...Fit property, Correct... taking that fit struct by
        /// reference, and RobustCorrect... taking the probability. The robust getter has a
        /// parameter, so it is declared as a SpecialName method, not as a property.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.CompilerServices.SpecialName()]
        SPlanarFit get_RobustPlanarFit(double GoodPixelProbability);
        
        /// <summary>
        /// Parameterless form of the planar fit. It returns SPlanarFit by value, so the caller
        /// holds a copy that later native work does not change.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1610809345)]
        SPlanarFit PlanarFit {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Takes the same SPlanarFit type that PlanarFit and get_RobustPlanarFit return, so a fit
        /// can be read, inspected or edited, then applied. ref means the native side gets a pointer
        /// to the caller's struct and may write back into it.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void CorrectPlanar(ref SPlanarFit Fit);
        
        /// <summary>
        /// Takes only the probability, so any fitting is left to the native object and the fitted
        /// parameters are not returned.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void RobustCorrectPlanar(double GoodPixelProbability);

        /// <summary>
        /// Biquadratic model of the same fitted-surface pattern: the robust getter with
        /// GoodPixelProbability.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.CompilerServices.SpecialName()]
        SBiquadraticFit get_RobustBiquadraticFit(double GoodPixelProbability);
        
        /// <summary>
        /// Parameterless biquadratic fit, returned by value as SBiquadraticFit.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1610809349)]
        SBiquadraticFit BiquadraticFit {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Applies a caller-supplied SBiquadraticFit passed by reference, the struct type both
        /// biquadratic getters return.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void CorrectBiquadratic(ref SBiquadraticFit Fit);
        
        /// <summary>
        /// Biquadratic correction driven by the probability alone; no fit parameters come back.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void RobustCorrectBiquadratic(double GoodPixelProbability);

        /// <summary>
        /// Bicubic model of the fitted-surface pattern, with the same probability parameter.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.CompilerServices.SpecialName()]
        SBicubicFit get_RobustBicubicFit(double GoodPixelProbability);
        
        /// <summary>
        /// Parameterless bicubic fit, returned by value as SBicubicFit.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1610809353)]
        SBicubicFit BicubicFit {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Applies an SBicubicFit by reference, matching what both bicubic getters return.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void CorrectBicubic(ref SBicubicFit Fit);

        /// <summary>
        /// Bicubic correction from the probability alone.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void RobustCorrectBicubic(double GoodPixelProbability);

        /// <summary>
        /// Hemisphere model of the fitted-surface pattern.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.CompilerServices.SpecialName()]
        SHemisphereFit get_RobustHemisphereFit(double GoodPixelProbability);
        
        /// <summary>
        /// Parameterless hemisphere fit, returned by value as SHemisphereFit.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1610809357)]
        SHemisphereFit HemisphereFit {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Applies an SHemisphereFit by reference.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void CorrectHemisphere(ref SHemisphereFit Fit);
        
        /// <summary>
        /// Hemisphere correction from the probability alone.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void RobustCorrectHemisphere(double GoodPixelProbability);

        /// <summary>
        /// Angled-hemisphere model, the last of the five fitted-surface groups.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.CompilerServices.SpecialName()]
        SAngledHemisphereFit get_RobustAngledHemisphereFit(double GoodPixelProbability);
        
        /// <summary>
        /// Parameterless angled-hemisphere fit, returned by value as SAngledHemisphereFit.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1610809361)]
        SAngledHemisphereFit AngledHemisphereFit {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Applies an SAngledHemisphereFit by reference.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void CorrectAngledHemisphere(ref SAngledHemisphereFit Fit);

        /// <summary>
        /// Angled-hemisphere correction from the probability alone; it is the interface's last
        /// vtable slot, so new members would have to follow it.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void RobustCorrectAngledHemisphere(double GoodPixelProbability);
    }

    /// <summary>
    /// Single-method IUnknown-based interface for drawing onto a target picture. Anything
    /// implementing the native interface with this one slot can be handed to code that expects
    /// IGraphicOverlay.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport()]
    [global::System.Runtime.InteropServices.Guid("1B7B53D4-6591-41B2-AB91-11D32A362C7B")]
    [global::System.Runtime.InteropServices.InterfaceType(((short)(1)))]
    public interface IGraphicOverlay {
        /// <summary>
        /// Picture goes as an interface pointer and the destination device context as a 32-bit
        /// integer handle. Nothing is returned, so drawing is the whole effect.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Render([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] IPictureEx Picture, int hdcDest);
    }

    /// <summary>
    /// Histogram object with statistics, smoothing and threshold search. ComConversionLoss matches
    /// the three IntPtr parameters below, whose element type and length are not described to the
    /// marshaller. Every method returns void and hands back values through ref parameters, so
    /// callers declare and initialise a variable for each result.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport()]
    [global::System.Runtime.InteropServices.ComConversionLoss()]
    [global::System.Runtime.InteropServices.InterfaceType(((short)(1)))]
    [global::System.Runtime.InteropServices.Guid("043AF74B-58EE-45FF-B04B-BE65FE2F9787")]
    public interface IHistogram {
        /// <summary>
        /// Builds the histogram from a bin count and a Left and Right bound, which the location and
        /// bin conversion methods later map between.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Create(int NumberOfBins, double Left, double Right);
        
        /// <summary>
        /// Seeds this object from a FiberHistogram, the type that IFiberImageProcess.Histogram
        /// returns, so an image's histogram can be loaded here.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void CreateFromHistogram([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] FiberHistogram Histogram);
        
        /// <summary>
        /// Takes and returns nothing. It clears counts in place and keeps the bin layout set by
        /// Create.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Zero();
        
        /// <summary>
        /// Getter-style methods that write the bin count and the Left and Right bounds into ref
        /// variables instead of returning them.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void NumberOfBins(ref int pVal);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Left(ref double pVal);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Right(ref double pVal);
        
        /// <summary>
        /// Raw pointer into caller-owned unmanaged memory. The runtime neither allocates nor checks
        /// its length, so the caller must supply a buffer large enough for what the native side
        /// writes.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Bins(System.IntPtr Bins);
        
        /// <summary>
        /// Automatic threshold searches. Each writes its chosen Threshold into a ref variable; this
        /// one also writes a Separation value. The minimum-probability pairs bound how much mass
        /// each side of the threshold must hold.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void AutoThresholdMinimizeVariance(double MinimumProbabilityLeft, double MinimumProbabilityRight, ref double Threshold, ref double Separation);
        
        /// <summary>
        /// Writes two thresholds, Left and Right, from trim amounts at each end. The parameters
        /// alternate trim then result, so argument order matters.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void AutoThresholdTrim(double TrimLeft, ref double Left, double TrimRight, ref double Right);
        
        /// <summary>
        /// Search guided by the two trim amounts, writing one threshold.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void AutoThresholdSearchForMinimum(double TrimLeft, double TrimRight, ref double Threshold);
        
        /// <summary>
        /// Same minimum-probability inputs as the variance search, writing only the threshold.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void AutoThresholdGaussianMixture(double MinimumProbabilityLeft, double MinimumProbabilityRight, ref double Threshold);
        
        /// <summary>
        /// Entropy-based search with the same pair of minimum probabilities.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void AutoThresholdMaximizeEntropy(double MinimumProbabilityLeft, double MinimumProbabilityRight, ref double Threshold);
        
        /// <summary>
        /// One-sided search: it takes only a right-hand trim, unlike the other searches, which take
        /// values for both ends.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void AutoThresholdExponential(double TrimRight, ref double Threshold);

        /// <summary>
        /// Summary statistics, each written into one ref double. MaximumCount is the only one
        /// returned as an integer.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Entropy(ref double Entropy);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Skew(ref double Skew);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Kurtosis(ref double Kurtosis);
        
        /// <summary>
        /// The integer result suggests a bin count, unlike the double-valued statistics around it.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void MaximumCount(ref int MaximumCount);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Mean(ref double Mean);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Median(ref double Median);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Mode(ref double Mode);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Variance(ref double Variance);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Minimum(ref double Minimum);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Maximum(ref double Maximum);
        
        /// <summary>
        /// Trim-dependent mean and standard deviation, written into two ref doubles in one call.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetTrimmedStatistics(double Trim, ref double Mean, ref double StandardDeviation);
        
        /// <summary>
        /// Median and median absolute deviation in one call, with no trim parameter.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetMedianStatistics(ref double Median, ref double MedianAbsoluteDeviation);
        
        /// <summary>
        /// Bin is a double, so fractional bin positions convert as well as whole bins.
        /// LocationToBin is the reverse conversion and also writes a double.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void BinToLocation(double Bin, ref double Location);
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void LocationToBin(double dLocation, ref double Bin);
        
        /// <summary>
        /// Writes two coefficients, A and B, for the bin-to-location conversion, so callers can
        /// convert many values without one native call per value.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetBinToLocationMapping(ref double A, ref double B);
        
        /// <summary>
        /// Smooth3, Smooth5, Smooth7 and Smooth9 take no arguments and change the bins in place.
        /// The digit in each name is the only thing that differs between them.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Smooth3();
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Smooth5();
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Smooth7();
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Smooth9();
        
        /// <summary>
        /// Takes Left and Right by value and returns nothing, so it changes the histogram in place;
        /// the IHistogram.Trim method and the IFiberImageProcess Threshold method are unrelated
        /// members.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Trim(double Left, double Right);
        
        /// <summary>
        /// Takes and returns nothing. Its effect is seen only through later calls on the same
        /// object.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Decompose();
        
        /// <summary>
        /// Writes into a caller-allocated unmanaged buffer, with the same ownership and sizing
        /// rules as Bins.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DetailBins(System.IntPtr DetailBins);
        
        /// <summary>
        /// Same buffer contract as DetailBins. It is the final slot of IHistogram.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SmoothBins(System.IntPtr SmoothBins);
    }
}
