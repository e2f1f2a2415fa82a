namespace EVTARA.FIT.FiberChek.Automation
{
	/// <summary>
	/// Represents the possible message box's for FiberChekPRO
	/// </summary>
	public enum MessageBoxType
	{
		/// <summary>
		/// The style of message box shown.
		/// </summary>
		Normal,
		Warning,
		Error,
		Question,
		Informational = Normal
	}
}
