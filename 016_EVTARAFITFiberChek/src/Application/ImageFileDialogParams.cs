/*
 * Sets up a file dialog that offers PNG, JPEG and bitmap filters. It also maps a file path's
 * extension to an ImageFormat, ignoring case.
 */
using System;
using System.IO;

using EVTARA.FIT.Applications;

using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Application
{
    public class ImageFileDialogParams : FileDialogParams
    {
        public ImageFileDialogParams()
           : base()
        {
            Filter = "Portable Network Graphic Files (*.png)|*.png" +
            "|JPEG Files (*.jpg)|*.jpg" +
            "|Bitmap Files (*.bmp)|*.bmp";

            // Picks the first filter, PNG, as the default, following the 1-based index that
            // standard file dialogs use.
            FilterIndex = 1;
        }

        public static ImageFormat GetImageFormat(string path)
        {
            string extension = Path.GetExtension(path);
            // A path with no extension, or a null or empty path, throws instead of guessing a
            // format.
            if (string.IsNullOrEmpty(extension))
            {
                throw new ArgumentException("No image file extension!");
            }

            // Path.GetExtension keeps the dot, so "shot.PNG" gives ".PNG". That becomes "PNG" here
            // and then matches "png" after lowercasing.
            if (extension.StartsWith("."))
            {
                extension = extension.Substring(1, extension.Length - 1);
            }

            switch (extension.ToLowerInvariant())
            {
                case "png": return ImageFormat.Png;
                case "bmp": return ImageFormat.Bmp;
                // GIF is accepted here even though the dialog filter does not offer it.
                case "gif": return ImageFormat.Gif;
                case "jpg":
                case "jpeg":
                    return ImageFormat.Jpeg;

                default:
                    // Any other extension throws, and the extension is also stored in the
                    // exception's Data under the key "extension".
                    throw new ArgumentException("Unsupported image extension: " + extension) { Data = { { "extension", extension } } };
            }
        }
    }
}
