using EVTARA.FIT.SST.FFOS;

namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// Reads the images that <see cref="BinaryWriterEx"/> writes.
    /// </summary>
    public static class ImageReaderExtensions
    {
        /// <summary>
        /// Reads an image written by BinaryWriterEx.Write(IFASTSerializable); null when null was written.
        /// </summary>
        public static Image ReadImage(this BinaryReaderEx reader)
        {
            return reader.ReadBoolean() ? Image.Read(reader) : null;
        }
    }
}
