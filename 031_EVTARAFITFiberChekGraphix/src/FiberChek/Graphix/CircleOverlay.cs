using System;
using System.Linq;
using EVTARA.FIT.SST.MCOSST;

namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// A circle drawn over an image. Centre and radius are fractions of the image width (radius,
    /// x) and height (y).
    /// </summary>
    [Serializable]
    public class CircleOverlay : Circle, IObjectMappable
    {
        public CircleOverlay()
        {
            PenWidthPx = 1;
        }

        public CircleOverlay(double xCenter, double yCenter, double radius, double penWidthPx, Color penColor)
            : base(xCenter, yCenter, radius)
        {
            PenWidthPx = penWidthPx;
            PenColor = penColor;
        }

        public Color PenColor { get; set; }

        public double PenWidthPx { get; set; }

        /// <summary>
        /// The tool tip text of the circle.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Dash and gap lengths in pen widths, or null for a solid circle.
        /// </summary>
        public int[] StrokeDashArray { get; set; }

        #region IObjectMappable

        private CircleOverlay(IObjectMap map)
            : this(map.GetDouble("XCenter"), map.GetDouble("YCenter"), map.GetDouble("Radius"),
                   map.GetDouble("PenWidthPx"), map.GetObject<Color>("PenColor"))
        {
            Description = map.GetString("Description");
            string dashes = map.HasProperty("StrokeDashArray") ? map.GetString("StrokeDashArray") : null;
            if (!string.IsNullOrEmpty(dashes))
            {
                StrokeDashArray = dashes.Split(',').Select(int.Parse).ToArray();
            }
        }

        public void MapTo(IObjectMap map)
        {
            map.SetDouble("XCenter", XCenter);
            map.SetDouble("YCenter", YCenter);
            map.SetDouble("Radius", Radius);
            map.SetDouble("PenWidthPx", PenWidthPx);
            map.SetObject("PenColor", PenColor);
            map.SetString("Description", Description);
            if (StrokeDashArray != null)
            {
                map.SetString("StrokeDashArray", string.Join(",", StrokeDashArray));
            }
        }

        #endregion
    }
}
