using System;
using EVTARA.FIT.SST.FFOS;

namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// The circle of a fiber in a frame, in pixels of that frame. A radius of -1 means the radius
    /// is not known.
    /// </summary>
    [Serializable]
    public class FiberCircle : Circle, IFASTSerializable
    {
        public FiberCircle()
        {
        }

        public FiberCircle(double xCenter, double yCenter, double radius)
            : base(xCenter, yCenter, radius)
        {
        }

        public FiberCircle(double xCenter, double yCenter, double radius, double frameWidth, double frameHeight)
            : base(xCenter, yCenter, radius)
        {
            FrameWidth = frameWidth;
            FrameHeight = frameHeight;
        }

        /// <summary>
        /// The size in pixels of the frame the circle was found in.
        /// </summary>
        public double FrameWidth { get; set; }

        public double FrameHeight { get; set; }

        /// <summary>
        /// The scale that finding the circle gave, or 0 when unknown.
        /// </summary>
        public double UMPerPixel { get; set; }

        /// <summary>
        /// True when the point lies inside the circle or on its rim.
        /// </summary>
        public bool ContainsPoint(System.Drawing.Point point)
        {
            double dx = point.X - XCenter;
            double dy = point.Y - YCenter;
            return dx * dx + dy * dy <= Radius * Radius;
        }

        /// <summary>
        /// Creates an overlay of this circle in fractions of the frame size, which is how overlays
        /// are drawn over images of any size.
        /// </summary>
        public CircleOverlay CreateOverlay()
        {
            return new CircleOverlay(XCenter / FrameWidth, YCenter / FrameHeight, Radius / FrameWidth, 1, Color.White);
        }

        #region FAST Serialization

        public FiberCircle(BinaryReaderEx reader)
        {
            XCenter = reader.ReadDouble();
            YCenter = reader.ReadDouble();
            Radius = reader.ReadDouble();
            FrameWidth = reader.ReadDouble();
            FrameHeight = reader.ReadDouble();
            UMPerPixel = reader.ReadDouble();
        }

        public void FASTSerialize(BinaryWriterEx writer)
        {
            writer.Write(XCenter);
            writer.Write(YCenter);
            writer.Write(Radius);
            writer.Write(FrameWidth);
            writer.Write(FrameHeight);
            writer.Write(UMPerPixel);
        }

        #endregion
    }
}
