/*
 * Builds filled-in ReportData objects for sample reports: a single-fiber set and a twelve-fiber
 * connector set. Each one pairs fixed header strings with a logo image, a pass/fail flag and
 * per-zone criteria strings keyed by zone index. Image data is read from files in SampleReportData
 * under the install directory. For the single-fiber set, the image layout depends on the requested
 * format. Both sets are consumed by the doc generators and the HTML transform in the reporting
 * test helpers.
 */
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Measurement;
using System.IO;

namespace EVTARA.FIT.FiberChek.Reporting
{
	public class SampleData
	{
		/// <summary>
		/// The HTML case fills FiberImages and two data strings. Every other format adds two sized
		/// images keyed "Image_0" and "Image_1", so the format passed here must match the one the
		/// generator is given.
		/// </summary>
		public static ReportData GenerateSingleFiberReportData(ReportFormat format)
		{
			var reportData = new ReportData();

			// these are required fields that need to be populated in all cases
			reportData.Strings.Add("fcpro_ver_value", "2.3.0.5900");
			reportData.Strings.Add("passfail", "FAIL");
			reportData.Strings.Add("report_name_value", "My MPO Report");
			reportData.Strings.Add("timestamp_value", "1/25/2019 9:45:02 AM");

			// these are optional fields
			reportData.Strings.Add("company_name_value", "Sample Optics Inc");
			reportData.Strings.Add("customer_value", "Example Customer Corp");
			reportData.Strings.Add("location_value", "Example City");
			reportData.Strings.Add("operator_value", "John Doe");
			reportData.Strings.Add("operator_id_value", "jdoe17");
			reportData.Strings.Add("custom_field1_value", "Custom value 1");
			reportData.Strings.Add("custom_field2_value", "Custom value 2");

			reportData.Strings.Add("model_value", "P5000i");
			reportData.Strings.Add("serial_no_value", "F0711-8710-0008");
			reportData.Strings.Add("firmware_ver_value", "2.0.1213.3264");
			reportData.Strings.Add("job_id_value", "Job123");
			reportData.Strings.Add("cable_id_value", "Cable456");
			reportData.Strings.Add("connector_id_value", "Connector789");
			reportData.Strings.Add("fiber_id_value", "Fiber-17");
			reportData.Strings.Add("fiber_type_value", "Simplex");
			reportData.Strings.Add("comments_value", "Job comments, test comments");
			reportData.Strings.Add("profile_name_value", "SM UPC (IEC-61300-3-35 Ed. 2.0)");
			reportData.Strings.Add("optical_setting_value", "Standard Tips (with BAP1)");

			var logoBytes = File.ReadAllBytes(Path.Combine(FCProEnvironment.InstallDirectory, "SampleReportData", "Rhodium.jpg"));
			// The logo is added at 90 by 90 under the key "company_logo".
			reportData.Images.Add("company_logo", new ImageInfo(logoBytes, 90, 90));

			// The flag agrees with the "FAIL" string above, and ZoneCount 4 matches the zone0 to
			// zone3 keys that follow.
			reportData.PassFailResult = false;
			reportData.ZoneCount = 4;

			reportData.Strings.Add("find_scratches_value", "True");
			reportData.Strings.Add("find_dark_scratches_value", "False");
			reportData.Strings.Add("cladding_diam_value", "125");
			reportData.Strings.Add("core_diam_value", "9");
			// The zone keys use indices 0 to ZoneCount-1, so changing ZoneCount means adding or
			// removing the matching name and criteria keys.
			reportData.Strings.Add("zone0_name_size", "Zone A (0 - 25)");
			reportData.Strings.Add("zone1_name_size", "Zone B (25 - 115)");
			reportData.Strings.Add("zone2_name_size", "Zone C (115 - 135)");
			reportData.Strings.Add("zone3_name_size", "Zone D (135 - 250)");
			reportData.Strings.Add("zone0_defect_criteria", "Fail if more than 0 defects.");
			reportData.Strings.Add("zone1_defect_criteria", "Fail if any diameter is more than 5 µm.\r\nFail if more than 5 defects.\r\nExclude if diameter is less than 2 µm");
			// Zones without criteria still get a key, holding empty text, so every zone has both a
			// defect key and a scratch key.
			reportData.Strings.Add("zone2_defect_criteria", "");
			reportData.Strings.Add("zone3_defect_criteria", "Fail if any diameter is more than 10 µm.");
			reportData.Strings.Add("zone0_scratch_criteria", "Fail if more than 0 scratches.");
			reportData.Strings.Add("zone1_scratch_criteria", "Fail if any width is more than 3 µm.");
			reportData.Strings.Add("zone2_scratch_criteria", "");
			reportData.Strings.Add("zone3_scratch_criteria", "");

			reportData.Strings.Add("focus_value", "88");
			reportData.Strings.Add("analysis_details_value", "Zone A: [DEFECTS] More than 0 defects.\r\nZone B: [DEFECTS] Defect > 5 µm, More than 5 defects > 2.0 µm in diameter.\r\nZone D: [DEFECTS] Defect > 10 µm.");

			// In HTML mode each fiber image carries the raw image, a rendered overlay and raw
			// overlay data. The first fiber uses the low-magnification files and the second the
			// high-magnification files.
			if (format == ReportFormat.HTML)
			{
				var fiber1 = new FiberImageData();
				fiber1.Image = File.ReadAllBytes(Path.Combine(FCProEnvironment.InstallDirectory, "SampleReportData", "P5000iFailLow_Image.png"));
				fiber1.OverlayImage = File.ReadAllBytes(Path.Combine(FCProEnvironment.InstallDirectory, "SampleReportData", "P5000iFailLow_OverlayImage.png"));
				fiber1.OverlayData = File.ReadAllBytes(Path.Combine(FCProEnvironment.InstallDirectory, "SampleReportData", "P5000iFailLow_OverlayData.bin"));
				// The scratch view is set to an empty array rather than left unassigned.
				fiber1.ScratchViewImage = new byte[0];
				reportData.FiberImages.Add(fiber1);

				var fiber2 = new FiberImageData();
				fiber2.Image = File.ReadAllBytes(Path.Combine(FCProEnvironment.InstallDirectory, "SampleReportData", "P5000iFailHigh_Image.png"));
				fiber2.OverlayImage = File.ReadAllBytes(Path.Combine(FCProEnvironment.InstallDirectory, "SampleReportData", "P5000iFailHigh_OverlayImage.png"));
				fiber2.OverlayData = File.ReadAllBytes(Path.Combine(FCProEnvironment.InstallDirectory, "SampleReportData", "P5000iFailHigh_OverlayData.bin"));
				fiber2.ScratchViewImage = new byte[0];
				reportData.FiberImages.Add(fiber2);

				// The XML data island and the JSON block are read as text from their sample files
				// and stored as ordinary strings.
				reportData.Strings.Add("xmlDataIsland", File.ReadAllText(Path.Combine(FCProEnvironment.InstallDirectory, "SampleReportData", "P5000iFailXmlDataIsland.txt")));
				reportData.Strings.Add("JSONData", File.ReadAllText(Path.Combine(FCProEnvironment.InstallDirectory, "SampleReportData", "P5000iFailJSONData.json")));
			}
			else
			{
				var bytes = File.ReadAllBytes(Path.Combine(FCProEnvironment.InstallDirectory, "SampleReportData", "P5000iFailLow_OverlayImage.png"));
				// Both overlay images are sized 4*60 by 3*60, which is 240 by 180, a 4:3 shape.
				reportData.Images.Add("Image_0", new ImageInfo(bytes, 4 * 60, 3 * 60));

				bytes = File.ReadAllBytes(Path.Combine(FCProEnvironment.InstallDirectory, "SampleReportData", "P5000iFailHigh_OverlayImage.png"));
				reportData.Images.Add("Image_1", new ImageInfo(bytes, 4 * 60, 3 * 60));
			}

			return reportData;
		}

