/*
 * Separator options used by IReportOptions.AutoNamingSeparator; None is 4, so a default value of
 * zero means Dot.
 */
namespace EVTARA.FIT.FiberChek.Automation
{
	public enum FieldSeparator
	{
		Dot = 0,
		Dash = 1,
		Underscore = 2,
		Space = 3,
		None = 4
	}
}
