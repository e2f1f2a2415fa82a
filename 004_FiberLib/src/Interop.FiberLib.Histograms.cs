/*
 * Declares the managed view of a native histogram component reached through COM. A picture
 * interface builds a histogram and reports statistics and automatic thresholds; it also smooths,
 * trims and renders the histogram. A dialog interface shows such a picture, and a callback
 * interface is called by the dialog when a threshold is adjusted or the dialog closes. Every
 * interface is IUnknown-based, so each call goes through a vtable slot chosen by declaration
 * order, and member order must match the native layout. A dialog receives a picture through Create
 * or DoModal. A sink registered with Advise is removed by passing the returned cookie to Unadvise.
 */
namespace FiberLib {
    using System;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// PreserveSig is not applied, so each method's native HRESULT is hidden behind void. A failing
    /// HRESULT is raised as a managed exception, and every result comes back through a ref
    /// parameter instead of a return value.
    /// </summary>
    [ComImportAttribute()]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [GuidAttribute("433253CF-8BED-46FB-864E-F2B99CA5930D")]
    public interface IHistogramPicture : IHistogram {
        
        void Create(int NumberOfBins, double Left, double Right);
        
        void CreateFromHistogram([MarshalAs(UnmanagedType.Interface)] FiberHistogram Histogram);
        
        void Zero();
        
        /// <summary>
        /// C# requires a ref argument to be definitely assigned, so callers must initialise the
        /// variable before the call even though only the callee's written value matters.
        /// </summary>
        void NumberOfBins(ref int pVal);
        
        void Left(ref double pVal);
        
        void Right(ref double pVal);
        
        /// <summary>
        /// A raw IntPtr is passed unchanged, so the marshaller neither copies nor checks length.
        /// The caller owns the memory and is responsible for its size and lifetime for the length
        /// of the call.
        /// </summary>
        void Bins(System.IntPtr Bins);
        
        /// <summary>
        /// Each automatic-threshold method takes its tuning values by value and returns its results
        /// through the ref parameters, which must be assigned before the call.
        /// </summary>
        void AutoThresholdMinimizeVariance(double MinimumProbabilityLeft, double MinimumProbabilityRight, ref double Threshold, ref double Separation);
        
        void AutoThresholdTrim(double TrimLeft, ref double Left, double TrimRight, ref double Right);
        
        void AutoThresholdSearchForMinimum(double TrimLeft, double TrimRight, ref double Threshold);
        
        void AutoThresholdGaussianMixture(double MinimumProbabilityLeft, double MinimumProbabilityRight, ref double Threshold);
        
        void AutoThresholdMaximizeEntropy(double MinimumProbabilityLeft, double MinimumProbabilityRight, ref double Threshold);
        
        void AutoThresholdExponential(double TrimRight, ref double Threshold);
        
        void Entropy(ref double Entropy);
        
        void Skew(ref double Skew);
        
        void Kurtosis(ref double Kurtosis);
        
        void MaximumCount(ref int MaximumCount);
        
        void Mean(ref double Mean);
        
        void Median(ref double Median);
        
        void Mode(ref double Mode);
        
        void Variance(ref double Variance);
        
        void Minimum(ref double Minimum);
        
        void Maximum(ref double Maximum);
        
        void GetTrimmedStatistics(double Trim, ref double Mean, ref double StandardDeviation);
        
        void GetMedianStatistics(ref double Median, ref double MedianAbsoluteDeviation);
        
        /// <summary>
        /// Bin positions are doubles, so fractional bin positions pass through both conversions
        /// without rounding at the interop boundary.
        /// </summary>
        void BinToLocation(double Bin, ref double Location);
        
        void LocationToBin(double dLocation, ref double Bin);
        
        void GetBinToLocationMapping(ref double A, ref double B);
        
        void Smooth3();
        
        void Smooth5();
        
        void Smooth7();
        
        void Smooth9();
        
        void Trim(double Left, double Right);
        
        void Decompose();
        
        /// <summary>
        /// Like Bins, these take raw addresses with no marshalling checks, so the caller supplies
        /// and keeps ownership of the buffers.
        /// </summary>
        void DetailBins(System.IntPtr DetailBins);
        