		/// <summary>
		/// Builds data for one row of twelve connector cells in which only the third cell fails.
		/// Its per-cell images, focus values and details are keyed by cell index, from 0 to 11.
		/// </summary>
		public static ReportData GenerateMPOReportData()
		{
			var reportData = new ReportData();

			// these are required fields that need to be populated in all cases
			reportData.Strings.Add("fcpro_ver_value", "2.3.0.5900");
			reportData.Strings.Add("passfail", "FAIL");
			reportData.Strings.Add("report_name_value", "My MPO Report");
			reportData.Strings.Add("timestamp_value", "1/25/2019 9:45:02 AM");

			// these are optional fields
			reportData.Strings.Add("company_name_value", "Sample Optics Inc");
			reportData.Strings.Add("customer_value", "Example Customer Corp");
			reportData.Strings.Add("location_value", "Example City");
			reportData.Strings.Add("operator_value", "John Doe");
			reportData.Strings.Add("operator_id_value", "jdoe17");
			reportData.Strings.Add("custom_field1_value", "Custom value 1");
			reportData.Strings.Add("custom_field2_value", "Custom value 2");

			reportData.Strings.Add("model_value", "Sidewinder");
			reportData.Strings.Add("serial_no_value", "G2117-0970-0020");
			reportData.Strings.Add("firmware_ver_value", "2.0.1776.3236");
			reportData.Strings.Add("job_id_value", "Job123");
			reportData.Strings.Add("cable_id_value", "Cable456");
			reportData.Strings.Add("connector_id_value", "Connector789");
			reportData.Strings.Add("fiber_type_value", "Ribbon");
			reportData.Strings.Add("comments_value", "Job comments, test comments");
			reportData.Strings.Add("profile_name_value", "Ribbon, SM APC (IEC-61300-3-35 Ed. 2.0)");
			reportData.Strings.Add("connector_type_value", "MPO 12x1");
			reportData.Strings.Add("optical_setting_value", "Ribbon Tips - 1");

			var logoBytes = File.ReadAllBytes(Path.Combine(FCProEnvironment.InstallDirectory, "SampleReportData", "Rhodium.jpg"));
			reportData.Images.Add("company_logo", new ImageInfo(logoBytes, 90, 90));

			reportData.PassFailResult = false;
			// ZoneCount 2 matches the zone0 and zone1 keys below.
			reportData.ZoneCount = 2;

			reportData.Strings.Add("find_scratches_value", "True");
			reportData.Strings.Add("find_dark_scratches_value", "True");
			reportData.Strings.Add("cladding_diam_value", "125");
			reportData.Strings.Add("core_diam_value", "9");
			reportData.Strings.Add("zone0_name_size", "Zone A (0 - 25)");
			reportData.Strings.Add("zone1_name_size", "Zone B (25 - 115)");
			reportData.Strings.Add("zone0_defect_criteria", "Fail if more than 0 defects.");
			reportData.Strings.Add("zone1_defect_criteria", "Fail if any diameter is more than 5 µm.\r\nFail if more than 5 defects.\r\nExclude if diameter is less than 2 µm");
			reportData.Strings.Add("zone0_scratch_criteria", "Fail if more than 4 scratches.\r\nFail if any width is more than 3 µm.");
			reportData.Strings.Add("zone1_scratch_criteria", "");

			// Columns times rows, 12 × 1, equals the length of ConnectorResults, which is indexed
			// 0 to 11.
			reportData.ConnectorColCount = 12;
			reportData.ConnectorRowCount = 1;
			reportData.ConnectorResults = new RibbonConnectorCellState[12];
			for (int i = 0; i < 12; i++)
				reportData.ConnectorResults[i] = RibbonConnectorCellState.Pass;
			// Index 2, the third cell, is the one marked Fail; details_2 and Image_2 are replaced
			// later to match it.
			reportData.ConnectorResults[2] = RibbonConnectorCellState.Fail;

			var stitchedBytes = File.ReadAllBytes(Path.Combine(FCProEnvironment.InstallDirectory, "SampleReportData", "StitchedImage_grayscale.png"));
			// The stitched image uses float dimensions, 540 by 157.4, unlike the whole-number
			// sizes used elsewhere.
			reportData.Images.Add("stitched_image", new ImageInfo(stitchedBytes, 540f, 157.4f));

			// pass
			var bytes = File.ReadAllBytes(Path.Combine(FCProEnvironment.InstallDirectory, "SampleReportData", "MPOFiberPass.png"));
			// A single ImageInfo instance is stored under all twelve image keys, so those entries
			// share one object until Image_2 is given its own.
			var imageInfo = new ImageInfo(bytes, 256, 256);

			for (int i = 0; i < 12; i++)
			{
				// Every cell first gets the passing image, a focus of "88" and "Passes All"; the
				// failing cell is overwritten after the loop.
				reportData.Images.Add(string.Format("Image_{0}", i), imageInfo);
				reportData.Strings.Add(string.Format("focus_{0}", i), "88");
				reportData.Strings.Add(string.Format("details_{0}", i), "Passes All");
			}

			// This runs after the loop, so the indexer replaces the "Passes All" text written for
			// cell 2 and matches its Fail state.
			reportData.Strings["details_2"] = "Zone A: [DEFECTS] More than 0 defects.\r\nZone B: [DEFECTS] Defect > 5 µm.";

			// fail
			bytes = File.ReadAllBytes(Path.Combine(FCProEnvironment.InstallDirectory, "SampleReportData", "MPOFiberFail.png"));
			// The failing image gets its own ImageInfo at the same 256 by 256 size, replacing the
			// shared passing one only for cell 2.
			reportData.Images["Image_2"] = new ImageInfo(bytes, 256, 256);

			return reportData;
		}
	}
}
