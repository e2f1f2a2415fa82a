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
		CaptureOnly
	}
}
