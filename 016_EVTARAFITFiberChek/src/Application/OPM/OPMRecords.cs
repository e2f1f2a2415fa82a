/*
 * Converts power meter readings into OPMRecord values and builds CSV-ready output from them. The
 * import workflow calls ToStoredOPMRecord for each reading, then CreateOPMJsonString for a
 * metadata summary. It then calls ToDataTable, which stores that summary as header XML and lays
 * each record out across twelve string columns. Every cell is text, already formatted in the
 * current culture.
 */
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Reports;
using EVTARA.FIT.SST;
using EVTARA.FIT.USBPowerMeter;
using System;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.FiberChek.Application.ORCA;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    public class OPMRecords : FCProRecords
    {
        /// <summary>
        /// The order here must match the order of the rowData.Add calls in ToDataTable, because
        /// each row is added positionally.
        /// </summary>
        public static readonly string[] ColumnNames =
        {
            "Date", "Time", "Device Model", "Device ID", "Measurement", 
            "Units", "Reference (dBm)", "Limit", "Pass/Fail", 
            "Wavelength (nm)", "Frequency (Hz)", "Notes"
        };

        /// <summary>
        /// The image label and notes are fixed values. The overall result, its details and an
        /// optional project name are added after the common metadata.
        /// </summary>
        private static string CreateJsonString(string fileType, UserInfo userInfo,
            DateTime resultTimestamp, OverallResult overallResult, StrataSyncDevice device, string project)
        {
            string imageLabel = "NA,NA,NA";
            string notes = "";

            PropertyMap subreportMap = new PropertyMap();
            AppUtils.WriteCommonMetadata(fileType, userInfo, resultTimestamp, imageLabel, notes, device,
                                 subreportMap);
            subreportMap.SetString("OverallResult", overallResult.Result());
            subreportMap.SetString("ResultDetails", overallResult.DetailedResult());
            if (!string.IsNullOrWhiteSpace(project))
            {
                subreportMap.SetString("ProjectName", project);
            }

            return subreportMap.ToJSONString(false);
        }

        /// <summary>
        /// Only records with a Pass value affect the overall result. The timestamp is the latest
        /// record time, or DateTime.Now when no record has a time after DateTime.MinValue, as with
        /// readings converted by the import.
        /// </summary>
        public static string CreateOPMJsonString(List<OPMRecord> records, UserInfo userInfo, StrataSyncDevice device)
        {
            var overallResult = new OverallResult();
            DateTime recordTime = DateTime.MinValue;
            foreach (var rec in records)
            {
                if(rec.Pass != null)
                {
                    overallResult.Update(rec.Pass == true);
                }  
                  
                if (rec.TimeStamp > recordTime)
                {
                    recordTime = rec.TimeStamp;
                }
            }

            if(recordTime == DateTime.MinValue)
            {
                recordTime = DateTime.Now;
            }
            return CreateJsonString("TESTDATA.Power", userInfo, recordTime, overallResult, device, null);
        }

        /// <summary>
        /// RecordDataType is set to "OPM" only when the default header already has that element.
        /// The separator stored here is the one current at the time of the call.
        /// </summary>
        public static DataTable ToDataTable(IEnumerable<OPMRecord> records, string jsonData)
        {
            var retVal = new DataTable();
            var headerXml = CreateDefaultHeaderXml(jsonData);
            var typeElm = headerXml.Root.Element("RecordDataType");
            if (typeElm != null)
            {
                typeElm.Value = "OPM";
            }
            retVal.ExtendedProperties["HeaderXml"] = headerXml;
            retVal.ExtendedProperties["FieldSeparator"] = GetCurrentFieldSepartor();
            
            foreach (var colName in ColumnNames)
            {
                retVal.Columns.Add(colName, typeof(string));
            }

            foreach (var rec in records)
            {
                var rowData = new List<string>();

                var dateText = "--";
                var timeText = "--";
                if (rec.TimeStamp > DateTime.MinValue)
                {
                    dateText = rec.TimeStamp.ToString("yyyyMMdd", CultureInfo.CurrentCulture);
                    timeText = rec.TimeStamp.ToString("HH:mm:ss", CultureInfo.CurrentCulture);
                }

                rowData.Add(dateText);
                rowData.Add(timeText);

                // Only the first space-separated word of the model is kept; for example, "Model
                // A2" becomes "Model".
                var modelText = rec.Model;
                if (!modelText.IsNullOrEmpty())
                {
                    modelText = modelText.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries).First().Trim();
                }
                rowData.Add(modelText);
                rowData.Add(rec.DeviceId);

                string measureText;
                string waveText;
                string freqText;
                // Dark readings show dashes and no frequency, and Low or High readings show that
                // word. Other readings use the format "{0,6:##.00}": -12.3 becomes "-12.30", and 5
                // becomes "  5.00".
                if (rec.ReadingType == ReadingValueType.Dark)
                {
                    measureText = "----";
                    waveText = "----";
                    freqText = "";
                }
                else
                {
                    if (rec.ReadingType == ReadingValueType.Low)
                    {
                        measureText = "Low";
                    }
                    else if (rec.ReadingType == ReadingValueType.High)
                    {
                        measureText = "High";
                    }
                    else
                    {
                        measureText = string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", rec.Reading);
                    }
                    waveText = rec.Wavelength.ToString(CultureInfo.CurrentCulture);
                    // Only these four values get text; for example, 2000 becomes "2k", and any
                    // other frequency leaves the cell empty.
                    switch (rec.Frequency)
                    {
                        case 270:
                            freqText = "270";
                            break;

                        case 330:
                            freqText = "330";
                            break;

                        case 1000:
                            freqText = "1k";
                            break;

                        case 2000:
                            freqText = "2k";
                            break;

                        default:
                            freqText = "";
                            break;
                    }
                }

                rowData.Add(measureText);
                rowData.Add(rec.Units);
                // NaN gives an empty cell. ToStoredOPMRecord leaves Reference and Limit as NaN
                // when the reading's aux info lacks them.
                rowData.Add(Double.IsNaN(rec.Reference) ? "" : string.Format(CultureInfo.CurrentCulture,
                                                                 "{0,6:##.00}", rec.Reference));
                rowData.Add(Double.IsNaN(rec.Limit) ? "" : string.Format(CultureInfo.CurrentCulture,
                                                                 "{0,6:##.00}", rec.Limit));
                rowData.Add(!rec.Pass.HasValue ? "" : rec.Pass.Value ? "Pass" : "Fail");
                rowData.Add(waveText);
                rowData.Add(freqText);
                rowData.Add(rec.Notes);

                retVal.Rows.Add(rowData.ToArray());
            }

            return retVal;
        }

        /// <summary>
        /// A reading that is already an OPMRecord is returned as is, so the timeStamp argument does
        /// not apply to it.
        /// </summary>
        public static OPMRecord ToStoredOPMRecord(IReadingValues reading, IOPMDevice device, DateTime timeStamp)
        {
            var retVal = reading as OPMRecord;
            if (retVal != null)
            {
                return retVal;
            }

            var readingVal = reading.Reading;
            // The unit is dB in reference mode, otherwise dBm. In watts mode, the value is
            // converted from the raw power reading and rescaled, and GetScaledWatts replaces both
            // the value and the unit.
            var unitStr = reading.IsRefMode ? "dB" : "dBm";
            if (reading.IsWattsMode)
            {
                readingVal = FormattedReadingValue.ConvertRawPowerReading(readingVal, PowerUnits.mW);
                FormattedReadingValue.GetScaledWatts(readingVal, out readingVal, out unitStr);
            }

            var refVal = double.NaN;
            if (reading.AuxInfo.HasProperty("Reference"))
            {
                refVal = reading.AuxInfo.GetDouble("Reference");
            }
            var limitValue = double.NaN;
            // The Limit column is filled from the LowLimit aux property.
            if (reading.AuxInfo.HasProperty("LowLimit"))
            {
                limitValue = reading.AuxInfo.GetDouble("LowLimit");
            }
            var wavelength = reading.Wavelength;
            var freq = reading.Frequency;
            var modelStr = device.DeviceType.ToString().Replace("_", "-");
            string devId;
            if (device is IPowerChekDevice)
            {
                devId = ((IPowerChekDevice) device).Label;
            }
            else if (device is IOrcaDevice)
            {
                devId = ((IOrcaDevice)device).Label;
            }
            else
            {
                // The serial number is truncated or zero-padded to 8 bytes and read as one UInt64
                // in machine byte order. For example, on a little-endian machine, bytes 01 02 give
                // "0x0000000000000201".
                var buff = new byte[8];
                Array.Copy(device.SerialNumber, buff, Math.Min(buff.Length, device.SerialNumber.Length));
                devId = string.Format("0x{0:X16}", BitConverter.ToUInt64(buff, 0));
            }
            var isAutoWv = reading.IsAutoWavelength;

            retVal = new OPMRecord(timeStamp, readingVal, unitStr, refVal, limitValue,
                wavelength, freq, isAutoWv, modelStr, devId, reading.ReadingType);

            return retVal;
        }
    }
}
