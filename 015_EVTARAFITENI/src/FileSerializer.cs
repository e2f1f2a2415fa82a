/*
 * Converts a file's bytes to a single text line and back. The line is a three-character prefix
 * that picks decimal or hex digits and whether a comma follows each byte, then the byte count, a
 * comma, and each byte as three decimal or two hex digits. The path overload loads the file into a
 * MemoryStream and passes it to the stream overload. Deserialize reads the prefix to choose digit
 * width, radix and stride, decodes into a new stream, and rewinds it to the start.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace EVTARA.FIT.ENI
{
    public class FileSerializer
    {
        public enum SerializationFormat
        {
            DEC_WITH_LZ, DEC_FIXED, HEX_WITH_LZ, HEX_FIXED
        }

        public static string Serialize(string filePath, SerializationFormat format)
        {
            using (MemoryStream byteStream = new MemoryStream())
            {
                using (FileStream fileStream = File.OpenRead(filePath))
                {
                    // SetLength sizes the stream's internal buffer to the file length, so
                    // GetBuffer exposes that many bytes for Read to fill in place. The stream
                    // position stays at 0 for the serializing loop.
                    byteStream.SetLength(fileStream.Length);
                    fileStream.Read(byteStream.GetBuffer(), 0, (int)fileStream.Length);

                    return Serialize(byteStream, format);
                }
            }
        }

        public static string Serialize(MemoryStream fileDataStream, SerializationFormat format)
        {
            StringBuilder strBuilder = new StringBuilder();
            string separator = string.Empty;
            string fileDataFormat = string.Empty;

            // Uppercase prefixes put a comma after every byte; lowercase ones put none. For bytes
            // 7 and 255: DEC_WITH_LZ gives "#D:2,007,255", HEX_FIXED gives "#h:2,07ff".
            switch (format)
            {
                case SerializationFormat.DEC_FIXED:
                    strBuilder.Append("#d:");
                    fileDataFormat = "{0:D3}{1}";
                    separator = string.Empty;
                    break;

                case SerializationFormat.DEC_WITH_LZ:
                   strBuilder.Append("#D:");
                    fileDataFormat = "{0:D3}{1}";
                    separator = ",";
                    break;

                case SerializationFormat.HEX_FIXED:
                    strBuilder.Append("#h:");
                    fileDataFormat = "{0:x2}{1}";
                    separator = string.Empty;
                    break;

                case SerializationFormat.HEX_WITH_LZ:
                    strBuilder.Append("#H:");
                    fileDataFormat = "{0:x2}{1}";
                    separator = ",";
                    break;
            }

            strBuilder.AppendFormat("{0},", fileDataStream.Length);

            // Reads from the stream's current position, once for each byte of its length.
            for (int i = 0; i < fileDataStream.Length; ++i)
            {
                byte data = (byte)fileDataStream.ReadByte();
                strBuilder.AppendFormat(fileDataFormat, data, separator);
            }

            if (separator.Length > 0)
            {
                // Drops the comma after the last byte. For an empty stream the comma after the
                // count is the one removed, giving "#D:0".
                strBuilder.Length -= 1; // ignore last separator
            }


            return strBuilder.ToString();
        }

        public static MemoryStream Deserialize(string data)
        {
            MemoryStream fileDataStream = new MemoryStream();

            // Input shorter than four characters yields an empty stream.
            if (data.Length < 4)
                return fileDataStream;

            string[] splits = data.Split(new char[] { ',' }, 2);

            if (splits.Length == 2)
            {
                string prefix = splits[0].Substring(0, 3);

                int dataStart;
                int bsFormat;
                int sepOffset;

                switch (prefix)
                {
                    // dataStart is the number of digits per byte, bsFormat the radix and sepOffset
                    // the stride between bytes. "#D:" reads 3 digits every 4 characters ("007,"),
                    // while "#h:" reads 2 every 2. An unknown prefix returns an empty stream.
                    case "#D:": dataStart = 3; bsFormat = 10; sepOffset = 4; break;
                    case "#d:": dataStart = 3; bsFormat = 10; sepOffset = 3; break;
                    case "#H:": dataStart = 2; bsFormat = 16; sepOffset = 3; break;
                    case "#h:": dataStart = 2; bsFormat = 16; sepOffset = 2; break;
                    default: return fileDataStream;
                }


                int fileLength = Convert.ToInt32(splits[0].Substring(3));

                for (int pos = 0; pos < splits[1].Length; pos += sepOffset)
                {
                    byte character = Convert.ToByte(splits[1].Substring(pos, dataStart), bsFormat);
                    fileDataStream.WriteByte(character);
                }


            }

            // Rewound so the caller reads from the first decoded byte.
            fileDataStream.Seek(0, SeekOrigin.Begin);

            return fileDataStream;
        }
    }
}
