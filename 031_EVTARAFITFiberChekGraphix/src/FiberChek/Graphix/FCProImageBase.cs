/*
 * Saves an image, optionally with its overlay drawn on top, scaled to any output size. Save draws
 * the image into a new 32 bit colour bitmap of the requested size. DrawOverlay then paints the
 * overlay's bitmaps, lines and circles onto it, and the bitmap is encoded to the stream. The file
 * path overload only supplies a created stream. Overlay shapes hold positions as fractions of the
 * image size, so DrawOverlay multiplies them by the output bitmap's pixel size.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;

namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// An image with the overlay drawn over it.
    /// </summary>
    [Serializable]
    public class FCProImageBase
    {
        private Image image;
        private GraphicOverlay overlay;

        public virtual Image Image
        {
            get { return image; }
            set { image = value; }
        }

        public GraphicOverlay Overlay
        {
            get { return overlay; }
            set { overlay = value; }
        }

        public int Width
        {
            // Width and Height are 0 while no image is set.
            get { return Image != null ? Image.Width : 0; }
        }

        public int Height
        {
            get { return Image != null ? Image.Height : 0; }
        }

        /// <summary>
        /// Saves the image scaled to width x height, with the overlay drawn over it when
        /// drawOverlays is set.
        /// </summary>
        public void Save(Stream stream, ImageFormat format, int width, int height, bool drawOverlays)
        {
            // A 32 bit ARGB bitmap is needed because GDI+ cannot open a Graphics on an indexed 8
            // bit bitmap, which is what gray images become in ToBitmap.
            using (Bitmap bitmap = GraphicsEngine.ToColorBitmap(Image, width, height))
            {
                if (drawOverlays && Overlay != null)
                {
                    DrawOverlay(bitmap, Overlay);
                }
                // Raw has no case in the static GraphicsEngine.Save, which would throw for it.
                // Instead the bitmap is turned back into a colour Image, and its pixel bytes are
                // written with no header.
                if (format == ImageFormat.Raw)
                {
                    GraphicsEngine.Current.Save(GraphicsEngine.FromBitmap(bitmap), stream, format);
                }
                else
                {
                    GraphicsEngine.Save(bitmap, stream, format);
                }
            }
        }

        /// <summary>
        /// As <see cref="Save(Stream, ImageFormat, int, int, bool)"/>, into the file (created or replaced).
        /// </summary>
        public void Save(string filePath, ImageFormat format, int width, int height, bool drawOverlays)
        {
            using (var stream = File.Create(filePath))
            {
                Save(stream, format, width, height, drawOverlays);
            }
        }

        private static void DrawOverlay(Bitmap bitmap, GraphicOverlay overlay)
        {
            int width = bitmap.Width;
            int height = bitmap.Height;
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                // Each layer is stretched over the whole output and drawn before the lines and
                // circles, so the shapes end up on top.
                foreach (Image layer in overlay.Bitmaps)
                {
                    using (Bitmap layerBitmap = GraphicsEngine.ToBitmap(layer))
                    {
                        g.DrawImage(layerBitmap, new Rectangle(0, 0, width, height));
                    }
                }
                g.SmoothingMode = SmoothingMode.AntiAlias;
                foreach (LineOverlay line in overlay.Lines)
                {
                    using (var pen = new Pen(line.PenColor.ToGdiColor(), (float)line.PenWidthPx))
                    {
                        // Ends are fractions: X1 = 0.25 on an 800 pixel wide output draws from x =
                        // 200.
                        g.DrawLine(pen, (float)(line.X1 * width), (float)(line.Y1 * height), (float)(line.X2 * width), (float)(line.Y2 * height));
                    }
                }
                foreach (CircleOverlay circle in overlay.Circles)
                {
                    using (var pen = new Pen(circle.PenColor.ToGdiColor(), (float)circle.PenWidthPx))
                    {
                        // A null or empty dash array leaves the pen solid.
                        if (circle.StrokeDashArray != null && circle.StrokeDashArray.Length > 0)
                        {
                            pen.DashPattern = circle.StrokeDashArray.Select(d => (float)d).ToArray();
                        }
                        // The radius is a fraction of the width on both axes, so the circle stays round.
                        float radius = (float)(circle.Radius * width);
                        // Example on 800 x 600: centre (0.5, 0.5) and radius 0.1 give radius 80
                        // and the bounding square (320, 220, 160, 160).
                        g.DrawEllipse(pen, (float)(circle.XCenter * width) - radius, (float)(circle.YCenter * height) - radius, 2 * radius, 2 * radius);
                    }
                }
            }
        }
    }
}
