namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	/// <summary>
	/// The file format of a saved image. The server maps it by name onto the graphics library's
	/// ImageFormat, so the names must stay the same.
	/// </summary>
	public enum ImageFormat
	{
		Unknown,
		Png,
		Jpeg,
		Bmp,
		Gif,
		Raw
	}
}
