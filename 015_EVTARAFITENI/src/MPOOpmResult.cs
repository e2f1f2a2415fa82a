using System.Collections.Generic;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.ENI.TIER1;

namespace EVTARA.FIT.ENI
{
    /// <summary>
    /// Stored result of a multi-fiber (MPO) Tier 1 test: the common Tier 1 data of
    /// <see cref="WavelengthResult"/> plus, for each of the two wavelengths (index 1 and 2), the
    /// readings of every fiber, the loss limit and the polarity check.
    /// </summary>
    public class MPOOpmResult : WavelengthResult
    {
        public MPOOpmResult()
        {
            Fibers = new Dictionary<int, MPOWavelengthData>();
        }

        /// <summary>
        /// Readings by wavelength index (1 and 2).
        /// </summary>
        public IDictionary<int, MPOWavelengthData> Fibers { get; private set; }

        /// <summary>
        /// Loss limit at the first wavelength, in dB.
        /// </summary>
        public double LimitWave1 { get; internal set; }

        /// <summary>
        /// Loss limit at the second wavelength, in dB.
        /// </summary>
        public double LimitWave2 { get; internal set; }

        /// <summary>
        /// Polarity of the connector found by the test, as the device names it.
        /// </summary>
        public string Polarity { get; internal set; }

        /// <summary>
        /// Whether the polarity is the expected one.
        /// </summary>
        public bool PolarityResult { get; internal set; }

        private MPOWavelengthData GetWave(int index)
        {
            MPOWavelengthData data;
            if (!Fibers.TryGetValue(index, out data))
                Fibers[index] = data = new MPOWavelengthData();
            return data;
        }

        /// <summary>
        /// Keys ending in _1 or _2 belong to that wavelength. Each fiber reading is six values:
        /// consider in pass/fail (1), evaluation ("0" is a pass), power, loss, margin and reference.
        /// Other keys are read as in <see cref="WavelengthResult"/>.
        /// </summary>
        protected override void PopulateFrom(string key, string value, string[] parts)
        {
            switch (key)
            {
                case "/SENS_WLEN_1":
                case "/SENS_WLEN_2":
                    GetWave(key[key.Length - 1] - '0').Wavelength = MiscUtils.TryParseInt(value);
                    break;
                case "/THRS_PASS_WLEN_1":
                    LimitWave1 = MiscUtils.TryParseDouble(value);
                    break;
                case "/THRS_PASS_WLEN_2":
                    LimitWave2 = MiscUtils.TryParseDouble(value);
                    break;
                case "/MPO_FIB_WLEN_1":
                case "/MPO_FIB_WLEN_2":
                    var readings = GetWave(key[key.Length - 1] - '0').Readings;
                    for (int i = 0; i + 5 < parts.Length; i += 6)
                    {
                        readings.Add(new MPOFiber
                        {
                            ConsiderPF = parts[i].Trim() == "1",
                            Result = parts[i + 1].Trim() == "0",
                            Power = MiscUtils.TryParseDouble(parts[i + 2]),
                            Loss = MiscUtils.TryParseDouble(parts[i + 3]),
                            Margin = MiscUtils.TryParseDouble(parts[i + 4]),
                            Reference = MiscUtils.TryParseDouble(parts[i + 5]),
                        });
                    }
                    break;
                case "/POL":
                    Polarity = value;
                    break;
                case "/POL_EVAL":
                    PolarityResult = value == "0";
                    break;
                default:
                    base.PopulateFrom(key, value, parts);
                    break;
            }
        }
    }

    /// <summary>
    /// The fiber readings of a multi-fiber test at one wavelength.
    /// </summary>
    public class MPOWavelengthData
    {
        public MPOWavelengthData()
        {
            Readings = new List<MPOFiber>();
        }

        /// <summary>
        /// Wavelength in nm.
        /// </summary>
        public int Wavelength { get; internal set; }

        public IList<MPOFiber> Readings { get; private set; }
    }
}
