/*
 * Tests ENI formats. It covers FileSerializer round trips in four text formats, PGMFile parsing of
 * gzip-compressed and plain P5 images, StorageName equality, a storage-system version check, and
 * ErrorInfo parsing of device error replies.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;

namespace EVTARA.FIT.ENI.Tests
{
    public class FormatTests
    {
        /// <summary>
        /// After the format letter comes the byte count 3. D pads each byte to three decimal digits
        /// with commas (000,010,255), and d does the same without commas. H writes two hex digits
        /// with commas (00,0a,ff), and h writes them without.
        /// </summary>
        [Theory]
        [InlineData(FileSerializer.SerializationFormat.DEC_WITH_LZ, "#D:3,000,010,255")]
        [InlineData(FileSerializer.SerializationFormat.DEC_FIXED, "#d:3,000010255")]
        [InlineData(FileSerializer.SerializationFormat.HEX_WITH_LZ, "#H:3,00,0a,ff")]
        [InlineData(FileSerializer.SerializationFormat.HEX_FIXED, "#h:3,000aff")]
        public void FileSerializer_RoundTrips(FileSerializer.SerializationFormat format, string expected)
        {
            var text = FileSerializer.Serialize(new MemoryStream(new byte[] { 0, 10, 255 }), format);
            Assert.Equal(expected, text);
            Assert.Equal(new byte[] { 0, 10, 255 }, FileSerializer.Deserialize(text).ToArray());
        }

        [Fact]
        public void PGMFile_ReadsCompressedImage()
        {
            var pixels = new byte[] { 0, 32, 64, 96, 128, 160, 192, 255 };
            var raw = new MemoryStream();
            // The header gives the type, a comment line, width 4, height 2 and maximum 255, ending
            // in "\r\n". The expected pixels show that data starts right after that pair.
            var header = Encoding.ASCII.GetBytes("P5\n#mock\n4 2\n255\r\n");
            raw.Write(header, 0, header.Length);
            raw.Write(pixels, 0, pixels.Length);
            var packed = new MemoryStream();
            using (var gz = new GZipStream(packed, CompressionMode.Compress))
                gz.Write(raw.ToArray(), 0, (int)raw.Length);

            // True marks the bytes as gzip-compressed; the plain-file test passes false.
            var pgm = new PGMFile(packed.ToArray(), true);

            Assert.Equal("P5", pgm.Type);
            // The comment text is taken after "#" and without its line end.
            Assert.Equal("mock", pgm.Comments);
            Assert.Equal(4, pgm.Width);
            Assert.Equal(2, pgm.Height);
            Assert.Equal(255, pgm.Color);
            Assert.Equal(pixels, pgm.Data);
        }

        [Fact]
        public void PGMFile_ReadsHeaderWithSpacedComment_AndSingleWhitespaceEnd()
        {
            var header = Encoding.ASCII.GetBytes("P5\n# made by mock\n2 1\n255\n");
            var file = new byte[header.Length + 2];
            header.CopyTo(file, 0);
            file[header.Length] = 7;
            // Byte 9 is a tab, yet it must be read as pixel data, because a single newline after
            // the maximum value ends the header.
            file[header.Length + 1] = 9;

            var pgm = new PGMFile(file, false);

            // The space after "#" is kept in the comment.
            Assert.Equal(" made by mock", pgm.Comments);
            Assert.Equal(2, pgm.Width);
            Assert.Equal(new byte[] { 7, 9 }, pgm.Data);
        }

        [Fact]
        public void StorageName_PartsWithSameJoinedText_AreNotEqual()
        {
            // "A.B","C" and "A","B.C" join to the same text, but the names must still differ.
            Assert.False(new StorageName("P1", "A.B", "C") == new StorageName("P1", "A", "B.C"));
        }

        [Fact]
        public void StorageApp_Firmware128_IsNewStorageSystem()
        {
            // Version string "V1.28" counts as the new storage system.
            Assert.True(StorageApp.IsNewStorageSystem("V1.28"));
        }

        [Fact]
        public void ErrorInfo_ParsesDeviceErrors_AndMalformedReplies()
        {
            // The comma inside the quoted message does not split it.
            var err = ErrorInfo.Parse("-113,\"Undefined header, or not\"");
            Assert.Equal(-113, err.Level);
            Assert.Equal("Undefined header, or not", err.Message);
            Assert.True(ErrorInfo.Parse("0,\"No error\"") == ErrorInfo.NoError);

            // Unparseable and empty replies give null, while a non-numeric level gives level 0.
            Assert.Null(ErrorInfo.Parse("garbage"));
            Assert.Null(ErrorInfo.Parse(""));
            Assert.Equal(0, ErrorInfo.Parse("x,\"bad level\"").Level);
        }
    }
}
