/*
 * Holds one line to draw over an image, with its ends as fractions of the image size, a pen width
 * in pixels, a colour and a tool tip text. It is written to and read from an object map under
 * fixed key names: the private map constructor reads the same seven keys that MapTo writes.
 */
using System;
using EVTARA.FIT.SST.MCOSST;

namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// A line drawn over an image. The end points are fractions of the image width (x) and
    /// height (y).
    /// </summary>
    [Serializable]
    public class LineOverlay : IObjectMappable
    {
        public LineOverlay()
        {
            // A new line draws with a one-pixel pen, and its ends all start at 0.
            PenWidthPx = 1;
        }

        public LineOverlay(double x1, double y1, double x2, double y2, double penWidthPx, Color penColor)
        {
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
            PenWidthPx = penWidthPx;
            PenColor = penColor;
        }

        public double X1 { get; set; }

        public double Y1 { get; set; }

        public double X2 { get; set; }

        public double Y2 { get; set; }

        public Color PenColor { get; set; }

        public double PenWidthPx { get; set; }

        /// <summary>
        /// The tool tip text of the line.
        /// </summary>
        public string Description { get; set; }

        #region IObjectMappable

        private LineOverlay(IObjectMap map)
            : this(map.GetDouble("X1"), map.GetDouble("Y1"), map.GetDouble("X2"), map.GetDouble("Y2"),
                   map.GetDouble("PenWidthPx"), map.GetObject<Color>("PenColor"))
        {
            Description = map.GetString("Description");
        }

        /// <summary>
        /// These key names must match the ones the map constructor reads; renaming a key on only
        /// one side breaks the reading back of saved lines.
        /// </summary>
        public void MapTo(IObjectMap map)
        {
            map.SetDouble("X1", X1);
            map.SetDouble("Y1", Y1);
            map.SetDouble("X2", X2);
            map.SetDouble("Y2", Y2);
            map.SetDouble("PenWidthPx", PenWidthPx);
            map.SetObject("PenColor", PenColor);
            map.SetString("Description", Description);
        }

        #endregion
    }
}
