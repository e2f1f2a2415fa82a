/*
 * Holds a rectangle given by left, top, width and height, plus a polarity saying whether its
 * inside or outside is meant; every value is freely settable and not checked.
 */
namespace EVTARA.FIT.FiberChek.Calibrations.Calibrator
{
    public class RegionOfInterest
    {
        public RegionOfInterest(int left, int top, int width, int height, PolarityType polarity)
        {
            this.Left = left;
            this.Top = top;
            this.Width = width;
            this.Height = height;
            this.Polarity = polarity;
        }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public PolarityType Polarity { get; set; }

        public enum PolarityType
        {
            Inside,
            Outside
        }
    }
}
