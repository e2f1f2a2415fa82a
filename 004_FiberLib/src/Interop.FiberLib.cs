#pragma warning disable 1591

namespace FiberLib
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    
    
    /// <summary>
    /// Histogram object whose every member forwards to the native object, so all bin data and
    /// settings persist between calls on the same instance and are not visible from managed code.
    /// ComConversionLoss marks that some of its signatures use IntPtr where a typed pointer could
    /// not be represented in metadata.
    /// </summary>
    [ComImport()]
    [Guid("9CC2D5EE-E548-46B4-86D0-6D11326DA63F")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComConversionLoss()]
    public class FiberHistogramClass : IHistogram, FiberHistogram
    {
        /// <summary>
        /// Takes the bin count and the Left and Right bounds of the value range in one call; the
        /// native object decides what happens when the count is zero or negative or Left is not
        /// below Right.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Create(int NumberOfBins, double Left, double Right);
        
        /// <summary>
        /// Passes another histogram as a COM interface pointer rather than a copy of its bins, so
        /// the source must be a live FiberHistogram object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void CreateFromHistogram([MarshalAs(UnmanagedType.Interface)] FiberHistogram Histogram);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Zero();
        
        /// <summary>
        /// Reports the bin count through a ref parameter instead of a return value, so callers
        /// declare and initialize an int first and read it after the call; Left and Right below
        /// follow the same pattern for the range bounds.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void NumberOfBins(ref int pVal);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Left(ref double pVal);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Right(ref double pVal);
        
        /// <summary>
        /// The pointer is passed by value, so the native side cannot hand back a new buffer;
        /// whatever is exchanged goes through memory at that address, which the caller must own,
        /// size for at least NumberOfBins values of the element type the native side expects, and
        /// keep alive for the call, for example with a pinned array or Marshal.AllocHGlobal.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Bins(IntPtr Bins);
        
        /// <summary>
        /// Takes two probability limits by value and writes two results, the chosen threshold and a
        /// separation figure, back through ref, so one call yields both values from the current
        /// bins.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void AutoThresholdMinimizeVariance(double MinimumProbabilityLeft, double MinimumProbabilityRight, ref double Threshold, ref double Separation);
        
        /// <summary>
        /// The ref outputs are interleaved with their inputs: TrimLeft feeds Left and TrimRight
        /// feeds Right, so argument order matters when calling positionally.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void AutoThresholdTrim(double TrimLeft, ref double Left, double TrimRight, ref double Right);
        
        /// <summary>
        /// Unlike the trim method above, the two trim amounts here yield a single threshold written
        /// through the last ref parameter.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void AutoThresholdSearchForMinimum(double TrimLeft, double TrimRight, ref double Threshold);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void AutoThresholdGaussianMixture(double MinimumProbabilityLeft, double MinimumProbabilityRight, ref double Threshold);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void AutoThresholdMaximizeEntropy(double MinimumProbabilityLeft, double MinimumProbabilityRight, ref double Threshold);
        
        /// <summary>
        /// Takes only a right-side trim, unlike the other threshold methods, which take left and
        /// right limits.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void AutoThresholdExponential(double TrimRight, ref double Threshold);
        
        /// <summary>
        /// Each single-statistic getter from here through Maximum writes its result through one ref
        /// double, except MaximumCount, which writes an int.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Entropy(ref double Entropy);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Skew(ref double Skew);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Kurtosis(ref double Kurtosis);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void MaximumCount(ref int MaximumCount);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Mean(ref double Mean);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Median(ref double Median);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Mode(ref double Mode);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Variance(ref double Variance);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Minimum(ref double Minimum);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Maximum(ref double Maximum);
        
        /// <summary>
        /// One native call yields two trimmed figures, saving a second pass over the bins when both
        /// are needed.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GetTrimmedStatistics(double Trim, ref double Mean, ref double StandardDeviation);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GetMedianStatistics(ref double Median, ref double MedianAbsoluteDeviation);
        
        /// <summary>
        /// Bin positions are doubles, so fractional bins are accepted and returned; LocationToBin
        /// below goes the other way, and a round trip such as bin 2.5 to a location and back is
        /// expected to land on 2.5 only if the native mapping is invertible at that point.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void BinToLocation(double Bin, ref double Location);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void LocationToBin(double dLocation, ref double Bin);
        
        /// <summary>
        /// Exposes the two coefficients of the bin-to-location relation through ref parameters so
        /// callers can map many values without one native call each.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GetBinToLocationMapping(ref double A, ref double B);
        
        /// <summary>
        /// These four smoothing calls take no arguments and return nothing, so they can only change
        /// the bins held by the native object in place.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Smooth3();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Smooth5();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Smooth7();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Smooth9();
        
        /// <summary>
        /// Trim takes both bounds by value and writes nothing back, so any result stays inside the
        /// native object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Trim(double Left, double Right);
        
        /// <summary>
        /// Decompose writes nothing back; the DetailBins and SmoothBins buffers below use the same
        /// caller-supplied pointer pattern as Bins.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Decompose();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void DetailBins(IntPtr DetailBins);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void SmoothBins(IntPtr SmoothBins);
    }
    
    /// <summary>
    /// Dialog class that also exposes COM connection-point events: ComSourceInterfaces names the
    /// event interface, and IHistogramDialogEvents_Event lets C# handlers be attached with +=
    /// through the runtime's event plumbing.
    /// </summary>
    [ComImport()]
    [Guid("BC6A61F4-18F5-48FE-BA43-C9B34EB702B0")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("FiberLib.IHistogramDialogEvents\0\0")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class FiberHistogramDialogClass : IHistogramDialog, FiberHistogramDialog, IHistogramDialogEvents_Event
    {
        /// <summary>
        /// Event accessors are extern, so adding or removing a handler is carried out by the
        /// runtime against the native connection point, not by a managed delegate field.
        /// </summary>
        public virtual extern event IHistogramDialogEvents_OnAdjustThresholdEventHandler OnAdjustThreshold;
        public virtual extern event IHistogramDialogEvents_OnAdjustThresholdAndParameterEventHandler OnAdjustThresholdAndParameter;
        public virtual extern event IHistogramDialogEvents_OnCloseEventHandler OnClose;

        /// <summary>
        /// The tracking flag is an int rather than bool, so callers pass 0 for off and a nonzero
        /// value for on.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void EnableAdjustThreshold(double InitialThreshold, int bTrack);
        
        /// <summary>
        /// The parameter name crosses as a BSTR, and both track flags are ints, as in the
        /// single-threshold variant.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void EnableAdjustThresholdAndParameter(double InitialThreshold, int bTrack, double InitialParameter, double ParameterLower, double ParameterUpper, [MarshalAs(UnmanagedType.BStr)] string ParameterName, int TrackParameter);
        
        /// <summary>
        /// Create and DoModal take the same three arguments; the parent window handle crosses as an
        /// int and the histogram as a COM interface pointer.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Create(int Parent, [MarshalAs(UnmanagedType.Interface)] IHistogramPicture Histogram, [MarshalAs(UnmanagedType.BStr)] string Title);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void DoModal(int Parent, [MarshalAs(UnmanagedType.Interface)] IHistogramPicture Histogram, [MarshalAs(UnmanagedType.BStr)] string Title);
        
        /// <summary>
        /// Returns the dialog's window handle through a ref int.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void HWND(ref int HWND);
        
        /// <summary>
        /// Subscribes an event sink directly and returns a cookie; that same int must be handed to
        /// Unadvise to detach that sink, so callers keep it for the dialog's lifetime.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern int Advise([MarshalAs(UnmanagedType.Interface)] IHistogramDialogEvents HistogramDialogEvents);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Unadvise(int Cookie);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Refresh();
    }
    
    /// <summary>
    /// Image class that raises a render event through the IPictureExEvents connection point and
    /// exposes banded pixel data through IImageVPAEx.
    /// </summary>
    [ComImport()]
    [Guid("AA7A9966-C648-40D2-8BC7-8D5367631BCE")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("FiberLib.IPictureExEvents\0\0")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class FiberImageClass : IImageVPAEx, FiberImage, IPictureExEvents_Event
    {
        public virtual extern event IPictureExEvents_OnRenderEventHandler OnRender;

        /// <summary>
        /// Writes all three dimensions through ref parameters in one call; BandIndex arguments
        /// elsewhere count against the Bands value reported here.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Dimensions(ref int Bands, ref int Width, ref int Height);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void DataType(int BandIndex, ref int DataType);
        
        /// <summary>
        /// hBase is by ref, so the native side can write a pointer into the caller's variable,
        /// while hVPA is passed by value and can only address caller-owned memory.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void VPA(int BandIndex, ref IntPtr hBase, IntPtr hVPA);
        
        /// <summary>
        /// GetCoords fills a caller-provided TCoordinateMap through ref, while SetCoords receives a
        /// copy of the struct by value, so later changes to the caller's struct do not reach the
        /// image until SetCoords is called again.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GetCoords(ref TCoordinateMap CoordinateMap);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void SetCoords(TCoordinateMap CoordinateMap);
    }
    
    /// <summary>
    /// View class whose DefaultMember attribute names ShowStatusBar, a member this class body does
    /// not declare; its events arrive through the IImageViewEventsDisp dispatch interface.
    /// </summary>
    [ComImport()]
    [Guid("C35E3781-66F8-4DEE-B487-451882355339")]
    [ClassInterface(ClassInterfaceType.None)]
    [DefaultMember("ShowStatusBar")]
    [ComSourceInterfaces("FiberLib.IImageViewEventsDisp\0\0")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class FiberImageViewClass : IImageViewDisp, FiberImageView, IImageViewEventsDisp_Event
    {
        /// <summary>
        /// Mouse-move and tooltip notifications are forwarded by the runtime from the native
        /// connection point, like the dialog events.
        /// </summary>
        public virtual extern event IImageViewEventsDisp_OnMouseMoveEventHandler OnMouseMove;
        public virtual extern event IImageViewEventsDisp_OnToolTipEventHandler OnToolTip;

        /// <summary>
        /// DispId 4 fixes the dispatch identifier used when Refresh is invoked through IDispatch,
        /// so it must stay in step with the native interface.
        /// </summary>
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Refresh();
    }
    
    /// <summary>
    /// Caliper that samples an image band along a segment; its data getters use raw pointers, hence
    /// ComConversionLoss.
    /// </summary>
    [ComImport()]
    [Guid("FC84052A-A631-4A6D-9FD1-9EAAA7783BA3")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComConversionLoss()]
    public class FiberLineCaliperClass : ILineCaliper, FiberLineCaliper
    {
        /// <summary>
        /// The image is an in-only interface pointer, and the band index plus the two endpoints fix
        /// the sampled segment.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Create([In] [MarshalAs(UnmanagedType.Interface)] IImageVPA Image, int lBandIndex, double X1, double Y1, double X2, double Y2);
        
        /// <summary>
        /// Count is passed by reference, so the native side can read the caller's value and write a
        /// new one back, while the data travels through the caller's buffer; GetFiltered uses the
        /// same contract.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GetData(IntPtr Data, ref int Count);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GetFiltered(IntPtr Filtered, ref int Count);
        
        /// <summary>
        /// Converts a position along the sampled segment into image X and Y written through ref.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void LocationToCoordinates(double Location, ref double X, ref double Y);
    }
    
    /// <summary>
    /// Overlay that stores a segment and draws it onto a picture.
    /// </summary>
    [ComImport()]
    [Guid("31A46664-0854-4433-88AA-EB0F8CEE1204")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class FiberLineGraphicOverlayClass : ILineGraphicOverlay, FiberLineGraphicOverlay
    {
        /// <summary>
        /// The device context handle crosses as an int next to the target picture; the text
        /// overlay's Render has the same signature.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Render([MarshalAs(UnmanagedType.Interface)] IPictureEx Picture, int hdcDest);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Create(double X1, double Y1, double X2, double Y2);
        
        /// <summary>
        /// Get reads back the four coordinates given to Create, each through its own ref double.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Get(ref double X1, ref double Y1, ref double X2, ref double Y2);
    }
    
    /// <summary>
    /// Polygon class; Smooth and ConvexHull return new polygon objects rather than changing this
    /// one.
    /// </summary>
    [ComImport()]
    [Guid("E0AF5E0B-FB80-4687-B204-943EBC39CFF8")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComConversionLoss()]
    public class FiberPolygonClass : IPolygon, FiberPolygon
    {
        /// <summary>
        /// The single ref SVertice passes an address, not an array, so NumberOfVertices is the only
        /// size the native side receives and callers usually pass the first element of an array
        /// that holds at least that many vertices.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Create(int NumberOfVertices, ref SVertice Vertices);
        
        /// <summary>
        /// Returns a fresh FiberPolygon interface, so the caller ends up holding a second COM
        /// object alongside the source.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern FiberPolygon Smooth(double Tolerance);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void NumberOfVertices(ref int NumberOfVertices);
        
        /// <summary>
        /// Vertices is a by-value pointer to caller memory where the vertex at Index is exchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Vertice(int Index, IntPtr Vertices);
        
        /// <summary>
        /// SpecialName marks this as the getter of a property that takes arguments; C# cannot use
        /// such a property with property syntax, so callers invoke get_SubtendedAngle with the
        /// reference point directly.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [SpecialName()]
        public virtual extern double get_SubtendedAngle(double XReference, double YReference);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GetCentroid(ref double XCentroid, ref double YCentroid);
        
        /// <summary>
        /// Writes both endpoints of the diameter and its length in one call, five ref outputs in
        /// all.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GetDiameter(ref double X1, ref double Y1, ref double X2, ref double Y2, ref double Diameter);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GetDistancesFromPoint(double XReference, double YReference, ref double XNearest, ref double YNearest, ref double NearestDistance, ref double XFarthest, ref double YFarthest, ref double FarthestDistance);
        
        /// <summary>
        /// Takes a probability as input and writes the circle centre, radius and fit error through
        /// ref.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void RobustCircleFit(double GoodVerticeProbability, ref double XCenter, ref double YCenter, ref double Radius, ref double Error);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern FiberPolygon ConvexHull();
        
        /// <summary>
        /// Bounds come back as four doubles in Left, Top, Right, Bottom order.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GetBounds(ref double Left, ref double Top, ref double Right, ref double Bottom);
    }
    
    /// <summary>
    /// Region-of-interest class built from a rectangle, an oriented rectangle or a circle, each
    /// clipped against the image size passed in.
    /// </summary>
    [ComImport()]
    [Guid("BC786B12-4454-4230-86D9-B49519E208BF")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class FiberShapeRegionOfInterestClass : IShapeRegionOfInterest, FiberShapeRegionOfInterest
    {
        /// <summary>
        /// Run start and end positions for one row are exchanged through two caller-supplied
        /// pointers rather than returned as arrays.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GetRowRuns(int Row, IntPtr hBegin, IntPtr hEnd);
        
        /// <summary>
        /// The plain rectangle uses integer pixel edges, while the oriented and circle variants
        /// below take double geometry.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void CreateRectangle(int ImageWidth, int ImageHeight, int lLeft, int lTop, int lRight, int lBottom);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void CreateOrientedRectangle(int ImageWidth, int ImageHeight, double RectangleWidth, double RectangleHeight, double RectangleOrientation, double RectangleXCenter, double RectangleYCenter);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void CreateOrientedRectangleFromCenterLine(int ImageWidth, int ImageHeight, double X1, double Y1, double X2, double Y2, double RectangleWidth);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void CreateCircle(int ImageWidth, int ImageHeight, double XCenter, double YCenter, double Radius);
    }
    
    /// <summary>
    /// Spline image class; Create or Reduce takes an image band and later calls such as Smooth,
    /// Reconstruct and the edge methods act on the same native object.
    /// </summary>
    [ComImport()]
    [Guid("DB2CB075-8206-40E3-8FCA-CFC5003943D6")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class FiberSplineImageClass : ISplineImage, FiberSplineImage
    {
        /// <summary>
        /// Reads one band of the source through an in-only interface pointer.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Create([In] [MarshalAs(UnmanagedType.Interface)] IImageVPA Source, int BandIndex);
        
        /// <summary>
        /// Like Create but also takes integer reduction factors for X and Y.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Reduce([In] [MarshalAs(UnmanagedType.Interface)] IImageVPA Source, int BandIndex, int ReduceX, int ReduceY);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Smooth(double Lambda);
        
        /// <summary>
        /// Returns the kernel size as an int for the given Lambda without changing the image.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern int GetSmoothingKernelSize(double Lambda);
        
        /// <summary>
        /// Returns a new FiberImage interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern FiberImage Reconstruct();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GetPixel(double dX, double dY, ref double Value);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern FiberBitmap IdentifyRoofEdges(double dMinimumMagnitude);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern FiberBitmap IdentifyValleyEdges(double dMinimumMagnitude);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IImageVPA GetRoofEdgeOrientationImage();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IImageVPA GetValleyEdgeOrientationImage();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IImageVPA GetRoofEdgeMagnitudeImage();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IImageVPA GetValleyEdgeMagnitudeImage();
        
        /// <summary>
        /// Takes both a minimum magnitude and a seed magnitude, whereas the roof and valley
        /// variants take only a minimum, and returns the result as a bitmap interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern FiberBitmap IdentifyEdges(double dMinimumMagnitude, double dSeedMagnitude);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IImageVPA GetEdgeOrientationImage();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IImageVPA GetEdgeMagnitudeImage();
        
        /// <summary>
        /// Both arguments are interface pointers passed by ref, so the native side can store new
        /// image objects into the caller's variables; callers read hX and hY after the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Gradient([MarshalAs(UnmanagedType.Interface)] ref FiberImage hX, [MarshalAs(UnmanagedType.Interface)] ref FiberImage hY);
    }
    
    /// <summary>
    /// Structuring element kept as a native set of integer offsets; AddElement, ResetElements,
    /// Reflect, Translate and CreateDisk all change that set in place.
    /// </summary>
    [ComImport()]
    [Guid("0A872D7F-8E99-44D0-91CF-E008F8FB3092")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComConversionLoss()]
    public class FiberStructuringElementClass : IStructuringElement, FiberStructuringElement
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void AddElement(int X, int Y);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void ResetElements();
        
        /// <summary>
        /// Offsets are copied through a caller-owned buffer, which GetExtent can help size
        /// beforehand.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Elements(IntPtr Elements);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Reflect();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Translate(int X, int Y);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GetExtent(ref int Left, ref int Top, ref int Right, ref int Bottom);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void CreateDisk(double Radius);
        
        /// <summary>
        /// Takes a bit index plus begin and end pointers, the same raw-pointer pattern used by
        /// GetRowRuns.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void BinaryElements(int lBit, IntPtr hBegin, IntPtr hEnd);
    }
    
    /// <summary>
    /// Text overlay that draws a string at a position onto a picture.
    /// </summary>
    [ComImport()]
    [Guid("D51CC6A3-98FA-44AE-9505-778148FED93C")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class FiberTextGraphicOverlayClass : ITextGraphicOverlay, FiberTextGraphicOverlay
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Render([MarshalAs(UnmanagedType.Interface)] IPictureEx Picture, int hdcDest);
        
        /// <summary>
        /// The text crosses as a BSTR together with the X and Y position.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Create([MarshalAs(UnmanagedType.BStr)] string Text, double X, double Y);
    }
    
    /// <summary>
    /// Helper class for clipboard, folder selection and file stream tasks.
    /// </summary>
    [ComImport()]
    [Guid("D591CC7C-7192-4253-8485-458FEE38FE75")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class FiberVBHelperClass : IVBHelper, FiberVBHelper
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void CopyLogoToClipboard();
        
        /// <summary>
        /// Owner is a window handle passed as an int, the message crosses as a BSTR, and NewFolder
        /// is an int flag; the result is an int.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern int BrowseForFolder(int Owner, [MarshalAs(UnmanagedType.BStr)] string Message, int NewFolder);
        
        /// <summary>
        /// Returns a COM IStream over the named file; the output variant below returns a stream for
        /// writing.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IStream CreateInputStream([MarshalAs(UnmanagedType.BStr)] string FileName);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IStream CreateOutputStream([MarshalAs(UnmanagedType.BStr)] string FileName);
    }
    
    /// <summary>
    /// No member has the value 0, so default(GrayExtractMeasurementType) and an uninitialized field
    /// of this type name neither member; code that switches on it needs a default branch.
    /// </summary>
    public enum GrayExtractMeasurementType
    {
        
        GEMT_GrayLocation = 1,
        
        GEMT_GrayStatistics = 2,
    }
}
