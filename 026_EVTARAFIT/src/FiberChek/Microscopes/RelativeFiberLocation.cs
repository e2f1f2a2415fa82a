using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    /// <summary>
    /// A fiber location in the pixels of a given frame (a "relative" location, see
    /// Inspection.PInvokeSupport.FiberCenter), e.g. a new view center picked on the live video.
    /// </summary>
    public class RelativeFiberLocation : FiberCircle
    {
        public RelativeFiberLocation(MicroscopeFrameData frame, double xCenter, double yCenter, double radius)
            : base(xCenter, yCenter, radius, frame.Width, frame.Height)
        {
            if (frame.Metadata != null)
                UMPerPixel = frame.Metadata.MicronsPerPixel;
        }
    }
}
