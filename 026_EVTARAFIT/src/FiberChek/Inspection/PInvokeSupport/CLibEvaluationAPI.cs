/*
 * Declares the entry points of the native image engine library that inspection calls through
 * P/Invoke. NewProcContext returns a numeric handle that the other per-image calls take as their
 * first argument. CLibInspectionEngine calls them in this order for one handle: NewProcContext,
 * LoadInputImage, AnalyzeFiber, GetFeatureList, then ReleaseProcContext. Results come back through
 * out structures and through Int32 buffers that the caller allocates and that are marshaled in
 * both directions.
 */
using System;
using System.Runtime.InteropServices;
using EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport;

namespace EVTARA.FIT.FiberChek.Inspection.PInvokeSupport
{
    using Feature = EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.Feature;

    /// <summary>
    /// Holds only static extern declarations, so there is no instance state. The library is found
    /// by its file name when one of these methods is first called.
    /// </summary>
    public class CLibEvaluationAPI
    {
        #region Field declarations

        /// <summary>
        /// Path to C-Library.
        /// </summary>
        private const String ImageEngineLocation = "ImageEngine.dll"; // Production

        #endregion

        /// <summary>
        /// The argument is a pixel count. The inspection engine passes width times height, so each
        /// context is sized for one image.
        /// </summary>
        [DllImport(ImageEngineLocation, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern
            UInt32 NewProcContext(int maxImagePixels);

        [DllImport(ImageEngineLocation, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int ReleaseProcContext(UInt32 handle);

        /// <summary>
        /// Takes no context handle. The lookup table and the source and destination pixel arrays
        /// are passed directly.
        /// </summary>
        [DllImport(ImageEngineLocation, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int EnhanceImageContrast(UInt32 width, UInt32 height, Byte[] lookupTable, Byte[] srcImageData, Byte[] dstImageData);

        /// <summary>
        /// The header is passed by reference and the pixel bytes are passed separately, even though
        /// the caller also stores those bytes in the header's Data.
        /// </summary>
        [DllImport(ImageEngineLocation, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int LoadInputImage(UInt32 handle, [In, Out] ref IMAGE pImageHeader, Byte[] ImageData);

        /// <summary>
        /// Fills the result structure through the out parameter and takes the same control
        /// structure that AnalyzeFiber uses.
        /// </summary>
        [DllImport(ImageEngineLocation, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int FindHole(UInt32 handle, ANALYSIS_CONTROL Control, out ANALYSIS_RESULTS Results);

        // analyze the fiber image and return the feature list...
        [DllImport(ImageEngineLocation, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int AnalyzeFiber(UInt32 handle, ANALYSIS_CONTROL Control, out ANALYSIS_RESULTS Results, [In, Out] Int32[] FeatureMap);

        /// <summary>
        /// The caller passes the NumFeatures count from the analysis results as maxNumFeatures,
        /// with an array of that length for the native code to fill.
        /// </summary>
        [DllImport(ImageEngineLocation, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int GetFeatureList(UInt32 handle, int maxNumFeatures, [In, Out] Feature[] FeatureList);

        /// <summary>
        /// This call and the ones below write into a caller-supplied Int32 image buffer. An index
        /// or direction argument picks what is written, where the call has one.
        /// </summary>
        [DllImport(ImageEngineLocation)]
        public static extern int HoughImage(UInt32 handle, ANALYSIS_CONTROL Control, [In, Out] Int32[] pHoughImage, int HoughDir);

        [DllImport(ImageEngineLocation)]
        public static extern int ShowAnalysisImage(UInt32 handle, ANALYSIS_CONTROL Control, int Index, [In, Out] Int32[] pImage);

        [DllImport(ImageEngineLocation)]
        public static extern int FindScratchImage(UInt32 handle, ANALYSIS_CONTROL Control, out ANALYSIS_RESULTS Results, [In, Out] Int32[] pScratchImage, int ScratchIndex);

        [DllImport(ImageEngineLocation)]
        public static extern int ThinnedStrengthImage(UInt32 handle, ANALYSIS_CONTROL Control, [In, Out] Int32[] pImage);

        [DllImport(ImageEngineLocation)]
        public static extern int FeatureMap2Image(UInt32 handle, ANALYSIS_CONTROL Control, [In, Out] Int32[] pImage);

        [DllImport(ImageEngineLocation)]
        public static extern int GetProcBuffer(UInt32 handle, int index, [In, Out] Int32[] pImage);

        [DllImport(ImageEngineLocation)]
        public static extern int GetScratchImageBuffer(UInt32 handle, int index, [In, Out] Int32[] pImage);
    }
}
