using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace EVTARA.FIT.FiberChek.Inspection.PInvokeSupport
{
    /// <summary>
    /// Conversions between the program's types and those of the native engines (ImageEngine.dll,
    /// EvalEngine.dll), the image contrast enhancement they do, and their versions.
    /// </summary>
    public static class CLibSupport
    {
        private const string ImageEngineFile = "ImageEngine.dll";
        private const string EvalEngineFile = "EvalEngine.dll";
        private const string SharedFocusFile = "SharedFocus.dll";

        private static readonly FiberKind[] _fiberKinds =
        {
            FiberKind.SIMPLEX, FiberKind.RIBBON, FiberKind.JEWEL, FiberKind.BALLLENS,
            FiberKind.CUSTOM, FiberKind.E2000, FiberKind.FLATLENS, FiberKind.SFP
        };

        private static readonly FiberType[] _fiberTypes =
        {
            FiberType.Simplex, FiberType.Ribbon, FiberType.Jewel, FiberType.BallLens,
            FiberType.Custom, FiberType.E2000, FiberType.FlatLens, FiberType.SFP
        };

        public static FiberKind ConvertFiberTypeToFiberKind(FiberType fiberType)
        {
            int i = Array.IndexOf(_fiberTypes, fiberType);
            return i < 0 ? FiberKind.UNDEFINED : _fiberKinds[i];
        }

        /// <summary>
        /// Turns the FiberKind flags a device stores with a calibration into fiber types, in
        /// FiberType order.
        /// </summary>
        public static List<FiberType> ConvertSupportedFibersToFiberTypes(int supportedFibers)
        {
            List<FiberType> fiberTypes = new List<FiberType>();
            for (int i = 0; i < _fiberKinds.Length; i++)
            {
                if ((supportedFibers & (int)_fiberKinds[i]) != 0)
                    fiberTypes.Add(_fiberTypes[i]);
            }
            return fiberTypes;
        }

        /// <summary>
        /// Probes (FBP) are the DOLPHIN optics; each bench-top (FV) model maps to its Sturgeon
        /// optics, the plain FV to the 400X one.
        /// </summary>
        public static MicroscopeType ConvertMicroscopeType(Microscopes.MicroscopeType microscopeType)
        {
            switch (microscopeType)
            {
                case Microscopes.MicroscopeType.FV:
                case Microscopes.MicroscopeType.FVi:
                    return MicroscopeType.MIC_STURGEON_2400;
                case Microscopes.MicroscopeType.FV400XL:
                case Microscopes.MicroscopeType.FV400XLi:
                    return MicroscopeType.MIC_STURGEON_2400L;
                case Microscopes.MicroscopeType.FV200X:
                case Microscopes.MicroscopeType.FV200Xi:
                    return MicroscopeType.MIC_STURGEON_2200;
                case Microscopes.MicroscopeType.FV80X:
                case Microscopes.MicroscopeType.FV80Xi:
                    return MicroscopeType.MIC_STURGEON_2080;
                default:
                    return MicroscopeType.DOLPHIN;
            }
        }

        /// <summary>
        /// Stretches the gray levels of an 8-bit image through ImageEngine.dll: levels from the
        /// darkest to the brightest one percent of the pixels are spread over the full range.
        /// Ferrule-heavy probe (sidewinder) images and ribbon fibers keep their dark end, so that
        /// the ferrule stays visible.
        /// </summary>
        public static void EnhanceImageContrast(Microscopes.MicroscopeType microscopeType, int width, int height, byte[] srcImageData, byte[] dstImageData, FiberType fiberType, bool isSidewinder)
        {
            int pixels = width * height;
            int[] histogram = new int[256];
            for (int i = 0; i < pixels; i++)
            {
                histogram[srcImageData[i]]++;
            }

            int clip = pixels / 100;
            int low = 0, high = 255, sum = 0;
            while (low < 255 && (sum += histogram[low]) <= clip) low++;
            sum = 0;
            while (high > low && (sum += histogram[high]) <= clip) high--;
            if (isSidewinder || fiberType == FiberType.Ribbon)
                low = 0;

            byte[] lookupTable = new byte[256];
            for (int level = 0; level < 256; level++)
            {
                int value = high > low ? (level - low) * 255 / (high - low) : level;
                lookupTable[level] = (byte)Math.Min(255, Math.Max(0, value));
            }

            CLibEvaluationAPI.EnhanceImageContrast((uint)width, (uint)height, lookupTable, srcImageData, dstImageData);
        }

        public static string ImageEngineVersion
        {
            get { return GetFileVersion(ImageEngineFile); }
        }

        public static string EvalEngineVersion
        {
            get { return GetFileVersion(EvalEngineFile); }
        }

        public static string SharedFocusVersion
        {
            get { return GetFileVersion(SharedFocusFile); }
        }

        /// <summary>
        /// File version of a native library beside the program, empty when it is not there or has
        /// no version resource.
        /// </summary>
        private static string GetFileVersion(string fileName)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
            if (!File.Exists(path))
                return string.Empty;
            return FileVersionInfo.GetVersionInfo(path).FileVersion ?? string.Empty;
        }
    }
}
