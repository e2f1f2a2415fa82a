/*
 * Six level comparison modes, from LessThan through GreaterThan, as values only.
 */
namespace EVTARA.FIT.Logging.Viewer
{
	public enum LevelComparison
	{
		LessThan,
		LessThanOrEqualTo,
		EqualTo,
		NotEqualTo,
		GreaterThanOrEqualTo,
		GreaterThan,
	}
}
