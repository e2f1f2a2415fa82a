using System.ComponentModel;
using Microscopes = EVTARA.FIT.FiberChek.Microscopes;
using Graphix = EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	/// <summary>
	/// Interface for an object that allows manual calibration of the pixel size of the image.
	/// </summary>
	public interface ISizingCalibrator : INotifyPropertyChanged
	{
		ICircleFinder CircleFinder { get; }
		/// <summary>
		/// Derived from the four line positions set by the user against the captured image.
		/// </summary>
		double MicronsPerPixel { get; }
		/// <summary>
		/// Line positions are in image pixels, not microns.
		/// </summary>
		double LeftLinePx { get; set; }
		double RightLinePx { get; set; }
		double TopLinePx { get; set; }
		double BottomLinePx { get; set; }
		Microscopes.MicroscopeFrameData CapturedImage { get; }
		Graphix.FiberCircle FiberCircle { get; }

		/// <summary>
		/// Grabs a frame and recomputes the fiber circle and scale; returns false if that fails.
		/// </summary>
		bool CaptureAndCompute();

		/// <summary>
		/// Moves the four lines to the positions estimated from the found fiber circle.
		/// </summary>
		void SnapToEstimate();
	}
}
