using System.Runtime.InteropServices;

namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	[ComVisible(true)]
	public enum CaptureButtonBehavior
	{
		/// <summary>
		/// CaptureAnalyze runs an inspection, while CaptureOnly only freezes the live image.
		/// </summary>
		CaptureAnalyze,
		CaptureOnly,
		/// <summary>
		/// How the capture button is pressed: Touch (a tap) or Hold.
		/// </summary>
		Touch,
		Hold
	}
}
