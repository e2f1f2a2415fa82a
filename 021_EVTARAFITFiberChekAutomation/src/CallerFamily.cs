/*
 * Internal enumeration of caller categories; Unknown is zero, so a default or unset value reads as
 * Unknown.
 */
namespace EVTARA.FIT.FiberChek.Automation
{
	internal enum CallerFamily
	{
		Unknown = 0,
		Internal = 1,
		External = 2,
		ExampleCode = 3,
		AutomationHelpers = 4,
		Remote = 5
	}
}
