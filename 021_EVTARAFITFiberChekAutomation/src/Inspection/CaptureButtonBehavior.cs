using System.Runtime.InteropServices;

namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	[ComVisible(true)]
	public enum CaptureButtonBehavior
	{
		/// <summary>
		/// Test runs an inspection, while Freeze only freezes the live image.
		/// </summary>
		Test,
		Freeze
	}
}
