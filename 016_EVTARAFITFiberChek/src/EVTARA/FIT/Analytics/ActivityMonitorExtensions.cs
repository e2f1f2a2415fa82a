/*
 * Adds a Save Report tracker to ActivityMonitor that flattens report settings into one key-value
 * label under the Inspection category.
 */
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.DotNetCommons;
using System.Collections.Generic;

namespace EVTARA.FIT.Analytics
{
    public static class ActivityMonitorExtensions
    {
        public static void TrackSaveReport(this ActivityMonitor actMon, ReportLayout layout, int fiberCount, ReportFormat format, IDictionary<string, string> props = null)
        {
            Dictionary<string, string> kvp = new Dictionary<string, string>();
            kvp.Add("layout", layout.ToString());
            // Count is sent only for OnePerPage. For example, OnePerPage with 12 fibers as PDF
            // gives layout, count 12 and format.
            if (layout == ReportLayout.OnePerPage)
                kvp.Add("count", fiberCount.ToInvariantString());
            kvp.Add("format", format.ToString());
            // Extra props use Add, so a key already present, such as layout, throws
            // ArgumentException.
            if (props != null)
                foreach (var pair in props)
                    kvp.Add(pair.Key, pair.Value);
            actMon.TrackEvent(EventCategories.Inspection, "Save Report", ActivityMonitor.GetKVPLabelString(kvp));
        }
    }
}