        void SmoothBins(System.IntPtr SmoothBins);
        
        /// <summary>
        /// The device context and destination rectangle are plain 32-bit integers, passed to the
        /// native side as they are.
        /// </summary>
        void Render(int hdcDest, int DestX, int DestY, int DestWidth, int DestHeight);
        
        void EnableThreshold(double dThreshold);
        
        void DisableThreshold();
        
        void Threshold(ref double Threshold);
        
        void EnableThresholdRange(double dLower, double dUpper, int Inside);
        
        void DisableThresholdRange();
        
        void GetThresholdRange(ref double Lower, ref double Upper, ref int Inside);
        
        /// <summary>
        /// DispId values have no effect on calls through this IUnknown interface. Each property's
        /// get and set accessors take their own vtable slots, in the order shown, so moving them
        /// shifts every later slot.
        /// </summary>
        [DispIdAttribute(1610743815)]
        XAxisType XAxis {
            get;
            [param: In()]
            set;
        }
        
        [DispIdAttribute(1610743817)]
        int StartBin {
            get;
            [param: In()]
            set;
        }
        
        [DispIdAttribute(1610743819)]
        int StopBin {
            get;
            [param: In()]
            set;
        }
        
        void ResetStartStopBins();
    }

    /// <summary>
    /// Each delegate's parameter list matches one method of IHistogramDialogEvents.
    /// ComVisible(false) keeps the delegate types out of COM registration.
    /// </summary>
    [ComVisibleAttribute(false)]
    public delegate void IHistogramDialogEvents_OnAdjustThresholdEventHandler([MarshalAs(UnmanagedType.Interface)] IHistogramPicture Histogram, double dThreshold);

    [ComVisibleAttribute(false)]
    public delegate void IHistogramDialogEvents_OnCloseEventHandler();

    [ComVisibleAttribute(false)]
    public delegate void IHistogramDialogEvents_OnAdjustThresholdAndParameterEventHandler([MarshalAs(UnmanagedType.Interface)] IHistogramPicture Histogram, ref double Threshold, double Parameter);

    /// <summary>
    /// A managed class implementing this interface can be handed to IHistogramDialog.Advise, and
    /// the native dialog then calls back into it through these slots.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("00C24BD9-F038-4D57-8233-F83BEC542ACA")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IHistogramDialogEvents {
        
        void OnAdjustThreshold([MarshalAs(UnmanagedType.Interface)] IHistogramPicture Histogram, double dThreshold);
        
        /// <summary>
        /// Threshold is passed by reference, so the handler can change the value, and the changed
        /// value is marshalled back to the dialog when the call returns.
        /// </summary>
        void OnAdjustThresholdAndParameter([MarshalAs(UnmanagedType.Interface)] IHistogramPicture Histogram, ref double Threshold, double Parameter);
        
