/*
 * Lists the two operator values, AND and OR, with no attached logic.
 */
namespace EVTARA.FIT.Logging.Viewer
{
	public enum BooleanOperator
	{
		AND,
		OR
	}
}
