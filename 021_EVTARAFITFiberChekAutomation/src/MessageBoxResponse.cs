using System;

namespace EVTARA.FIT.FiberChek.Automation
{
	/// <summary>
	/// Represents the possible permutations of message box buttons
	/// that the user may have clicked to close the message box.
	/// </summary>
	//Somehow, it is possible to have none of the standard possesed buttons.  Wierd, but true.
	[Flags]
	public enum MessageBoxResponse : byte
	{
		/// <summary>
		/// Flags, so combined values such as YesNoCancel are bitwise ORs of the single buttons.
		/// </summary>
		None = 0,
		OK = 1,
		Cancel = 2,
		Yes = 4,
		No = 8,
		OKCancel = OK | Cancel,
		YesNo = Yes | No,
		YesNoCancel = Yes | No | Cancel,
		Okay = OK
	}
}
