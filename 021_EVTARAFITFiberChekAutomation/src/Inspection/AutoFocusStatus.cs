namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	public enum AutoFocusStatus
	{
		/// <summary>
		/// Running means autofocus is in progress. The other values are final outcomes.
		/// </summary>
		Running,
		Pass,
		MotorPower,
		NoFocus,
		NoContrast,
		NoMotorDefined,
		ConnectionProblems,
		NoFiber
	}
}
