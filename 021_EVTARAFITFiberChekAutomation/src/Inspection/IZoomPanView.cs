namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	/// <summary>
	/// Zoom and pan of an image view, in image pixels.
	/// </summary>
	public interface IZoomPanView
	{
		double Zoom { get; }
		void SetZoom( double zoom, int centerX, int centerY );
		int PanX { get; set; }
		int PanY { get; set; }
		bool IsUserZoomAndPanEnabled { get; set; }
		int ImagePixelWidth { get; }
		int ImagePixelHeight { get; }
	}
}
