/*
 * Helpers for archive files and checksums. The file helpers wrap File reads and writes and turn
 * any exception into false, null or an empty array, so callers must check what comes back. The
 * checksum helpers encode images to PNG bytes and hash them with MD5, returning the 16-byte hash
 * as Base64; on error they log a warning and return null.
 */
using System;
using System.IO;
using EVTARA.FIT.FiberChek.Graphix;
using Newtonsoft.Json;
using log4net;
using System.Security.Cryptography;

namespace EVTARA.FIT.FiberChek.Archive
{
    class ArchiveUtils
    {

       /// <summary>
       /// Overwrites any existing file, and returns true only when the write completed.
       /// </summary>
       public static bool writeStringToFile(String data, String filePath)
       {
           try
           {
              File.WriteAllText(filePath, data);
              return true;
           }
           catch (Exception)
           {
           }
           return false;
       }

        /// <summary>
        /// Returns null on any failure, so a missing file and an unreadable one look the same to
        /// the caller.
        /// </summary>
        public static String readStringFromFile(String filePath)
        {
            try
            {
                return File.ReadAllText(filePath);
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Same pattern as readStringFromFile, for raw bytes.
        /// </summary>
        public static Byte[] readAllBytes(String filePath)
        {
            try
            {
                return File.ReadAllBytes(filePath);
            }
            catch (Exception)
            {
                // Ignored
            }

            return null;
        }


        /// <summary>
        /// Null and empty input are hashed as the literal text EMPTY_STRING, so both give the same
        /// result as that string itself. Text is encoded as UTF-8, and the 16-byte MD5 hash becomes
        /// a 24-character Base64 string.
        /// </summary>
        public static String getMD5Hash(String inputStr)
        {
            ILog log = LogManager.GetLogger("MD5");

            // Deal with null and empty counterparts, for robustness.
            if (String.IsNullOrEmpty(inputStr))
            {
                return getMD5Hash("EMPTY_STRING");
            }

            try
            {
                MD5 md5 = MD5.Create();
                byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(inputStr);
                byte[] hash = md5.ComputeHash(inputBytes);

                return Convert.ToBase64String(hash, 0, hash.Length);
            }
            catch (Exception e)
            {
                log.Warn(String.Format("Error in getMD5Hash"), e);
                return null;
            }
        }
        /// <summary>
        /// Hashes all images of a combined result as one byte stream: the high-magnification image
        /// and its overlay bitmaps, then the low-magnification ones. A first pass sums the PNG
        /// lengths to size one array. A second pass encodes again and copies in the same order, so
        /// both passes must give the same lengths. A part or image that is null adds nothing.
        /// </summary>
        public static String getReportChecksum(Inspection.CombinedInspectionResult inspResult)
        {
            ILog log = LogManager.GetLogger("MD5");

            try
            {
                // Sum up the number of all bytes.
                int totalLength = 0;

                if (inspResult.HighMagResult != null && inspResult.HighMagResult.Image != null)
                {
                    totalLength += getBitmapBytes(inspResult.HighMagResult.Image.Image).Length;
                    foreach (Graphix.Image bitmap in inspResult.HighMagResult.Image.Overlay.Bitmaps)
                    {
                        totalLength += getBitmapBytes(bitmap).Length;
                    }
                }

                if (inspResult.LowMagResult != null && inspResult.LowMagResult.Image != null)
                {
                    totalLength += getBitmapBytes(inspResult.LowMagResult.Image.Image).Length;
                    foreach (Graphix.Image bitmap in inspResult.LowMagResult.Image.Overlay.Bitmaps)
                    {
                        totalLength += getBitmapBytes(bitmap).Length;
                    }
                }

                // Create an array for all their bytes together.
                Byte[] totalBytes = new Byte[totalLength];
                int writeOffset = 0;

                // Write the bytes of all the bitmaps into our super array.
                if (inspResult.HighMagResult != null && inspResult.HighMagResult.Image != null)
                {
                    Byte[] imageBytes =  getBitmapBytes(inspResult.HighMagResult.Image.Image);
                    System.Buffer.BlockCopy(imageBytes, 0, totalBytes, writeOffset, imageBytes.Length);
                    writeOffset += imageBytes.Length;

                    foreach (Graphix.Image bitmap in inspResult.HighMagResult.Image.Overlay.Bitmaps)
                    {
                        Byte[] bitmapBytes = getBitmapBytes(bitmap);
                        System.Buffer.BlockCopy(bitmapBytes, 0, totalBytes, writeOffset, bitmapBytes.Length);
                        writeOffset += bitmapBytes.Length;
                    }
                }

                if (inspResult.LowMagResult != null && inspResult.LowMagResult.Image != null)
                {
                    Byte[] imageBytes =  getBitmapBytes(inspResult.LowMagResult.Image.Image);
                    System.Buffer.BlockCopy(imageBytes, 0, totalBytes, writeOffset, imageBytes.Length);
                    writeOffset += imageBytes.Length;

                    foreach (Graphix.Image bitmap in inspResult.LowMagResult.Image.Overlay.Bitmaps)
                    {
                        Byte[] bitmapBytes = getBitmapBytes(bitmap);
                        System.Buffer.BlockCopy(bitmapBytes, 0, totalBytes, writeOffset, bitmapBytes.Length);
                        writeOffset += bitmapBytes.Length;
                    }
                }


                // Finally, compute the hash and return it.
                byte[] md5hash = System.Security.Cryptography.MD5.Create().ComputeHash(totalBytes);
                return Convert.ToBase64String(md5hash, 0, md5hash.Length);
            }
            catch (Exception e)
            {
                log.Warn(String.Format("Error in getReportChecksum"), e);
                return null;
            }
        }

        /// <summary>
        /// Only the base image is hashed, so its overlays do not affect this checksum, unlike in
        /// getReportChecksum.
        /// </summary>
        public static String getImageChecksum(FCProImage image)
        {
            ILog log = LogManager.GetLogger("MD5");

            try
            {
                byte[] bitmapBytes = getBitmapBytes(image.Image);

                // We only have one image to check.
                byte[] md5hash = System.Security.Cryptography.MD5.Create().ComputeHash(bitmapBytes);
                return Convert.ToBase64String(md5hash, 0, md5hash.Length);
            }
            catch (Exception e)
            {
                log.Warn(String.Format("Error in getImageChecksum"), e);
                return null;
            }
        }

        /// <summary>
        /// Encodes through the current graphics engine as PNG, so the checksums depend on that
        /// encoder giving the same bytes for the same image.
        /// </summary>
        public static Byte[] getBitmapBytes(Graphix.Image bitmap)
        {
            MemoryStream ms = new MemoryStream();
            GraphicsEngine.Current.Save(bitmap, ms, Graphix.ImageFormat.PNG);
            return ms.ToArray();
        }

        public static Byte[] getBitmapBytes(System.Drawing.Bitmap bitmap)
        {
            MemoryStream ms = new MemoryStream();
            bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            return ms.ToArray();
        }

        /// <summary>
        /// Returns an empty array rather than null on failure, so callers can loop over the result
        /// directly.
        /// </summary>
        public static String[] ReadAllLines(String filePath)
        {
            try
            {
                return File.ReadAllLines(filePath);
            }
            catch(Exception)
            {
                return new String[0];
            }
        }

        /// <summary>
        /// Returns true only when every line was written. Any exception gives false.
        /// </summary>
        public static Boolean WriteAllLines(String filePath, String[] items)
        {
            try
            {
                File.WriteAllLines(filePath, items);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
