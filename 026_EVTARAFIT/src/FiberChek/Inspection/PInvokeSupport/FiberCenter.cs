using System;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;

namespace EVTARA.FIT.FiberChek.Inspection.PInvokeSupport
{
    /// <summary>
    /// Finds and tracks the fiber in live frames with the hole finder of ImageEngine.dll
    /// (FindHole). A location in pixels of a frame is "relative"; the tracker keeps the last one
    /// "absolute", as fractions of the frame width and height, so it can be given back in the
    /// pixels of any frame size.
    /// </summary>
    public class FiberCenter : IHoleFinder, IDisposable
    {
        private double _frameWidthUM;
        private double _frameHeightUM;
        private double _umPerPixel;
        private readonly int _maxPixels;
        private readonly bool _usePInvokeHoleFinder;
        private FiberCircle _last;

        public FiberCenter(double frameWidthUM, double frameHeightUM, double umPerPixel, int maxPixels, bool usePInvokeHoleFinder)
        {
            _maxPixels = maxPixels;
            _usePInvokeHoleFinder = usePInvokeHoleFinder;
            Calibrate(frameWidthUM, frameHeightUM, umPerPixel);
        }

        /// <summary>
        /// Sets the field of view of the live frames; a known location is forgotten.
        /// </summary>
        public void Calibrate(double frameWidthUM, double frameHeightUM, double umPerPixel)
        {
            _frameWidthUM = frameWidthUM;
            _frameHeightUM = frameHeightUM;
            _umPerPixel = umPerPixel;
            _last = null;
        }

        public bool Known()
        {
            return _last != null;
        }

        /// <summary>
        /// The last tracked location in the pixels of the given frame.
        /// </summary>
        public FiberCircle Last(MicroscopeFrameData frame)
        {
            return _last == null ? null : GetRelativeLocation(_last, frame);
        }

        /// <summary>
        /// Finds the fiber and remembers where it is; an image without a fiber forgets it.
        /// </summary>
        public FiberCircle Track(MicroscopeFrameData frame, InspectionProfile profile)
        {
            FiberCircle circle = Find(frame, profile);
            _last = circle == null ? null : GetAbsoluteLocation(circle);
            return circle;
        }

        /// <summary>
        /// Finds the fiber cladding in an 8-bit frame; null when there is none.
        /// </summary>
        public FiberCircle Find(MicroscopeFrameData frame, InspectionProfile profile)
        {
            if (frame == null || frame.ImageBytes == null || !_usePInvokeHoleFinder)
                return null;

            double umPerPixel = frame.Metadata != null && frame.Metadata.MicronsPerPixel > 0 ? frame.Metadata.MicronsPerPixel : _umPerPixel;

            ANALYSIS_CONTROL control = new ANALYSIS_CONTROL();
            control.CladdingDiamUM = (float)profile.CladdingDiameter;
            control.CoreDiamUM = (float)profile.CoreDiameter;
            control.FiberKind = (int)CLibSupport.ConvertFiberTypeToFiberKind(profile.FiberType);
            control.MaxZoneDiamUM = (float)Math.Min(frame.Width * umPerPixel, frame.Height * umPerPixel);
            control.IsLowMagPass = 1;
            control.FindCenter = 1;

            UInt32 context = CLibEvaluationAPI.NewProcContext(Math.Max(_maxPixels, frame.Width * frame.Height));
            try
            {
                IMAGE image = new IMAGE((uint)frame.Width, (uint)frame.Height, (float)(umPerPixel * 1000), 0);
                image.Data = frame.ImageBytes;
                CLibEvaluationAPI.LoadInputImage(context, ref image, frame.ImageBytes);

                ANALYSIS_RESULTS results;
                if (CLibEvaluationAPI.FindHole(context, control, out results) != (int)ErrorCode.IMAGE_SUCCESS || results.FiberDiameterPix <= 0)
                    return null;

                FiberCircle circle = new FiberCircle(results.XCenterPix, results.YCenterPix, results.FiberDiameterPix / 2.0, frame.Width, frame.Height);
                circle.UMPerPixel = umPerPixel;
                return circle;
            }
            finally
            {
                CLibEvaluationAPI.ReleaseProcContext(context);
            }
        }

        /// <summary>
        /// A location in the pixels of its frame as fractions of that frame; the radius is a
        /// fraction of the width.
        /// </summary>
        public FiberCircle GetAbsoluteLocation(FiberCircle relative)
        {
            if (relative.FrameWidth <= 0 || relative.FrameHeight <= 0)
                return new FiberCircle(relative.XCenter, relative.YCenter, relative.Radius, 1.0, 1.0);

            return new FiberCircle(relative.XCenter / relative.FrameWidth, relative.YCenter / relative.FrameHeight, relative.Radius / relative.FrameWidth, 1.0, 1.0);
        }

        public FiberCircle GetRelativeLocation(FiberCircle absolute, MicroscopeFrameData frame)
        {
            FiberCircle circle = new FiberCircle(absolute.XCenter * frame.Width, absolute.YCenter * frame.Height, absolute.Radius * frame.Width, frame.Width, frame.Height);
            circle.UMPerPixel = frame.Metadata != null ? frame.Metadata.MicronsPerPixel : _umPerPixel;
            return circle;
        }

        public void Dispose()
        {
            _last = null;
        }
    }
}
