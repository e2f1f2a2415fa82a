/*
 * Image viewer that combines the inspected-image and zoom-pan controls with opening and closing a
 * file.
 */
namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	public interface IImageView : IInspectedImageControls, IZoomPanView
	{
		void OpenFile( string filePath );
		void CloseFile();
	}
}
