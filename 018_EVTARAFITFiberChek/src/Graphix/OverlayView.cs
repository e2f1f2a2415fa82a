using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Runtime.InteropServices;

using EVTARA.FIT.FiberChek.UI;

namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// This class draws the overlay bitmaps and vector elements (lines and circles)
    /// scaled to its actual size and the parent zoom, allowing selection of vector elements.
    /// </summary>
    [ComVisible(false)]
    public class OverlayView : Decorator
    {
        // children
        Grid rootGrid;
        DrawingCanvas vectorCanvas;

        //backing vars for properties
        private GraphicOverlay currentOverlay;
        private double zoom = 1.0;

        /// <summary>
        /// Constructor
        /// </summary>
        public OverlayView()
        {
            rootGrid = new Grid();
            vectorCanvas = new DrawingCanvas();

            Child = rootGrid;

            //when the view is first loaded, we can't count on actual width/height being set becuase it used by us
            //to set the size, which figures into the aspect ratio --- too chicken-egg to do on construction
            this.SizeChanged += (o, e) => this.actualSizeChanged(o, e);

            // Zoomed drawings would otherwise spill past this element's bounds.
            this.ClipToBounds = true;
        }

        /// <summary>
        /// Vector coordinates are fractions of ActualWidth/ActualHeight, so every resize must
        /// rebuild the visuals.
        /// </summary>
        private void actualSizeChanged(object sender, EventArgs e)
        {
            this.RenderVectorOverlays();
        }

        public void Redraw()
        {
            this.RenderVectorOverlays();
        }

        #region Properties

        public GraphicOverlay CurrentOverlay
        {
            get
            {
                return this.currentOverlay;
            }
            set
            {
                // Assigning the same overlay again does not rebuild the bitmap images.
                if (this.currentOverlay != value)
                {
                    this.currentOverlay = value;
                    this.OnCurrentOverlayChanged();
                }
            }
        }
        public double ParentZoom
        {
            get
            {
                return this.zoom;
            }
            set
            {
                // Exact comparison. Only a changed zoom triggers a re-render, because pen
                // thickness depends on it.
                if (this.zoom != value)
                {
                    this.zoom = value;
                    this.RenderVectorOverlays();
                }
            }
        }
        #endregion


        /// <summary>
        /// Returns a list of the visuals matching the region from top to bottom
        /// </summary>
        /// <param name="region"></param>
        /// <returns></returns>
        internal List<DrawingVisual> GetVisuals(Geometry region)
        {
            return this.vectorCanvas.GetVisuals(region);
        }

        /// <summary>
        /// Evoked when the CurrentOverlay property has changed, so we can rerender the same
        /// </summary>
        protected virtual void OnCurrentOverlayChanged()
        {
            // May be called off the UI thread. The work is re-posted asynchronously, so the call
            // returns before the grid is rebuilt.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke((Action)(() => this.OnCurrentOverlayChanged()));
                return;
            }
            // Removes the old bitmaps and the vector canvas together. With a null overlay the grid
            // stays empty and no vectors are shown.
            this.rootGrid.Children.Clear();

            if (this.currentOverlay != null)
            {
                foreach (var bitmap in this.currentOverlay.Bitmaps)
                {
                    var imgViz = new System.Windows.Controls.Image();
                    imgViz.Source = FCProImageViewBase.ToBitmapSource(bitmap);
                    this.rootGrid.Children.Add(imgViz);
                }
               
                // Grid children are drawn in insertion order, so adding the canvas after every
                // bitmap keeps vectors on top.
                this.rootGrid.Children.Add(this.vectorCanvas);

                this.RenderVectorOverlays();
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Draws the GraphicOverlay vector elements on top of the canvas with Pen on a zoomed canvas
        /// </summary>
        protected virtual void RenderVectorOverlays()
        {
            // Same thread hop as OnCurrentOverlayChanged. Off-thread callers see the new visuals
            // only after the dispatcher runs this.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke((Action)(() => this.RenderVectorOverlays()));
                return;
            }

            // assume we will be wiping everything out first
            this.vectorCanvas.ClearVisualChildren();

            if (this.currentOverlay != null)
            {
                // Lines are added before circles, so circles are drawn above lines.
                foreach (var line in this.currentOverlay.Lines)
                {
                    var viz = new OverlayVisual(line.Description);
                    // Source lets a hit-test result from GetVisuals be mapped back to its overlay
                    // element.
                    viz.Source = line;
                    using (var dcontext = viz.RenderOpen())
                    {
                        this.DrawLine(dcontext, line);
                    }
                    this.vectorCanvas.AddVisual(viz);
                }

                foreach (var circle in this.currentOverlay.Circles)
                {
                    var viz = new OverlayVisual(circle.Description);
                    viz.Source = circle;
                    using (var dcontext = viz.RenderOpen())
                    {
                        this.DrawCircle(dcontext, circle);
                    }
                    this.vectorCanvas.AddVisual(viz);
                }
            }
        }

        /// <summary>
        /// Draws a line with a Pen onto a zoomable canvas, by that we mean the resulting visual
        /// will look the same (100% zoom matches those in overlays), but when the parent zooms
        /// in that gets factored into the actual drawisizng to preserve the same look
        /// </summary>
        /// <param name="dc"></param>
        /// <param name="line"></param>
        protected virtual void DrawLine(DrawingContext dc,
            LineOverlay line)
        {
            Pen penToDraw = new Pen();
            penToDraw.Brush = new SolidColorBrush(
                System.Windows.Media.Color.FromRgb(line.PenColor.R, line.PenColor.G, line.PenColor.B));
            
            // The parent scales this whole view by zoom, so dividing keeps the on-screen stroke
            // constant. For example, 2 px at zoom 4 gives thickness 0.5, which renders at 2 px.
            penToDraw.Thickness = line.PenWidthPx / this.zoom;

            // Overlay coordinates are fractions of the view size. For example, X1 = 0.25 at width
            // 800 gives x = 200.
            Point startPoint = new Point(this.ActualWidth * line.X1, this.ActualHeight * line.Y1);
            Point endPoint = new Point(this.ActualWidth * line.X2, this.ActualHeight * line.Y2);
            dc.DrawLine(penToDraw, startPoint, endPoint);
        }

        protected virtual void DrawCircle(DrawingContext dc,
            CircleOverlay circle)
        {
            Pen penToDraw = new Pen();
            penToDraw.Brush = new SolidColorBrush(
                System.Windows.Media.Color.FromRgb(circle.PenColor.R, circle.PenColor.G, circle.PenColor.B));
            penToDraw.Thickness = circle.PenWidthPx / this.zoom;
            if (circle.StrokeDashArray != null)
            {
                // WPF dash lengths are multiples of the pen thickness, so the dashes scale with
                // zoom the same way the stroke does. Dashes start at offset 0.
                penToDraw.DashStyle = new DashStyle(circle.StrokeDashArray.Select(i => (double) i), 0);
            }

            // The cast requires the CircleOverlay to be a Circle at runtime, otherwise
            // InvalidCastException is thrown.
            var pointCenter = new Point(
                this.ActualWidth * ((Circle)circle).XCenter, 
                this.ActualHeight * ((Circle)circle).YCenter
                );
            // The radius is scaled by width only and used for both axes, so the shape stays a
            // circle on a non-square view. For example, Radius 0.1 at width 800 gives 80 on both
            // axes.
            var radiusWidth = this.ActualWidth * ((Circle)circle).Radius;
            dc.DrawEllipse(null, penToDraw, pointCenter, radiusWidth, radiusWidth);
        }
    }

    /// <summary>
    /// Exposes the ID and Source in a DrawingVisual so that you can tell what part /
    /// object it came from --- DrawingVisual cannot do identity at all out of the box
    /// </summary>
    [ComVisible(false)]
    class OverlayVisual : DrawingVisual
    {
        public OverlayVisual()
        {
        }

        public OverlayVisual(string description)
        {
            this.Description = description;
        }

        public String Description { get; set; }

        public object Source { get; set; }
    }

    /// <summary>
    /// Expose event args for custom conditions vector element clicks for vector elements
    /// </summary>
    [ComVisible(false)]
    public class ClickEventArgs : System.Windows.Input.InputEventArgs
    {
        /// <summary>
        /// No input device and timestamp 0. Only Location carries data.
        /// </summary>
        public ClickEventArgs() : base(null, 0) { }

        public Point Location { get; set; }
    }

    
}
