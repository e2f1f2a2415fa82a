namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	public enum AutoFocusStatus
	{
		/// <summary>
		/// The outcome of an autofocus run. afsSucceeded is success; the others are the reasons it
		/// stopped.
		/// </summary>
		afsSucceeded,
		afsStalled,
		afsCanceled,
		afsCanceledOutOfRange,
		afsCanceledUncalibratedFM,
		afsBlurryCertificate,
		afsImageAcquisitionFailed
	}
}
