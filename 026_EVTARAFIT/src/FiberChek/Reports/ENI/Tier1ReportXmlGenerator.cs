/*
 * Turns Tier1 loss-test report data into XML under a FiberCertRpt root element. There are two
 * GenerateXml overloads, one for single-fiber (OLTS) reports and one for multi-fiber (MPO)
 * reports. Both write the JSON data and header, then call WriteCommonTier1Data for the shared
 * result, setup, serial, length and calibration fields, and finish with device and application
 * version elements. The single-fiber path adds cable info, per-wavelength results through
 * WriteFiberResult, and linked end-face images. The MPO path adds polarity and per-fiber readings
 * through WriteWavelengthData. Each call writes UTF-8 without a byte order mark into a new
 * MemoryStream and returns it with its position after the last written byte.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.ENI;
using EVTARA.FIT.ENI.TIER1;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using System.Xml;

namespace EVTARA.FIT.FiberChek.Reports.ENI {
    public class Tier1ReportXmlGenerator : OpticalReportXmlGenerator {
        /// <summary>
        /// Picks which directions WriteFiberResult emits: LR alone, RL alone, or both.
        /// </summary>
        private enum FieldsToWrite { LR, RL, BOTH };
        /// <summary>
        /// Converts metres to feet. It is applied only to MFR measurements whose LengthUnit is
        /// "FT", e.g. 100 m becomes 328.1 once written with F1.
        /// </summary>
        public double FEET_PER_METER = 3.2808399200439453;
        /// <summary>
        /// Single-fiber report. The element order is root, JSONData, header, common Tier1 data,
        /// optional CableInfo, optional wavelengths, optional FiberFaces, then device and version
        /// info.
        /// </summary>
        public MemoryStream GenerateXml(ITier1ReportInfo info) {
            var mem = new MemoryStream();
            var output = new XmlTextWriter(mem, new UTF8Encoding(false));

            output.WriteStartElement("FiberCertRpt");
            // The root is started without an XML declaration, so the first thing written is the
            // FiberCertRpt element itself.
            output.WriteElementString("JSONData", info.JSONData);
            WriteHeaderInfo(output, info);

            // The report-level pass flag goes into Result, while the measurement's own flag
            // becomes Tier1Result inside this call.
            WriteCommonTier1Data(info.Measurement, output, info.OverallPassFail, info.ProjectName);

            // Each cable entry key is used unchanged as an element name, with its value as the
            // text.
            if (info.Measurement.CableListData != null) {
                output.WriteStartElement("CableInfo");
                foreach (var item in info.Measurement.CableListData) {
                    output.WriteElementString(item.Key, item.Value);
                }
                output.WriteEndElement();
            }

            var wav1 = info.Measurement.Wavelength1;
            var wav2 = info.Measurement.Wavelength2;
            // Wavelength 2 is written only inside this block, so a second wavelength never appears
            // without a first.
            if (wav1 != null) {
                output.WriteStartElement("Tier1Wavelengths");
                output.WriteElementString("Wavelength1", wav1.Wavelength.ToInvariantString());
                output.WriteStartElement("Wave1");
                // The loopback decision comes only from wavelength 1's setup data and is reused
                // for wavelength 2 below.
                var isLoopback = wav1.TestSetupData["MeasType"].ToUpper().Contains("LOOPBACK");
                // A bidirectional wavelength writes both directions for each fiber. Otherwise
                // fiber 1 gets only LR and fiber 2 gets only RL.
                WriteFiberResult(output, "F1", wav1.Fiber1, wav1.PassFailThreshold, wav1.IsBiDi ? FieldsToWrite.BOTH : FieldsToWrite.LR);
                // In loopback mode the F2 element is left out entirely, for both wavelengths.
                if (!isLoopback) {
                    WriteFiberResult(output, "F2", wav1.Fiber2, wav1.PassFailThreshold, wav1.IsBiDi ? FieldsToWrite.BOTH : FieldsToWrite.RL);
                }
                output.WriteEndElement();

                if (wav2 != null) {
                    output.WriteElementString("Wavelength2", wav2.Wavelength.ToInvariantString());
                    output.WriteStartElement("Wave2");
                    WriteFiberResult(output, "F1", wav2.Fiber1, wav2.PassFailThreshold, wav2.IsBiDi ? FieldsToWrite.BOTH : FieldsToWrite.LR);
                    if (!isLoopback) {
                        WriteFiberResult(output, "F2", wav2.Fiber2, wav2.PassFailThreshold, wav2.IsBiDi ? FieldsToWrite.BOTH : FieldsToWrite.RL);
                    }
                    output.WriteEndElement();
                }
                output.WriteEndElement();
            }

            // FiberFaces is written only when at least one linked inspection exists, so an empty
            // list produces no element.
            if (info.LinkedInspections != null && info.LinkedInspections.Count > 0) {
                output.WriteStartElement("FiberFaces");
                for (int i = 0; i < info.LinkedInspections.Count; i++) {
                    // Builds the inspection result for this image with the report's user info;
                    // only its high-magnification image is used below.
                    var inspectionImage = ENIReportInfoGenerator.BuildInspectionResult(info.LinkedInspections[i], info.UserInfo);

                    // The cast requires ImageInfo to be an MScopeTestedImageInfo; any other type
                    // throws InvalidCastException.
                    var mscopeInfo = (MScopeTestedImageInfo)info.LinkedInspections[i].ImageInfo;
                    output.WriteStartElement("EndFace");
                    // Joins fiber ID and internal ID with a dot, e.g. "A" and 3 give "A.3".
                    output.WriteElementString("FiberName", mscopeInfo.FiberID + "." + mscopeInfo.InternalID);
                    output.WriteElementString("ProfileName", mscopeInfo.ProfileName);
                    string passFail = mscopeInfo.Passes ? "PASS" : "FAIL";
                    output.WriteElementString("Result", passFail.Localize());
                    output.WriteElementString("NonLocalizedResult", passFail);
                    output.WriteElementString("Timestamp", FormatDate(mscopeInfo.Timestamp));

                    // NOTE: Hardcoded to take HighMag images out of the ENI results
                    BaseXMLGenerator.WriteImageToBase64Xml(inspectionImage.HighMagResult.Image, 320, 240, output, "Base64Image");
                    output.WriteEndElement();
                }
                output.WriteEndElement();
            }

            output.WriteElementString("DeviceName", info.DeviceInfo.Model);
            // The firmware version gets a "V0" prefix, e.g. "1.2" becomes "V01.2".
            output.WriteElementString("DeviceFirmwareVer", "V0" + info.DeviceInfo.FirmwareVersion);
            output.WriteElementString("FCProVer", string.Format("FiberChekPRO {0}", FCProEnvironment.AppVersion));
            // Closes the FiberCertRpt root. The writer must be flushed after this, or buffered
            // output would be missing from mem.
            output.WriteEndElement();
            output.Flush();
            mem.Flush();

            return mem;
        }

        /// <summary>
        /// Writes one fiber element with an LR and/or RL child. Both children take their result
        /// from the single ReadingPassFail flag and share the same limit; Loss, Margin, Absolute
        /// and Reference come from that direction's own readings.
        /// </summary>
        private void WriteFiberResult(XmlTextWriter xmlWriter, string elementName, FiberResult fiberResult, double passFailThreshold, FieldsToWrite flags) {
            xmlWriter.WriteStartElement(elementName);

            if (flags == FieldsToWrite.BOTH || flags == FieldsToWrite.LR) {
                xmlWriter.WriteStartElement("LR");
                xmlWriter.WriteElementString("NonLocalizedResult", fiberResult.ReadingPassFail ? "PASS" : "FAIL");
                xmlWriter.WriteElementString("Result", (fiberResult.ReadingPassFail ? "PASS" : "FAIL").Localize());
                xmlWriter.WriteElementString("Loss", fiberResult.LR.PowerdB.Power.ToInvariantString("f2"));
                xmlWriter.WriteElementString("Limit", passFailThreshold.ToInvariantString("f2"));
                xmlWriter.WriteElementString("Margin", fiberResult.LR.PowerMRGN.Power.ToInvariantString("f2"));
                xmlWriter.WriteElementString("Absolute", fiberResult.LR.PowerdBm.Power.ToInvariantString("f2"));
                // The Reference is absolute power plus loss, e.g. -20.50 dBm + 1.25 dB gives
                // -19.25; RL below takes its own direction's values the same way.
                xmlWriter.WriteElementString("Reference", (fiberResult.LR.PowerdBm.Power + fiberResult.LR.PowerdB.Power).ToInvariantString("f2"));
                xmlWriter.WriteEndElement();
            }
            if (flags == FieldsToWrite.BOTH || flags == FieldsToWrite.RL) {
                xmlWriter.WriteStartElement("RL");
                xmlWriter.WriteElementString("NonLocalizedResult", fiberResult.ReadingPassFail ? "PASS" : "FAIL");
                xmlWriter.WriteElementString("Result", (fiberResult.ReadingPassFail ? "PASS" : "FAIL").Localize());
                xmlWriter.WriteElementString("Loss", fiberResult.RL.PowerdB.Power.ToInvariantString("f2"));
                xmlWriter.WriteElementString("Limit", passFailThreshold.ToInvariantString("f2"));
                xmlWriter.WriteElementString("Margin", fiberResult.RL.PowerMRGN.Power.ToInvariantString("f2"));
                xmlWriter.WriteElementString("Absolute", fiberResult.RL.PowerdBm.Power.ToInvariantString("f2"));
                xmlWriter.WriteElementString("Reference", (fiberResult.RL.PowerdBm.Power + fiberResult.RL.PowerdB.Power).ToInvariantString("f2"));
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Shared by both overloads. It writes only child elements, so the caller must already have
        /// opened the root.
        /// </summary>
        private void WriteCommonTier1Data(ITier1Measurement measurement, XmlTextWriter xmlWriter, bool overallPass, string projectName) {
            // The unit check ignores case, so "ft" and "FT" both enable feet conversion.
            bool isFt = MiscUtils.EqualsIgnoreCase(measurement.LengthUnit, "FT");
            var overallPassFail = overallPass ? "PASS" : "FAIL";
            xmlWriter.WriteElementString("Result", overallPassFail.Localize());
            xmlWriter.WriteElementString("NonLocalizedResult", overallPassFail);
            xmlWriter.WriteElementString("Site", projectName);
            xmlWriter.WriteElementString("CableLabel", measurement.FiberID);
            if (measurement.TestSetupData != null) {
                xmlWriter.WriteStartElement("TestInfo");
                foreach (var data in measurement.TestSetupData) {
                    // Only the lengthlimit entry of an MFR measurement in feet is converted. Every
                    // key is lowercased before it is written as an element name.
                    if (isFt && MiscUtils.EqualsIgnoreCase(data.Key, "lengthlimit") && measurement is EVTARA.FIT.ENI.Tier1MFRMeasurement) {
                        // A value that does not parse becomes 0, so "50" writes 164.0 and
                        // unparsable text writes 0.0.
                        double lengthLimit = MiscUtils.TryParseDouble(data.Value, 0) * FEET_PER_METER;
                        xmlWriter.WriteElementString(data.Key.ToLower(), lengthLimit.ToInvariantString("F1"));
                    } else {
                        xmlWriter.WriteElementString(data.Key.ToLower(), data.Value);
                    }
                }
                xmlWriter.WriteEndElement();
            }
            var tier1PassString = measurement.OverallPassFail ? "PASS" : "FAIL";
            xmlWriter.WriteElementString("Tier1ResultNonLocalized", tier1PassString);
            xmlWriter.WriteElementString("Tier1Result", tier1PassString.Localize());
            xmlWriter.WriteElementString("TimeStamp", measurement.Timestamp.ToString());
            xmlWriter.WriteElementString("LocalSerNo", measurement.SerialNumber);
            // Without remote device info, both RemoteSerNo and RemoteCalDate are omitted.
            if (measurement.RemoteDeviceInfo != null) {
                xmlWriter.WriteElementString("RemoteSerNo", measurement.RemoteDeviceInfo.SerialNumber);
                if (measurement.RemoteDeviceInfo.CalibrationDate.HasValue) {
                    var remoteCalDate = measurement.RemoteDeviceInfo.CalibrationDate.Value;
                    // Written as a four-digit year, then two-digit month and day, joined by
                    // hyphens; the same layout is used for LocalCalDate.
                    xmlWriter.WriteElementString("RemoteCalDate", string.Format("{0:D4}-{1:D2}-{2:D2}", remoteCalDate.Year, remoteCalDate.Month, remoteCalDate.Day));
                }
            }
            // These adapter labels are fixed text and, unlike the results, are not localized.
            xmlWriter.WriteElementString("LocalAdapter", "Local Adapter");
            xmlWriter.WriteElementString("TestSetupName", measurement.TestSetupName);
            xmlWriter.WriteElementString("RemoteAdapter", "Remote Adapter");
            double length = measurement.FiberLength;
            // Only MFR lengths are scaled here; single-fiber lengths are written as stored,
            // whatever LengthUnit says.
            if (isFt && measurement is EVTARA.FIT.ENI.Tier1MFRMeasurement) {
                length *= FEET_PER_METER;
            }
            xmlWriter.WriteElementString("Length", length.ToInvariantString("F1"));
            xmlWriter.WriteElementString("LengthUnit", measurement.LengthUnit);
            xmlWriter.WriteElementString("LengthPassFail", measurement.LengthPasses ? "PASS" : "FAIL");
            xmlWriter.WriteElementString("PropagationDelay", measurement.PropagationDelay.ToInvariantString("F2"));
            // A blank calibration string writes nothing. A string that does not parse under the
            // invariant culture logs a warning and also leaves out LocalCalDate.
            if (!MiscUtils.IsNullOrWhiteSpace(measurement.CalibrationDate)) {
                System.DateTime calDate;
                if (System.DateTime.TryParse(measurement.CalibrationDate, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out calDate)) {
                    xmlWriter.WriteElementString("LocalCalDate", string.Format("{0:D4}-{1:D2}-{2:D2}", calDate.Year, calDate.Month, calDate.Day));
                } else {
                    ReportUtils.Logger.Warn("Failed to parse calibration date string \"{0}\"", measurement.CalibrationDate);
                }
            }
        }

        /// <summary>
        /// MPO report. It writes the same header and common block, then polarity, then one MPOInfo
        /// per wavelength inside MPOOpmData.
        /// </summary>
        public MemoryStream GenerateXml(ITier1MFRReportInfo info) {
            var mem = new MemoryStream();
            var output = new XmlTextWriter(mem, new UTF8Encoding(false));

            output.WriteStartElement("FiberCertRpt");
            output.WriteElementString("JSONData", info.JSONData);
            WriteHeaderInfo(output, info);

            WriteCommonTier1Data(info.Measurement, output, info.OverallPassFail, info.ProjectName);

            output.WriteElementString("Polarity", info.Measurement.WavelengthResults.Polarity.ToString());
            string polarity = info.Measurement.WavelengthResults.PolarityResult ? "PASS" : "FAIL";
            output.WriteElementString("NonLocalizedPolarityResult", polarity);
            output.WriteElementString("PolarityResult", info.Measurement.WavelengthResults.PolarityResult ? "PASS".Localize() : "FAIL".Localize());

            output.WriteStartElement("MPOOpmData");
            // Wavelength indexes 1 and 2 are both read unconditionally, so Fibers must hold
            // entries at both indexes.
            for (int waveIndex = 1; waveIndex <= 2; waveIndex++) {
                WriteWavelengthData(output, info.Measurement.WavelengthResults, waveIndex);
            }
            output.WriteEndElement();

            output.WriteElementString("DeviceName", info.DeviceInfo.Model);
            output.WriteElementString("DeviceFirmwareVer", "V0" + info.DeviceInfo.FirmwareVersion);
            output.WriteElementString("FCProVer", string.Format("FiberChekPRO {0}", FCProEnvironment.AppVersion));
            output.WriteEndElement();
            output.Flush();
            mem.Flush();

            return mem;
        }

        /// <summary>
        /// Writes the wavelength, the limit for that index, and one MPOFiber per reading in that
        /// wavelength's list.
        /// </summary>
        private void WriteWavelengthData(XmlWriter xmlWriter, MPOOpmResult result, int waveIndex) {
            xmlWriter.WriteStartElement("MPOInfo");
            xmlWriter.WriteElementString("Wavelength", result.Fibers[waveIndex].Wavelength.ToInvariantString());
            // Index 1 selects LimitWave1; any other index selects LimitWave2.
            xmlWriter.WriteElementString("Limit", (waveIndex == 1 ? result.LimitWave1 : result.LimitWave2).ToInvariantString("f2"));

            foreach (var reading in result.Fibers[waveIndex].Readings) {
                xmlWriter.WriteStartElement("MPOFiber");
                // The displayed value is a check mark or an X symbol, while the non-localized copy
                // below uses PASS/FAIL.
                xmlWriter.WriteElementString("ConsiderPF", reading.ConsiderPF ? "√" : "X");
                xmlWriter.WriteElementString("NonLocalizedConsiderPF", reading.ConsiderPF ? "PASS" : "FAIL");
                xmlWriter.WriteElementString("NonLocalizedResult", reading.Result ? "PASS" : "FAIL");
                xmlWriter.WriteElementString("Result", (reading.Result ? "PASS" : "FAIL").Localize());
                xmlWriter.WriteElementString("Loss", reading.Loss.ToInvariantString("f2"));
                xmlWriter.WriteElementString("Margin", reading.Margin.ToInvariantString("f2"));
                xmlWriter.WriteElementString("Reference", reading.Reference.ToInvariantString("f2"));
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();
        }
    }
}
