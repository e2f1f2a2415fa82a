/*
 * Reads a binary greyscale PGM image from a byte array, which may be gzip-compressed, into its
 * header fields and pixel bytes. The constructor parses straight away. DecompressData unpacks gzip
 * input into a rewound MemoryStream. Parse then walks the header with a BinaryReader, using
 * AdvanceLine to step past the magic number and ReadField to collect each whitespace-ended number.
 * Exceptions raised while the header and pixels are read are caught and printed, and any field not
 * yet reached keeps its default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Compression;


namespace EVTARA.FIT.ENI
{
    public class PGMFile
    {
        #region Properties
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>
        /// Third header number, the maximum grey value such as 255; it is parsed but not used when
        /// Data is read.
        /// </summary>
        public int Color { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Raw pixel bytes after the header; filled only when Type is "P5", otherwise left null.
        /// </summary>
        public byte[] Data { get; set; }
        public string Comments { get; set; }
        #endregion

        public PGMFile( byte[] fileData, bool isCompressed)
        {
                 this.Parse(fileData, isCompressed);
        }

        /// <summary>
        /// The caller owns and disposes the returned stream; the input MemoryStream and the
        /// GZipStream are disposed here once everything has been copied.
        /// </summary>
        private MemoryStream DecompressData(byte[] compressedData) 
        {
            using (MemoryStream ms = new MemoryStream(compressedData))
            {
                using (GZipStream decompressStream = new GZipStream(ms, CompressionMode.Decompress))
                {
                    MemoryStream imageClearStream = new MemoryStream();
                   byte[] buffer = new byte[4096];
                    int numBytesRead = 0;
                    // Copies in 4096-byte chunks until Read returns 0, which marks the end of the
                    // decompressed data.
                    do
                    {
                        numBytesRead = decompressStream.Read(buffer, 0, 4096);
                        if (numBytesRead > 0) 
                        {
                            imageClearStream.Write(buffer, 0, numBytesRead);
                        }
                    } while (numBytesRead > 0);

                    // Rewound so that Parse starts reading at the magic number.
                    imageClearStream.Seek(0, SeekOrigin.Begin);

                    return imageClearStream;
                }
      }
        }

        /// <summary>
        /// Expects the magic, one whitespace byte, at most one "#" comment line, then width, height
        /// and max value, each ended by exactly one whitespace byte. For example "P5\n# note\n640
        /// 480\n255\n" gives Type "P5", Comments "note", Width 640, Height 480 and Color 255. Two
        /// whitespace bytes in a row give an empty field, which Convert.ToInt32 rejects with a
        /// FormatException that the catch absorbs.
        /// </summary>
        private void Parse( byte[] fileData , bool isCompressed)
        {
            using (MemoryStream ms = isCompressed ? DecompressData(fileData) : new MemoryStream(fileData))
            {
                using (BinaryReader PGMReader = new BinaryReader(ms))
                {
                    try
                    {
                        //read "file format header" P5
                        this.Type = Encoding.ASCII.GetString(PGMReader.ReadBytes(2), 0, 2);
                        //goto new line
                        this.AdvanceLine(PGMReader);
                        //read any field
                        Byte nextByte = PGMReader.ReadByte();
                        // Keeps the byte already read when it is not '#', so the first digit of
                        // the width is not lost.
                        List<Byte> allByte = new List<Byte>();
                        // Only one comment, placed right after the magic line, is recognised. The
                        // whole rest of that line is taken as the comment.
                        if (nextByte == (Byte)'#')
                        {
                            // is a comment
                            List<Byte> comment = new List<Byte>();
                            // A comment with no closing LF runs to the end of the stream and
                            // throws EndOfStreamException, which the catch absorbs.
                            for (Byte b = PGMReader.ReadByte(); b != (Byte)'\n'; b = PGMReader.ReadByte())
                            {
                                if (b != (Byte)'\r') comment.Add(b);
                            }

                            // Decoded with Encoding.Default, unlike the numeric fields, which use
                            // ASCII.
                            this.Comments = System.Text.Encoding.Default.GetString(comment.ToArray(), 0, comment.Count);
                        }
                        else 
                        {
                            allByte.Add(nextByte);
                        }

                        allByte.AddRange(ReadField(PGMReader));
                        string theWidth = Encoding.ASCII.GetString(allByte.ToArray(),0, allByte.Count);
                        this.Width = Convert.ToInt32(theWidth);
                        List<Byte> theHeight = ReadField(PGMReader);
                        this.Height = Convert.ToInt32(Encoding.ASCII.GetString(theHeight.ToArray(),0, theHeight.Count));
                        List<Byte> theColor = ReadField(PGMReader);
                        this.Color = Convert.ToInt32(Encoding.ASCII.GetString(theColor.ToArray(),0,theColor.Count));
                        //ReadField took the EOL character after the max value; the LF of a CR LF is skipped too
                        ms.Position--;
                        // After "255\r\n", ReadField took the CR; this reads the CR again and then
                        // consumes the LF. After "255\r" followed directly by a pixel byte, that
                        // byte is put back.
                        if (ms.ReadByte() == '\r' && ms.Position < ms.Length && ms.ReadByte() != '\n') ms.Position--;
                        //actual data, only the binary "P5" format is read
                        if (this.Type == "P5")
                        {
                            // Takes every remaining byte as pixel data, without checking the count
                            // against Width and Height.
                            long bytesLeft = PGMReader.BaseStream.Length - PGMReader.BaseStream.Position;
                            this.Data = PGMReader.ReadBytes((Int32)bytesLeft);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Errro parsing file" + ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Collects bytes up to the first whitespace byte, which is consumed but not returned. The
        /// cast treats each byte as a Latin-1 character for the whitespace test.
        /// </summary>
        private List<Byte> ReadField( BinaryReader PGMReader )
        {
            List<Byte> retVal = new List<byte>();
            Byte nextByte = PGMReader.ReadByte();
            while (!Char.IsWhiteSpace((Char)nextByte))
            {
                retVal.Add(nextByte);
                nextByte = PGMReader.ReadByte();
            }
            return retVal;
        }

        /// <summary>
        /// Skips bytes up to and including the first whitespace byte; after the two magic bytes
        /// this normally consumes just the line break.
        /// </summary>
        private void AdvanceLine( BinaryReader PGMReader )
        {
            Byte nextByte;

            do
            {
                nextByte = PGMReader.ReadByte();
            }while(!Char.IsWhiteSpace((Char)nextByte));
        }
    }
}
