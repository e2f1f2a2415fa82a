using System;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// Works out the image scale from a live frame of a fiber of known cladding diameter.
    /// </summary>
    public static class MPPCalculator
    {
        /// <summary>
        /// Returns the microns per pixel of an 8-bit image (rows padded to 4 bytes, as VideoImage
        /// holds them) showing a fiber end face whose cladding is claddingDiameterNM across. The
        /// cladding is the region brighter than halfway between the darkest and the brightest
        /// pixels; its area gives its diameter in pixels. Returns 0 when no region is found.
        /// </summary>
        public static float ComputeUMPerPixel(byte[] image, int width, int height, int claddingDiameterNM)
        {
            int stride = width % 4 == 0 ? width : width + 4 - (width % 4);
            if (image == null || width <= 0 || height <= 0 || image.Length < stride * (height - 1) + width)
                return 0;

            int min = 255, max = 0;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int v = image[y * stride + x];
                    if (v < min) min = v;
                    if (v > max) max = v;
                }
            int threshold = (min + max) / 2;
            if (max == min)
                return 0;

            long area = 0;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    if (image[y * stride + x] > threshold)
                        area++;

            double diameterPx = 2 * Math.Sqrt(area / Math.PI);
            return (float)(claddingDiameterNM / 1000.0 / diameterPx);
        }
    }
}