        void OnClose();
    }

    /// <summary>
    /// The same members as IHistogramPicture are listed again, in the same order with the same
    /// DispIds. A ComImport interface that inherits another gets its vtable from its own
    /// declarations, and the matching list keeps each slot where the native side expects it.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("27834096-9657-488A-BF8F-3EFE4FC08228")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IHistogramPictureSD : IHistogramPicture {
        
        void Create(int NumberOfBins, double Left, double Right);
        
        void CreateFromHistogram([MarshalAs(UnmanagedType.Interface)] FiberHistogram Histogram);
        
        void Zero();
        
        void NumberOfBins(ref int pVal);
        
        void Left(ref double pVal);
        
        void Right(ref double pVal);
        
        void Bins(System.IntPtr Bins);
        
        void AutoThresholdMinimizeVariance(double MinimumProbabilityLeft, double MinimumProbabilityRight, ref double Threshold, ref double Separation);
        
        void AutoThresholdTrim(double TrimLeft, ref double Left, double TrimRight, ref double Right);
        
        void AutoThresholdSearchForMinimum(double TrimLeft, double TrimRight, ref double Threshold);
        
        void AutoThresholdGaussianMixture(double MinimumProbabilityLeft, double MinimumProbabilityRight, ref double Threshold);
        
        void AutoThresholdMaximizeEntropy(double MinimumProbabilityLeft, double MinimumProbabilityRight, ref double Threshold);
        
        void AutoThresholdExponential(double TrimRight, ref double Threshold);
        
        void Entropy(ref double Entropy);
        
        void Skew(ref double Skew);
        
        void Kurtosis(ref double Kurtosis);
        
        void MaximumCount(ref int MaximumCount);
        
        void Mean(ref double Mean);
        
        void Median(ref double Median);
        
        void Mode(ref double Mode);
        
        void Variance(ref double Variance);
        
        void Minimum(ref double Minimum);
        
        void Maximum(ref double Maximum);
        
        void GetTrimmedStatistics(double Trim, ref double Mean, ref double StandardDeviation);
        
        void GetMedianStatistics(ref double Median, ref double MedianAbsoluteDeviation);
        
        void BinToLocation(double Bin, ref double Location);
        
        void LocationToBin(double dLocation, ref double Bin);
        
        void GetBinToLocationMapping(ref double A, ref double B);
        
        void Smooth3();
        
        void Smooth5();
        
        void Smooth7();
        
        void Smooth9();
        
        void Trim(double Left, double Right);
        
        void Decompose();
        
        void DetailBins(System.IntPtr DetailBins);
        
        void SmoothBins(System.IntPtr SmoothBins);
        
        void Render(int hdcDest, int DestX, int DestY, int DestWidth, int DestHeight);
        
        void EnableThreshold(double dThreshold);
        
        void DisableThreshold();
        
        void Threshold(ref double Threshold);
        
        void EnableThresholdRange(double dLower, double dUpper, int Inside);
        
        void DisableThresholdRange();
        
        void GetThresholdRange(ref double Lower, ref double Upper, ref int Inside);
        
        /// <summary>
        /// Same accessor slot order as in IHistogramPicture; both lists must change together.
        /// </summary>
        [DispIdAttribute(1610743815)]
        XAxisType XAxis {
            get;
            [param: In()]
            set;
        }
        
        [DispIdAttribute(1610743817)]
        int StartBin {
            get;
            [param: In()]
            set;
        }
        
        [DispIdAttribute(1610743819)]
        int StopBin {
            get;
            [param: In()]
            set;
        }
        
        void ResetStartStopBins();
    }

    /// <summary>
    /// Window handles are passed as 32-bit integers, and the picture goes across as an interface
    /// pointer. The dialog works on the picture object it is given, not on a managed copy.
    /// </summary>
    [ComImportAttribute()]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [GuidAttribute("4FC6E0FA-8ECA-4E79-8593-1EE05CFE8EC0")]
    public interface IHistogramDialog {
        
        /// <summary>
        /// The track flags are ints, not bools, so they marshal as plain 32-bit values; the caller
        /// chooses the nonzero value.
        /// </summary>
        void EnableAdjustThreshold(double InitialThreshold, int bTrack);
        
        /// <summary>
        /// ParameterName is marshalled as a BSTR allocated for the call. ParameterLower and
        /// ParameterUpper are passed alongside InitialParameter with no managed-side range check.
        /// </summary>
        void EnableAdjustThresholdAndParameter(double InitialThreshold, int bTrack, double InitialParameter, double ParameterLower, double ParameterUpper, [MarshalAs(UnmanagedType.BStr)] string ParameterName, int TrackParameter);
        
        void Create(int Parent, [MarshalAs(UnmanagedType.Interface)] IHistogramPicture Histogram, [MarshalAs(UnmanagedType.BStr)] string Title);
        
        void DoModal(int Parent, [MarshalAs(UnmanagedType.Interface)] IHistogramPicture Histogram, [MarshalAs(UnmanagedType.BStr)] string Title);
        
        void HWND(ref int HWND);
        
        /// <summary>
        /// The returned int is the cookie for this sink registration, and it must be kept to end
        /// the registration later.
        /// </summary>
        int Advise([MarshalAs(UnmanagedType.Interface)] IHistogramDialogEvents HistogramDialogEvents);
        
        /// <summary>
        /// Takes the cookie returned by Advise; any other value does not name a registration made
        /// here.
        /// </summary>
        void Unadvise(int Cookie);
        
        void Refresh();
    }
}
