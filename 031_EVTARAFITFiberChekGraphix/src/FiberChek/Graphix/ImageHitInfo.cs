using System.Drawing;

namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// What a search around a point of an image found: the tool tip text, the pixel searched
    /// around, the pixel where the text was found and the overlay item hit, if any.
    /// </summary>
    public class ImageHitInfo
    {
        public string Text { get; set; }

        public Point SearchPoint { get; set; }

        public Point HitPoint { get; set; }

        public object Item { get; set; }
    }
}
