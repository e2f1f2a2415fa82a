using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Runtime.InteropServices;

namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// A canvas that hosts DrawingVisuals (the vector overlay elements of OverlayView) and finds the ones
    /// that lie in a region.
    /// </summary>
    [ComVisible(false)]
    public class DrawingCanvas : Canvas
    {
        /// <summary>
        /// WPF finds the children only through VisualChildrenCount and GetVisualChild. This list
        /// must therefore match the AddVisualChild and RemoveVisualChild calls.
        /// </summary>
        private readonly List<Visual> visuals = new List<Visual>();

        protected override int VisualChildrenCount
        {
            get { return visuals.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return visuals[index];
        }

        public void AddVisual(Visual visual)
        {
            visuals.Add(visual);
            base.AddVisualChild(visual);
            base.AddLogicalChild(visual);
        }

        public void DeleteVisual(Visual visual)
        {
            visuals.Remove(visual);
            base.RemoveVisualChild(visual);
            base.RemoveLogicalChild(visual);
        }

        public void ClearVisualChildren()
        {
            // The list is copied first, because DeleteVisual removes items from it during the
            // walk.
            foreach (var visual in visuals.ToArray())
            {
                DeleteVisual(visual);
            }
        }

        /// <summary>
        /// Returns the visuals that intersect the region, from top to bottom.
        /// </summary>
        public List<DrawingVisual> GetVisuals(Geometry region)
        {
            var hits = new List<DrawingVisual>();
            var parameters = new GeometryHitTestParameters(region);
            // Hits arrive topmost first. The Contains check keeps each visual once, and Continue
            // walks the whole tree. Hits that are not DrawingVisuals are skipped.
            VisualTreeHelper.HitTest(this, null, result =>
            {
                var visual = result.VisualHit as DrawingVisual;
                if (visual != null && !hits.Contains(visual))
                {
                    hits.Add(visual);
                }
                return HitTestResultBehavior.Continue;
            }, parameters);
            return hits;
        }
    }
}
