/*
 * Stores one decoded microscope video frame as raw pixel bytes plus layout and metadata. The
 * VideoImage constructor derives a padded stride and a pixel format from the bytes per pixel. It
 * also converts focus values and scale into normalized units and takes over the image's
 * OriginalBytes. SpecialFrames supplies shared empty frames that stand for states without a real
 * image.
 */
using System;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.SmartClassFiber;

namespace EVTARA.FIT.FiberChek.Microscopes
{
	public class MicroscopeFrameData : EventArgs, IVideoFrameData
	{
		public byte[] ImageBytes { get; set; }
		public PixelFormat PixelFormat { get; set; }
		public int Width { get; set; }
        public int Height { get; set; }
		public int Stride { get; set; }

		public int ReferenceCount { get; set; }
        public Histogram Histogram { get; set; }        // 1.4 final releaseC2: Added for Automax processing
        public UInt32[] RawBins { get; set; }           // Raw bin values are needed for histogram updates...
        public double PanX { get; set; }                // 1.4 final releaseC2: Added stiching capability for Automax
        public double PanY { get; set; }

        /// <summary>
        /// Physical width in microns, for example 640 pixels × 0.5 µm/pixel = 320 µm. HeightUM
        /// follows the same rule.
        /// </summary>
        public double WidthUM 
        {
            get
            {
                return Width * Metadata.MicronsPerPixel;
            }
        }

        public double HeightUM
        {
            get
            {
                return Height * Metadata.MicronsPerPixel;
            }
        }

        public ImageMetadata Metadata { get; private set; }

        public byte[] OriginalBytes { get; set; }         // BT Support. 

        public MicroscopeFrameData()
        {
            Metadata = new ImageMetadata();
        }

        public MicroscopeFrameData(VideoImage image)
            : this()
        {
			this.Width = image.Width;
			this.Height = image.Height;
			// Worked example: width 5 at 3 bytes per pixel gives 15; 15 % 4 = 3, so 1 is added for
			// a stride of 16. Width 4 at 1 byte per pixel gives 4, which needs no padding.
			this.Stride = image.BytesPerPixel * image.Width;
			// strides must be aligned on 4 byte boudaries.
			this.Stride += this.Stride % 4 > 0 ? 4 - this.Stride % 4 : 0;

			// Only 1 and 3 bytes per pixel are mapped. Any other depth leaves PixelFormat at its
			// default value.
			switch (image.BytesPerPixel)
			{
				case 1:
					this.PixelFormat = EVTARA.FIT.FiberChek.Graphix.PixelFormat.Format8bppIndexed;
					break;
				case 3:
					this.PixelFormat = EVTARA.FIT.FiberChek.Graphix.PixelFormat.Format24bppRgb;
					break;
			}

            // The frame keeps a reference to the same array as the image; the bytes are not
            // copied.
            this.ImageBytes = image.Image;
            // Focus values on a 0–255 scale become 0.0–1.0. For example, 255 gives 1.0 and 51
            // gives 0.2.
            Metadata.FocusQuality = image.FocusQuality / 255.0;
            Metadata.FocusHighWaterMark = image.FocusHighWaterMark / 255.0;
            // Nanometres per pixel become microns per pixel; for example, 500 becomes 0.5.
            Metadata.MicronsPerPixel = image.NMPerPixel / 1000.0;
            Metadata.FiberCircle = new FiberCircle(image.FiberCenterX, image.FiberCenterY, -1.0, this.Width, this.Height);

            // Clearing the image's field after the handoff leaves this frame as the holder of
            // OriginalBytes.
            this.OriginalBytes = image.OriginalBytes;     // BT Support
            image.OriginalBytes = null;
		}
    }

    /// <summary>
    /// Adds a COM picture object that is excluded from serialization by NonSerialized.
    /// </summary>
    public class ComMicroscopeFrameData : MicroscopeFrameData
    {
        // This is for automation only!   Not desirable for memory...
        [NonSerialized]
        public FiberLib.IPictureEx ComImage;
    }

	/// <summary>
	/// Each frame is a single shared instance with zero width, height and stride and an empty byte
	/// array.
	/// </summary>
	public static class SpecialFrames
	{
		public static readonly IVideoFrameData NoMicroscope = new SpecialFrame();
		public static readonly IVideoFrameData Bluetooth = new SpecialFrame();

		private class SpecialFrame : IVideoFrameData
		{
			private byte[] _bytes = new byte[0];

			public byte[] ImageBytes { get { return _bytes; } }
			public EVTARA.FIT.FiberChek.Graphix.PixelFormat PixelFormat { get { return EVTARA.FIT.FiberChek.Graphix.PixelFormat.Undefined; } }
			public int Width { get { return 0; } }
			public int Height { get { return 0; } }
			public int Stride { get { return 0; } }
			public int ReferenceCount { get; set; }
		}
	}
}
