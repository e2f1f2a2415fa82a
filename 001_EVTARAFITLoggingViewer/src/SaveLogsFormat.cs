/*
 * Two formats, Binary and TabbedText, for saving logs; values only.
 */
namespace EVTARA.FIT.Logging.Viewer
{
	public enum SaveLogsFormat
	{
		Binary,
		TabbedText
	}
}
