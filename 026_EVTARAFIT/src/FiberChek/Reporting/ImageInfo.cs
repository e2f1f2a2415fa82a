/*
 * Pairs image bytes with a float width and height; the parameterless constructor leaves all three
 * unset.
 */
namespace EVTARA.FIT.FiberChek.Reporting
{
	public class ImageInfo
	{
		public ImageInfo()
		{
		}

		public ImageInfo(byte[] imageData, float width, float height)
		{
			ImageData = imageData;
			Width = width;
			Height = height;
		}

		public byte[] ImageData { get; set; }
		public float Width { get; set; }
		public float Height { get; set; }
	}
}
