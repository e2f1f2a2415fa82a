using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.Communication;
// Just defines how video image gets passed down between app subordinate 
// physical devices and base units
namespace EVTARA.FIT.SmartClassFiber
{
	public class VideoImage: IDisposable
	{
		public byte[] Image;
		public byte SequenceID;		// currently not used, may or may not need it
		public int   GoodPixels;	// number of good pixels received.  
		public int	 Width   = 0; 
      public int   Height  = 0;
		public int	 BytesPerPixel = 1;
      // normally the FIT device will know this, but now even that will not be available
      public UInt32	FiberCenterX = 0xffff;
      public UInt32  FiberCenterY = 0xffff;
      public UInt32 StillImageRawFocus = 0xffff;
      public UInt32 FocusQuality;	
      public UInt32 FocusHighWaterMark;
      public UInt32 NMPerPixel = 0;   // if linear, nm per pixel being used.  If aspherical, leave it 0 and put scale read from calib table in MMPerPixel

		// this is only used by BufeoVideoReader to pass back info needed to calculate bandwidth for mobile interface used.
		public int OriginalMessageLength; 

		/// <summary>
		/// A copy of the frame message the image was decoded from (kept only while
		/// SCFMessageProcessor.IsDFGEnabled is set).
		/// </summary>
		public byte[] OriginalBytes;
		
      public VideoImage(int width, int height, int bytesPerPixel)
		{
         Width  = width;
         Height = height;
			BytesPerPixel = bytesPerPixel;
			// The row width is rounded up to a multiple of 4; for example a width of 638 gives
			// 640, so the buffer holds 640*Height*BytesPerPixel bytes.
			int adjWidth = (width  %4 == 0)? width : width  + 4 - (width  %4);
         // The buffer comes from a shared pool and may hold data from earlier use; GoodPixels
         // counts how much has been written.
         Image = ByteArrayPool.Next(adjWidth*this.Height*this.BytesPerPixel);
			GoodPixels = 0;

		}
		public void AddPixels(byte[] newPixels)
		{
			// Trailing bytes that don't make up a whole pixel are still copied but are not
			// counted.
			int newPixelCount = newPixels.Length / BytesPerPixel;
			int remaining = (Width*Height) - GoodPixels;

			// A chunk larger than the remaining space is dropped entirely, not cut short.
			if(newPixelCount <= remaining)
			{
				// Pixels are written one after another with no row padding, even though the rows
				// in the buffer are padded.
				newPixels.CopyTo(Image,GoodPixels * BytesPerPixel);
				GoodPixels += newPixelCount;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion
	}
}
