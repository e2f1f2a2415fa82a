/*
 * Builds the string table for the grouped MPO TOC page. It holds a name, localized pass/fail text
 * and start page for each connector, the pass/fail list that drives coloring, and shared header
 * values. The timestamp comes from the first connector for which GetFirstResult returns a result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Reporting
{
	public class GroupedMPOReportDataGenerator : MPOReportDataGenerator
	{
		public ReportData GenerateTOCData(IList<IConnectorTest> results, ISCFDeviceInfo deviceInfo, ReportOptions options)
		{
			var data = new ReportData();

			CombinedInspectionResult firstCir = null;
			// Page numbering starts at 2 for the first connector.
			int pageIdx = 2;
			for(int i = 0; i < results.Count; i++) 
			{
				var result = results[i];
				if (firstCir == null)
				{
					firstCir = GetFirstResult(result);
				}

				data.Strings.Add("conn_name_" + i, result.ConnectorID);
				// PassFailResult may be null here; an unknown result gets an empty string and is still
				// added to PassFailResults.
				data.Strings.Add("result_" + i, !result.PassFailResult.HasValue ? "" : result.PassFailResult.Value ? LocalizationExtensions.Localize("PASS") : LocalizationExtensions.Localize("FAIL"));
				data.PassFailResults.Add(result.PassFailResult);
				
				// Each connector takes one page plus one page per four viewable fibers, rounded
				// up. For example, nine viewable fibers give 3 + 1 = 4 pages, so a connector
				// starting on page 2 pushes the next one to page 6.
				int fiberViewableCount = (int)Math.Ceiling(result.FiberStates.Count(s => s.IsViewable())/4d) + 1;
				data.Strings.Add("page_" + i, MiscUtils.ToInvariantString(pageIdx));
				pageIdx += fiberViewableCount;
			}

			data.Strings.Add("fcpro_ver_value", FCProEnvironment.AppVersion.ToString(4));
			data.Strings.Add("report_name_value", "");
			data.Strings.Add("timestamp_value", firstCir != null ? firstCir.InspectionTimeStamp.ToString(options.Culture) : "");
			data.Strings.Add("model_value", deviceInfo.Model);
			data.Strings.Add("serial_no_value", deviceInfo.SerialNumber);
			data.Strings.Add("firmware_ver_value", deviceInfo.FirmwareVersion.ToString());

			return data;
		}
	}
}
