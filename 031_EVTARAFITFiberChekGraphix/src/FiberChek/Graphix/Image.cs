using System;
using System.IO;
using EVTARA.FIT.SST.FFOS;
using EVTARA.FIT.SST.MCOSST;
using GdiPixelFormat = System.Drawing.Imaging.PixelFormat;

namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// A bitmap held as managed bytes, row by row without padding. An 8 bit image has one gray byte
    /// per pixel; a 32 bit image has four bytes per pixel in A, R, G, B order.
    /// </summary>
    [Serializable]
    public class Image : IFASTSerializable, IObjectMappable
    {
        protected Image(int width, int height, GdiPixelFormat pixelFormat, byte[] data)
        {
            Width = width;
            Height = height;
            PixelFormat = pixelFormat;
            Data = data ?? new byte[width * height * BytesPerPixel(pixelFormat)];
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>
        /// Format8bppIndexed for gray images, Format32bppArgb for colour images.
        /// </summary>
        public GdiPixelFormat PixelFormat { get; private set; }

        public byte[] Data { get; private set; }

        public Image Clone()
        {
            return Create(Width, Height, PixelFormat, (byte[])Data.Clone());
        }

        internal static int BytesPerPixel(GdiPixelFormat pixelFormat)
        {
            return pixelFormat == GdiPixelFormat.Format8bppIndexed ? 1 : 4;
        }

        /// <summary>
        /// Creates the image class that fits the pixel format.
        /// </summary>
        internal static Image Create(int width, int height, GdiPixelFormat pixelFormat, byte[] data)
        {
            if (pixelFormat == GdiPixelFormat.Format8bppIndexed)
            {
                return new Image8BitGrayscale(width, height, data);
            }
            return new Image32BitColor(width, height, data);
        }

        #region FAST Serialization

        /// <summary>
        /// Reads an image written by <see cref="FASTSerialize"/>, after the presence flag.
        /// </summary>
        internal static Image Read(BinaryReaderEx reader)
        {
            var pixelFormat = (GdiPixelFormat)reader.ReadInt32();
            int width = reader.ReadInt32();
            int height = reader.ReadInt32();
            byte[] data = reader.ReadBytes(reader.ReadInt32());
            return Create(width, height, pixelFormat, data);
        }

        public void FASTSerialize(BinaryWriterEx writer)
        {
            writer.Write((int)PixelFormat);
            writer.Write(Width);
            writer.Write(Height);
            writer.Write(Data.Length);
            // BinaryWriterEx.Write(IList<T>) would take the bytes as a list of objects.
            ((BinaryWriter)writer).Write(Data);
        }

        #endregion

        #region IObjectMappable

        protected Image(IObjectMap map)
            : this(map.GetInt("Width"), map.GetInt("Height"), (GdiPixelFormat)map.GetInt("PixelFormat"),
                   Convert.FromBase64String(map.GetString("Data")))
        {
        }

        public void MapTo(IObjectMap map)
        {
            map.SetInt("Width", Width);
            map.SetInt("Height", Height);
            map.SetInt("PixelFormat", (int)PixelFormat);
            map.SetString("Data", Convert.ToBase64String(Data));
        }

        #endregion
    }
}
