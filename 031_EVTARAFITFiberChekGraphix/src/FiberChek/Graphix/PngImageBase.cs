/*
 * Keeps an image together with a set of text tags and carries both to and from PNG files. Load
 * scans the file's chunks for tEXt tags, then hands the whole file to GraphicsEngine.Current to
 * decode the pixels. Save lets GraphicsEngine encode a PNG in memory, then writes it out with one
 * tEXt chunk per tag spliced in after the header chunk. The CRC table used for the new chunks is
 * built on first use and shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// A PNG image with its text tags (PNG tEXt chunks: a Latin-1 keyword and text).
    /// </summary>
    public class PngImageBase : IDisposable
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");
        private static uint[] crcTable;

        private readonly Dictionary<string, string> textTags = new Dictionary<string, string>();

        public Image Image { get; set; }

        /// <summary>
        /// Gets the text stored under the key, or null when the image has no such tag.
        /// </summary>
        public string GetTextTag(string key)
        {
            string text;
            return textTags.TryGetValue(key, out text) ? text : null;
        }

        public void SetTextTag(string key, string text)
        {
            textTags[key] = text;
        }

        /// <summary>
        /// Loads the image and its text tags from a PNG file.
        /// </summary>
        public void Load(string filePath)
        {
            byte[] png = File.ReadAllBytes(filePath);
            textTags.Clear();
            // Each chunk is a big-endian 4-byte length, a 4-byte type, the data and a 4-byte CRC;
            // scanning stops once fewer than 8 bytes remain for a length and a type.
            for (int pos = Signature.Length; pos + 8 <= png.Length; )
            {
                int length = ReadInt32(png, pos);
                string type = Encoding.ASCII.GetString(png, pos + 4, 4);
                if (type == "tEXt" && pos + 8 + length <= png.Length)
                {
                    int separator = Array.IndexOf(png, (byte)0, pos + 8, length);
                    // Only a chunk with a zero byte between keyword and text yields a tag, and a
                    // later tag with the same keyword replaces an earlier one.
                    if (separator > 0)
                    {
                        textTags[Latin1.GetString(png, pos + 8, separator - pos - 8)] =
                            Latin1.GetString(png, separator + 1, pos + 8 + length - separator - 1);
                    }
                }
                // The 12 covers the length, type and CRC fields; for example, a chunk at 8 with 13
                // bytes of data moves pos to 33.
                pos += 12 + length;
            }
            using (var stream = new MemoryStream(png))
            {
                Image = GraphicsEngine.Current.FromStream(stream);
            }
        }

        /// <summary>
        /// Saves the image as a PNG file with the text tags after its header chunk.
        /// </summary>
        public virtual void Save(string filePath)
        {
            byte[] png;
            using (var stream = new MemoryStream())
            {
                GraphicsEngine.Current.Save(Image, stream, ImageFormat.Png);
                png = stream.ToArray();
            }
            // The header chunk comes first, so it ends after 8 signature bytes, 12 field bytes and
            // its data length; with 13 bytes of header data, the tags go in at byte 33.
            int headerEnd = Signature.Length + 12 + ReadInt32(png, Signature.Length);
            using (FileStream file = File.Create(filePath))
            {
                file.Write(png, 0, headerEnd);
                foreach (KeyValuePair<string, string> tag in textTags)
                {
                    WriteTextChunk(file, tag.Key, tag.Value ?? string.Empty);
                }
                file.Write(png, headerEnd, png.Length - headerEnd);
            }
        }

        private static void WriteTextChunk(Stream stream, string key, string text)
        {
            byte[] keyBytes = Latin1.GetBytes(key);
            byte[] textBytes = Latin1.GetBytes(text);
            // The layout is type, keyword, one zero separator, then text; the new array is
            // zero-filled, so the separator needs no write.
            var chunk = new byte[4 + keyBytes.Length + 1 + textBytes.Length];
            Encoding.ASCII.GetBytes("tEXt", 0, 4, chunk, 0);
            keyBytes.CopyTo(chunk, 4);
            textBytes.CopyTo(chunk, 4 + keyBytes.Length + 1);
            // The length counts only the keyword, separator and text, while the CRC below also
            // covers the four type bytes.
            WriteInt32(stream, chunk.Length - 4);
            stream.Write(chunk, 0, chunk.Length);
            WriteInt32(stream, (int)Crc32(chunk));
        }

        private static int ReadInt32(byte[] data, int pos)
        {
            return (data[pos] << 24) | (data[pos + 1] << 16) | (data[pos + 2] << 8) | data[pos + 3];
        }

        private static void WriteInt32(Stream stream, int value)
        {
            stream.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);
        }

        /// <summary>
        /// The CRC of a PNG chunk's type and data.
        /// </summary>
        private static uint Crc32(byte[] data)
        {
            if (crcTable == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                    {
                        // Fills the reflected CRC-32 table for polynomial 0xEDB88320, the CRC that
                        // PNG chunks carry.
                        c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                    }
                    table[n] = c;
                }
                crcTable = table;
            }
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFF;
        }

        /// <summary>
        /// Drops the image and the text tags.
        /// </summary>
        public void Dispose()
        {
            Image = null;
            textTags.Clear();
        }
    }
}
