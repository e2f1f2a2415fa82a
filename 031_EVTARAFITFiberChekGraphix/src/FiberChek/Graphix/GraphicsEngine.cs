using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using GdiImageFormat = System.Drawing.Imaging.ImageFormat;
using GdiPixelFormat = System.Drawing.Imaging.PixelFormat;
using ImageLockMode = System.Drawing.Imaging.ImageLockMode;

namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// Loads, saves, converts and combines <see cref="Image"/>s through GDI+.
    /// </summary>
    public class GraphicsEngine
    {
        private static readonly GraphicsEngine current = new GraphicsEngine();

        public static GraphicsEngine Current
        {
            get { return current; }
        }

        #region Loading

        public Image FromFile(string filePath)
        {
            using (FileStream stream = File.OpenRead(filePath))
            {
                return FromStream(stream);
            }
        }

        /// <summary>
        /// Decodes an image file (PNG, BMP, JPEG, GIF, ...) from the stream.
        /// </summary>
        /// <exception cref="ArgumentException">The stream holds no image.</exception>
        public Image FromStream(Stream stream)
        {
            using (var bitmap = new Bitmap(stream))
            {
                return FromBitmap(bitmap);
            }
        }

        /// <summary>
        /// Copies a bitmap: an 8 bit indexed one to a gray image of its palette's brightness, any
        /// other to a 32 bit colour image.
        /// </summary>
        public static Image FromBitmap(Bitmap bitmap)
        {
            int width = bitmap.Width;
            int height = bitmap.Height;
            if (bitmap.PixelFormat == GdiPixelFormat.Format8bppIndexed)
            {
                System.Drawing.Color[] palette = bitmap.Palette.Entries;
                byte[] gray = palette.Select(c => (byte)Math.Round(0.299 * c.R + 0.587 * c.G + 0.114 * c.B)).ToArray();
                byte[] indices = ReadPixels(bitmap, GdiPixelFormat.Format8bppIndexed, 1);
                for (int i = 0; i < indices.Length; i++)
                {
                    indices[i] = indices[i] < gray.Length ? gray[indices[i]] : (byte)0;
                }
                return new Image8BitGrayscale(width, height, indices);
            }
            return new Image32BitColor(width, height, ReverseColorChannels(ReadPixels(bitmap, GdiPixelFormat.Format32bppArgb, 4)));
        }

        private static byte[] ReadPixels(Bitmap bitmap, GdiPixelFormat format, int bytesPerPixel)
        {
            int rowLength = bitmap.Width * bytesPerPixel;
            var pixels = new byte[rowLength * bitmap.Height];
            var bits = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, format);
            try
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    Marshal.Copy(bits.Scan0 + y * bits.Stride, pixels, y * rowLength, rowLength);
                }
            }
            finally
            {
                bitmap.UnlockBits(bits);
            }
            return pixels;
        }

        #endregion

        #region Converting

        /// <summary>
        /// Creates a GDI+ bitmap of the image: 8 bit indexed with a gray palette, or 32 bit ARGB.
        /// </summary>
        public static Bitmap ToBitmap(Image image)
        {
            bool gray = image.PixelFormat == GdiPixelFormat.Format8bppIndexed;
            var bitmap = new Bitmap(image.Width, image.Height, gray ? GdiPixelFormat.Format8bppIndexed : GdiPixelFormat.Format32bppArgb);
            byte[] pixels = image.Data;
            if (gray)
            {
                var palette = bitmap.Palette;
                for (int i = 0; i < palette.Entries.Length; i++)
                {
                    palette.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
                }
                bitmap.Palette = palette;
            }
            else
            {
                pixels = ReverseColorChannels(pixels);
            }
            int rowLength = image.Width * (gray ? 1 : 4);
            var bits = bitmap.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
            try
            {
                for (int y = 0; y < image.Height; y++)
                {
                    Marshal.Copy(pixels, y * rowLength, bits.Scan0 + y * bits.Stride, rowLength);
                }
            }
            finally
            {
                bitmap.UnlockBits(bits);
            }
            return bitmap;
        }

        /// <summary>
        /// Reverses the byte order of each 4 byte pixel: A, R, G, B to B, G, R, A (the order of GDI+
        /// and WPF in memory) and back.
        /// </summary>
        public static byte[] ReverseColorChannels(byte[] data)
        {
            var result = new byte[data.Length];
            for (int i = 0; i + 3 < data.Length; i += 4)
            {
                result[i] = data[i + 3];
                result[i + 1] = data[i + 2];
                result[i + 2] = data[i + 1];
                result[i + 3] = data[i];
            }
            return result;
        }

        /// <summary>
        /// Converts a colour image to gray by the brightness of each pixel.
        /// </summary>
        public Image8BitGrayscale ToGrayscale(Image32BitColor image)
        {
            var gray = new Image8BitGrayscale(image.Width, image.Height);
            byte[] argb = image.Data;
            for (int i = 0; i < gray.Data.Length; i++)
            {
                gray.Data[i] = (byte)Math.Round(0.299 * argb[i * 4 + 1] + 0.587 * argb[i * 4 + 2] + 0.114 * argb[i * 4 + 3]);
            }
            return gray;
        }

        /// <summary>
        /// Copies the rectangle (x, y, width, height) of the image.
        /// </summary>
        public Image Crop(Image image, int x, int y, int width, int height)
        {
            int bytesPerPixel = Image.BytesPerPixel(image.PixelFormat);
            var data = new byte[width * height * bytesPerPixel];
            for (int row = 0; row < height; row++)
            {
                Array.Copy(image.Data, ((y + row) * image.Width + x) * bytesPerPixel, data, row * width * bytesPerPixel, width * bytesPerPixel);
            }
            return Image.Create(width, height, image.PixelFormat, data);
        }

        /// <summary>
        /// Crops an overlay of an image to the rectangle (x, y, width, height) of that image: its
        /// bitmaps, and its lines and circles, whose fractions are taken of the size of its bitmaps.
        /// </summary>
        public GraphicOverlay Crop(GraphicOverlay overlay, int x, int y, int width, int height)
        {
            if (overlay == null)
            {
                return null;
            }
            var result = new GraphicOverlay { FeatureInfoMap = overlay.FeatureInfoMap };
            result.Bitmaps.AddRange(overlay.Bitmaps.Select(b => Crop(b, x, y, width, height)));
            if (overlay.Bitmaps.Count == 0)
            {
                result.Lines.AddRange(overlay.Lines);
                result.Circles.AddRange(overlay.Circles);
                return result;
            }
            double fullWidth = overlay.Bitmaps[0].Width;
            double fullHeight = overlay.Bitmaps[0].Height;
            Func<double, double> cropX = fx => (fx * fullWidth - x) / width;
            Func<double, double> cropY = fy => (fy * fullHeight - y) / height;
            foreach (LineOverlay line in overlay.Lines)
            {
                result.Lines.Add(new LineOverlay(cropX(line.X1), cropY(line.Y1), cropX(line.X2), cropY(line.Y2), line.PenWidthPx, line.PenColor)
                                 {
                                     Description = line.Description
                                 });
            }
            foreach (CircleOverlay circle in overlay.Circles)
            {
                result.Circles.Add(new CircleOverlay(cropX(circle.XCenter), cropY(circle.YCenter), circle.Radius * fullWidth / width,
                                                     circle.PenWidthPx, circle.PenColor)
                                   {
                                       Description = circle.Description,
                                       StrokeDashArray = circle.StrokeDashArray
                                   });
            }
            return result;
        }

        /// <summary>
        /// Draws the secondary image, scaled to width x height, over the primary one at (x, y) and
        /// returns the result as a colour image.
        /// </summary>
        public Image Combine(Image primary, Image secondary, float x, float y, float width, float height)
        {
            using (Bitmap result = ToColorBitmap(primary, primary.Width, primary.Height))
            using (Bitmap top = ToBitmap(secondary))
            using (Graphics g = Graphics.FromImage(result))
            {
                g.DrawImage(top, new RectangleF(x, y, width, height));
                return FromBitmap(result);
            }
        }

        /// <summary>
        /// Creates a 32 bit bitmap of the image scaled to width x height, which GDI+ can draw on.
        /// </summary>
        internal static Bitmap ToColorBitmap(Image image, int width, int height)
        {
            var result = new Bitmap(width, height, GdiPixelFormat.Format32bppArgb);
            using (Bitmap source = ToBitmap(image))
            using (Graphics g = Graphics.FromImage(result))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.DrawImage(source, new Rectangle(0, 0, width, height));
            }
            return result;
        }

        #endregion

        #region Saving

        public void Save(Image image, string filePath, ImageFormat format)
        {
            using (FileStream stream = File.Create(filePath))
            {
                Save(image, stream, format);
            }
        }

        public void Save(Image image, Stream stream, ImageFormat format)
        {
            if (format == ImageFormat.Raw)
            {
                stream.Write(image.Data, 0, image.Data.Length);
                return;
            }
            using (Bitmap bitmap = ToBitmap(image))
            {
                Save(bitmap, stream, format);
            }
        }

        /// <summary>
        /// Saves the image scaled to width x height.
        /// </summary>
        public void Save(Image image, Stream stream, ImageFormat format, int width, int height)
        {
            using (Bitmap bitmap = ToColorBitmap(image, width, height))
            {
                Save(bitmap, stream, format);
            }
        }

        internal static void Save(Bitmap bitmap, Stream stream, ImageFormat format)
        {
            switch (format)
            {
                case ImageFormat.Png:
                case ImageFormat.PNGWithMetadata:
                    bitmap.Save(stream, GdiImageFormat.Png);
                    break;
                case ImageFormat.Jpeg:
                    bitmap.Save(stream, GdiImageFormat.Jpeg);
                    break;
                case ImageFormat.Bmp:
                    bitmap.Save(stream, GdiImageFormat.Bmp);
                    break;
                case ImageFormat.Gif:
                    bitmap.Save(stream, GdiImageFormat.Gif);
                    break;
                default:
                    throw new NotSupportedException("Cannot save an image as " + format + ".");
            }
        }

        #endregion
    }
}
