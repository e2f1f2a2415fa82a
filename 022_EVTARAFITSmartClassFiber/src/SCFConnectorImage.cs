using System;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// An image of a whole connector end face with the fiber centres found in it.
    /// </summary>
    public class SCFConnectorImage
    {
        /// <summary>8-bit pixels, row by row.</summary>
        public byte[] Image { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>Fiber centres in pixels: [i, 0] is x and [i, 1] is y.</summary>
        public int[,] Centers { get; set; }

        public int CenterCount { get { return Centers == null ? 0 : Centers.GetLength(0); } }

        /// <summary>
        /// Reads the stored form: the SCF image layout (14-byte header with the width at offset 2
        /// and the height at offset 4, then raw 8-bit rows), then a 16-bit centre count and a 16-bit
        /// x and y per centre, all little-endian.
        /// </summary>
        public static SCFConnectorImage FromBinary(byte[] data)
        {
            if (data == null || data.Length < 14)
                throw new ArgumentException("Connector image data too short");
            int width = data[2] + (data[3] << 8);
            int height = data[4] + (data[5] << 8);
            int offset = 14 + width * height;
            if (data.Length < offset)
                throw new ArgumentException("Connector image data too short");

            var image = new SCFConnectorImage { Width = width, Height = height, Image = new byte[width * height] };
            Array.Copy(data, 14, image.Image, 0, width * height);

            int count = data.Length >= offset + 2 ? data[offset] + (data[offset + 1] << 8) : 0;
            count = Math.Min(count, (data.Length - offset - 2) / 4);
            image.Centers = new int[Math.Max(count, 0), 2];
            for (int i = 0; i < count; i++)
            {
                int p = offset + 2 + 4 * i;
                image.Centers[i, 0] = data[p] + (data[p + 1] << 8);
                image.Centers[i, 1] = data[p + 2] + (data[p + 3] << 8);
            }
            return image;
        }
    }
}
