/*
 * Models one measurement of a fiber pair at a single wavelength, filled one key at a time from
 * key/value data. The PopulateFrom override maps each known key onto a property. Per-fiber values
 * go into two FiberResult objects, each holding an LR and an RL DirectionResult, and unknown keys
 * are ignored. Evaluation keys use "0" for pass. PassCount and FailCount read those per-direction
 * flags, over two directions for a one-way test and four when IsBiDi holds. Test setup and cable
 * list entries arrive as brace-delimited pairs that ParseMapList turns into read-only
 * dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using System.Text.RegularExpressions;

namespace EVTARA.FIT.ENI.TIER1
{
    /// <summary>
    /// Measurement of a fiber pair, in different directions.
    /// Has information about the test that was run, the pass/fail of each fiber/direction, and the power readings
    /// </summary>
    public class WavelengthResult : StoredMeasurement
    {
        #region Information

        /// <summary>
        /// Serial number of the remote device used (if any)
        /// </summary>
        public string SerialNumber { get; internal set; }

        /// <summary>
        /// Calibration date of the remote device used (if any)
        /// </summary>
        public string CalibrationDate { get; internal set; }

        public int WavelengthSuffix { get; internal set; }

        /// <summary>
        /// Wavelength in nm
        /// </summary>
        public int Wavelength { get; internal set; }

        /// <summary>
        /// Type of remote device (if any)
        /// </summary>
        public RLDeviceType RLDeviceType { get; internal set; }

        /// <summary>
        /// Length unit returned
        /// </summary>
        public string LengthUnit { get; internal set; }

        /// <summary>
        /// Name of the test setup
        /// </summary>
        public string TestSetupName { get; internal set; }

        /// <summary>
        /// Info of the remote device used (if any)
        /// </summary>
        public IDeviceInfo RemoteDeviceInfo { get; internal set; }

        #endregion Information

        #region Results

        /// <summary>
        /// Length of the fiber
        /// </summary>
        public double FiberLength { get; internal set; }

        /// <summary>
        /// Propagation delay of the cable
        /// </summary>
        public double PropagationDelay { get; internal set; }


        /// <summary>
        /// Results for Fiber1
        /// </summary>
        public FiberResult Fiber1 { get; private set; }

        /// <summary>
        /// Results for Fiber 2
        /// </summary>
        public FiberResult Fiber2 { get; private set; }

        public bool LengthPasses { get; internal set; }

        public double PassFailThreshold { get; internal set; }

        #endregion Results

        #region TestSetup

        /// <summary>
        /// TestSetupData stored of the test setup.
        /// </summary>
        public ReadOnlyDictionary<string, string> TestSetupData { get; internal set; }

        /// <summary>
        /// CableList Data
        /// </summary>
        public ReadOnlyDictionary<string, string> CableListData { get; internal set; }

        #endregion TestSetup

        public bool OverallPassFail { get; internal set; }

        public string OriginalString { get; internal set; }

        /// <summary>
        /// Creates a new WavelengthResult
        /// </summary>
        public WavelengthResult()
        {
            // Both fibers, and through FiberResult all four directions, exist from construction.
            // PopulateFrom and the count properties can therefore reach nested values without null
            // checks.
            Fiber1 = new FiberResult();
            Fiber2 = new FiberResult();
        }

        /// <summary>
        /// Creates a new WavelengthResult from a dictionary of results.  Must contain all keys needed.
        /// </summary>
        /// <param name="fields">Dictionary of results</param>
        /// <param name="fiberID">FiberID</param>
        public WavelengthResult(IDictionary<string, string> fields, string fiberID)
            : this()
        {
            // this() runs first, so Fiber1 and Fiber2 exist before the fields are applied. FiberID
            // is assigned afterwards, so the argument is the value that remains.
            PopulateFrom(fields);
            FiberID = fiberID;
        }

        /// <summary>
        /// The test setup's "Direction" entry or its "/BIDI" flag decides this; with no setup data
        /// the test counts as one-way.
        /// </summary>
        public bool IsBiDi
        {
            get
            {
                if (TestSetupData == null)
                    return false;

                var direction = TestSetupData.Get("Direction");

                return direction == "Bi" || direction == "BiDi" || TestSetupData.Get("/BIDI") == "1";
            }
        }

        public int PassCount
        {
            get
            {
                int count = 0;
                // A one-way test counts only Fiber1 LR and Fiber2 RL; a bidirectional test adds
                // Fiber2 LR and Fiber1 RL. A direction whose evaluation key never arrived keeps
                // PowerPasses false and counts as failing. Example: one-way with both passing
                // gives 2; bidirectional with only Fiber1 RL failing gives 3.
                if (Fiber1.LR.PowerPasses)
                    count++;
                if (Fiber2.RL.PowerPasses)
                    count++;
                if (IsBiDi)
                {
                    if (Fiber2.LR.PowerPasses)
                        count++;
                    if (Fiber1.RL.PowerPasses)
                        count++;
                }
                return count;
            }
        }

        public int FailCount
        {
            get
            {
                // Mirrors PassCount over the same directions. For a given state, PassCount plus
                // FailCount is 2 for a one-way test and 4 for a bidirectional one.
                int count = 0;
                if (!Fiber1.LR.PowerPasses)
                    count++;
                if (!Fiber2.RL.PowerPasses)
                    count++;
                if (IsBiDi)
                {
                    if (!Fiber2.LR.PowerPasses)
                        count++;
                    if (!Fiber1.RL.PowerPasses)
                        count++;
                }
                return count;
            }
        }


        /// <summary>
        /// Handles one key per call. List, identity and power keys read parts; the others read
        /// value. A key with no case has no effect, and a repeated key overwrites the earlier
        /// value.
        /// </summary>
        protected override void PopulateFrom(string key, string value, string[] parts)
        {
            switch (key)
            {
                case "SERIALNUMBER":
                    // Removes every double quote, so a serial given in quotes is stored without
                    // them.
                    SerialNumber = value.Replace("\"", string.Empty);
                    break;

                case "CALIBRATED":
                    CalibrationDate = value;
                    break;

                case "/REM_CAL_DATE":
                    
                    // When RemoteDeviceInfo is already set, for example by /REM_IDN_INFO, the new
                    // DeviceInfo is built from it rather than from nothing. The /REM_IDN_INFO case
                    // does the same, so either key may arrive first.
                    var deviceInfo =
                        RemoteDeviceInfo != null
                            ? new DeviceInfo(RemoteDeviceInfo)
                            : new DeviceInfo();

                    DateTime calibrationDate;
                    // The date is read with the invariant culture. If it fails to parse, the
                    // calibration date stays as the DeviceInfo had it, yet RemoteDeviceInfo is
                    // still replaced.
                    if (DateTime.TryParse(value, CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out calibrationDate))
                    {
                        deviceInfo.CalibrationDate = calibrationDate;
                    }
                    RemoteDeviceInfo = deviceInfo;
                    break;

                case "WLENSUFFIX":
                    WavelengthSuffix = MiscUtils.TryParseInt(value);
                    break;

                case "/SENS_WLEN":
                    Wavelength = MiscUtils.TryParseInt(value);
                    break;

                case "/DEV_TYPE":
                    // Enum.Parse throws ArgumentException for text that is neither a member name
                    // nor a number. That exception propagates out of this method.
                    RLDeviceType = (RLDeviceType)Enum.Parse(typeof(RLDeviceType), value);
                    break;

                case "/LNGT_UNIT":
                    LengthUnit = value;
                    break;

                case "/TEST_STP_NAME":
                    TestSetupName = value;
                    break;

                case "/TEST_STP_LIST":
                case "/TEST_STP_LIST_DATA":
                    // Both key spellings land here. The parts are rejoined with commas before
                    // ParseMapList reads the braces. A later entry replaces the dictionary rather
                    // than merging into it.
                    TestSetupData =
                        new ReadOnlyDictionary<string, string>(
                            ParseMapList(string.Join(",", parts)));
                    break;

                case "/CBL_LIST":
                case "/CBL_LIST_DATA":
                    CableListData =
                        new ReadOnlyDictionary<string, string>(
                            ParseMapList(string.Join(",", parts)));
                    break;

                case "/REM_IDN_INFO":
                    var deviceInfo2 =
                        RemoteDeviceInfo != null
                            ? new DeviceInfo(RemoteDeviceInfo)
                            : new DeviceInfo();

                    // The list is read by position: parts[0] is the model, parts[2] the serial
                    // number and parts[3] the firmware version, while parts[1] is not read. A
                    // shorter list leaves the later fields unset.
                    if (parts.Length > 0)
                        deviceInfo2.Model = parts[0];

                    if (parts.Length > 2)
                        deviceInfo2.SerialNumber = parts[2];

                    // TrimStart drops every leading v or V, so "v2.1" and "V2.1" both reach
                    // TryParseVersion as "2.1".
                    if (parts.Length > 3)
                        deviceInfo2.FirmwareVersion =
                            MiscUtils.TryParseVersion(parts[3].TrimStart('v', 'V'));

                    RemoteDeviceInfo = deviceInfo2;
                    break;

                case "/SENS_THRS_PASS_FIB1_WLEN":
                    // These per-fiber thresholds go to FiberResult, while /THRS_PASS_WLEN below
                    // sets the result-wide PassFailThreshold.
                    Fiber1.PassFailThreshold = MiscUtils.TryParseDouble(value);
                    break;

                case "/SENS_THRS_PASS_FIB2_WLEN":
                    Fiber2.PassFailThreshold = MiscUtils.TryParseDouble(value);
                    break;

                case "/FIB_PRPG_DLY":
                    PropagationDelay = MiscUtils.TryParseDouble(value);
                    break;

                case "/FIB_LNGT":
                    FiberLength = MiscUtils.TryParseDouble(value);
                    break;

                case "/FIB_LNGT_THRS_EVAL":
                    // As with every evaluation key here, only the exact text "0" means pass. "1",
                    // empty text or " 0" all count as failing.
                    LengthPasses = value == "0";
                    break;

                case "/THRS_PASS_WLEN":
                    PassFailThreshold = MiscUtils.TryParseDouble(value);
                    break;

                case "/POW_DB_LR_FIB1_WLEN":
                    // The power keys differ only in which fiber and direction they fill. dB, dBm
                    // and margin readings come from parts through OpticalPower.TryParse, while the
                    // _EVAL keys below set PowerPasses.
                    Fiber1.LR.PowerdB = OpticalPower.TryParse(parts);
                    break;

                case "/POW_DB_LR_FIB2_WLEN":
                    Fiber2.LR.PowerdB = OpticalPower.TryParse(parts);
                    break;

                case "/POW_DB_RL_FIB1_WLEN":
                    Fiber1.RL.PowerdB = OpticalPower.TryParse(parts);
                    break;

                case "/POW_DB_RL_FIB2_WLEN":
                    Fiber2.RL.PowerdB = OpticalPower.TryParse(parts);
                    break;

                case "/POW_DB_LR_FIB1_WLEN_EVAL":
                    Fiber1.LR.PowerPasses = value == "0";
                    break;

                case "/POW_DB_LR_FIB2_WLEN_EVAL":
                    Fiber2.LR.PowerPasses = value == "0";
                    break;

                case "/POW_DB_RL_FIB1_WLEN_EVAL":
                    Fiber1.RL.PowerPasses = value == "0";
                    break;

                case "/POW_DB_RL_FIB2_WLEN_EVAL":
                    Fiber2.RL.PowerPasses = value == "0";
                    break;

                case "/POW_DBM_LR_FIB1_WLEN":
                    Fiber1.LR.PowerdBm = OpticalPower.TryParse(parts);
                    break;

                case "/POW_DBM_LR_FIB2_WLEN":
                    Fiber2.LR.PowerdBm = OpticalPower.TryParse(parts);
                    break;

                case "/POW_DBM_RL_FIB1_WLEN":
                    Fiber1.RL.PowerdBm = OpticalPower.TryParse(parts);
                    break;

                case "/POW_DBM_RL_FIB2_WLEN":
                    Fiber2.RL.PowerdBm = OpticalPower.TryParse(parts);
                    break;

                case "/POW_THRS_EVAL_MRGN_LR_FIB1_WLEN":
                    Fiber1.LR.PowerMRGN = OpticalPower.TryParse(parts);
                    break;

                case "/POW_THRS_EVAL_MRGN_LR_FIB2_WLEN":
                    Fiber2.LR.PowerMRGN = OpticalPower.TryParse(parts);
                    break;

                case "/POW_THRS_EVAL_MRGN_RL_FIB1_WLEN":
                    Fiber1.RL.PowerMRGN = OpticalPower.TryParse(parts);
                    break;

                case "/POW_THRS_EVAL_MRGN_RL_FIB2_WLEN":
                    Fiber2.RL.PowerMRGN = OpticalPower.TryParse(parts);
                    break;

                case "/POW_THRS_EVAL_MRGN_WLEN":
                    // Ignore, this is per direction now with with new firmare
                    break;

                case "/POW_THRS_EVAL_MRGN_FIB1_WLEN":
                    // These fiber-wide margins are plain doubles read from value, unlike the
                    // per-direction OpticalPower margins above.
                    Fiber1.PowerMRGN = MiscUtils.TryParseDouble(value);
                    break;

                case "/POW_THRS_EVAL_MRGN_FIB2_WLEN":
                    Fiber2.PowerMRGN = MiscUtils.TryParseDouble(value);
                    break;

                case "/POW_THRS_EVAL_FIB1_WLEN":
                    // True means the fiber's reading was evaluated as "0", a pass.
                    Fiber1.ReadingPassFail = value == "0";
                    break;

                case "/POW_THRS_EVAL_FIB2_WLEN":
                    Fiber2.ReadingPassFail = value == "0";
                    break;

                case "/THRS_EVAL":
                    // OverallPassFail comes straight from the /THRS_EVAL entry. It is not derived
                    // from PassCount, FailCount or LengthPasses.
                    OverallPassFail = value == "0";
                    break;
            }
        }

        /*
        {{"/TEST_STP_NAME","PON Standard"},{"/TEST_STP_LIST","{\"/BIDI\",\"0\"}","{\"/LCKGSMPR_1\",\"1\"}","{\"/LCKGSMPR_2\",\"1\"}","{\"/LCKMRGN_1\",\"3.00000000000000000000E+000\"}","{\"/LCKMRGN_2\",\"3.00000000000000000000E+000\"}","{\"/LCKOPTPWRSET_1\",\"1\"}","{\"/LCKOPTPWRSET_2\",\"1\"}","{\"/LCKOVER_1\",\"1\"}","{\"/LCKOVER_2\",\"1\"}","{\"/LCKWRN_1\",\"3.00000000000000000000E+000\"}","{\"/LCKWRN_2\",\"3.00000000000000000000E+000\"}","{\"/LRTHRS\",\"7.50000000000000000000E+000\"}","{\"/NAME\",\"PON Standard\"}","{\"/NTS\",\"0\"}","{\"/OPTPWR_1\",\"-2.00000000000000000000E+001\"}","{\"/OPTPWR_2\",\"-2.00000000000000000000E+001\"}","{\"/OVER_1\",\"2.40000000000000000000E+000\"}","{\"/OVER_2\",\"2.40000000000000000000E+000\"}","{\"/PASS_1\",\"6.00000000000000000000E+000\"}","{\"/PASS_2\",\"6.00000000000000000000E+000\"}","{\"/PASS_MDE\",\"2\"}","{\"/PASS_ON\",\"1\"}","{\"/SPL\",\"1\"}","{\"/WRN_1\",\"5.00000000000000000000E+000\"}","{\"/WRN_2\",\"5.00000000000000000000E+000\"}","{\"/WRN_MODE\",\"2\"}","{\"/WRN_ON\",\"1\"}","{\"/WRN_RFLT_1\",\"8.00000000000000000000E+000\"}","{\"/WRN_RFLT_2\",\"8.00000000000000000000E+000\"}","{\"/WRN_RFLT_MODE\",\"1\"}","{\"/WRN_RFLT_ON\",\"1\"}","/END_TEST_SETUP"}            
         */
        internal static IDictionary<string, string> ParseMapList(string value)
        {
            var map = new Dictionary<string, string>();
            // Each match runs from a '{' to the first '}' after it, so an outer brace just before
            // an inner pair is pulled into the match. Stripping all braces then leaves a pair such
            // as "/BIDI","0" for ParseFields to split on commas.
            foreach (Match match in MatchedBracesRegex.Matches(value))
            {
                var fields = ENIUtils.ParseFields(match.Value.Replace("{", "").Replace("}", ""),
                    new string[] { "," });
                // Only groups with exactly two fields make an entry, so unbraced tokens such as
                // /END_TEST_SETUP and malformed groups are dropped.
                if (fields.Count == 2)
                {
                    // A repeated key makes Dictionary.Add throw ArgumentException, which ends the
                    // whole parse.
                    map.Add(fields[0], fields[1]);
                }
            }
            return map;
        }

        /// <summary>
        /// The pattern [^}]+ allows no '}' inside a match and needs at least one character, so
        /// empty braces never match.
        /// </summary>
        private static Regex MatchedBracesRegex = new Regex(@"\{[^}]+\}");
    }

    public class FiberResult
    {
        public FiberResult()
        {
            // Both directions exist from construction and the setters are private, so LR and RL
            // are never null.
            LR = new DirectionResult();
            RL = new DirectionResult();
        }

        public DirectionResult LR { get; private set; }

        public DirectionResult RL { get; private set; }

        /// <summary>
        /// The worst power margin reading for the fiber, in dB
        /// </summary>
        public double PowerMRGN { get; internal set; }

        /// <summary>
        /// Not sure what this is, always 4.1 in observed results
        /// </summary>
        public double PassFailThreshold { get; internal set; }

        /// <summary>
        /// Passes if PowerdB is less than PassFailthreshold
        /// </summary>
        public bool ReadingPassFail { get; internal set; }

    }

    public class DirectionResult
    {
        public OpticalPower PowerdB { get; internal set; }
        public OpticalPower PowerdBm { get; internal set; }

        /// <summary>
        /// Stays false until its evaluation key arrives, so a direction with no result counts as
        /// failing.
        /// </summary>
        public bool PowerPasses { get; internal set; }

        public OpticalPower PowerMRGN { get; internal set; }
    }

}
