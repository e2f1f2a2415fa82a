/*
 * Exercises the mock ENI instrument. A discovery object reads the shipped INI file, announces one
 * device, and the tests read that device's info and the readings its PON, BBPOW, LOSS and TIER1
 * apps return for a stored project. Two tests build their own input instead: a temporary JSON
 * config with a suffixed firmware version, and hand-made Tier 1 results passed to
 * Tier1App.Collate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVTARA.FIT.ENI.MockObjects;
using Xunit;

namespace EVTARA.FIT.ENI.Tests
{
    /// <summary>
    /// The mock instrument that 016 registers, run on the configuration shipped in 015's MockENI folder
    /// (copied beside the program, whose folder is the working directory).
    /// </summary>
    public class MockInstrumentTests
    {
        /// <summary>
        /// The list passed in collects every announced device, so callers can compare it with what
        /// GetAvailableItems lists. Single fails the test unless the INI file yields exactly one
        /// device.
        /// </summary>
        private static IENIDeviceHost LoadShippedDevice(List<IENIDeviceHost> announced)
        {
            // The INI path below is relative, so the working directory is pointed at the folder
            // the test assembly runs from, where the config files are copied.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var disco = new MockENIDeviceHostDiscovery();
            // Subscribed before LoadConfig so an announcement raised while the config loads is
            // caught.
            disco.ItemArrived += (s, d) => announced.Add(d);
            disco.LoadConfig("MockENIDeviceHostDiscovery.ini");
            return disco.GetAvailableItems().Single();
        }

        [Fact]
        public void Discovery_ReadsIni_AnnouncesDevice()
        {
            var announced = new List<IENIDeviceHost>();
            var device = LoadShippedDevice(announced);

            // Same, not Equal: the announced object must be the very instance the discovery lists.
            Assert.Same(device, announced.Single());
            Assert.Equal("MOCKENI1", device.ConnectionPathID);
            Assert.Equal("ENI-MOCK", device.GetDeviceInfo().Model);
            Assert.True(device.GetAppSupport().PON && device.GetAppSupport().Tier1);
            Assert.Equal(4, device.StorageApps.Count);
        }

        [Fact]
        public void Apps_ReturnStoredReadings()
        {
            var device = LoadShippedDevice(new List<IENIDeviceHost>());

            var pon = ((IPONApp)device.GetApp("PON")).GetReadings("Project1").Single().Readings.Single();
            Assert.Equal(1490, pon.Wavelength);
            Assert.Equal(-18.52, pon.PowerdBm.Power);
            Assert.Equal(PONThresholdEval.Pass, pon.ThresholdEval);
            Assert.True(pon.Passes);
            Assert.Equal(-28.0, pon.Thresholds.Pass);

            var bbpow = ((IBBPowApp)device.GetApp("BBPOW")).GetReadings("Project1").Single();
            Assert.Equal(-2.25, bbpow.PowerdB.Power);
            Assert.Equal(ReadingStatus.InRange, bbpow.PowerdB.Status);

            var loss = ((ILossApp)device.GetApp("LOSS")).GetReadings("Project1").Single();
            Assert.Equal("Fiber1", loss.FiberID);
            Assert.Equal(1.75, loss.PowerdB.Power);

            // The two stored wavelengths of one Tier 1 test make one measurement.
            var tier1 = ((ITier1App)device.GetApp("TIER1")).GetMeasurements("Project1").Single();
            Assert.Equal(1310, tier1.Wavelength1.Wavelength);
            Assert.Equal(1550, tier1.Wavelength2.Wavelength);
            Assert.Equal("MOCK0001", tier1.SerialNumber);
            Assert.Equal("Standard", tier1.TestSetupData["MeasType"]);
            // The shipped data behind this measurement holds 3 passing and 1 failing result, and
            // the measurement as a whole is expected to fail.
            Assert.False(tier1.OverallPassFail);
            Assert.Equal(3, tier1.PassCount);
            Assert.Equal(1, tier1.FailCount);

            // An unknown project gives an empty list, not an exception.
            Assert.Empty(((ILossApp)device.GetApp("LOSS")).GetReadings("NoSuchProject"));
        }

        [Fact]
        public void DeviceInfo_IsBuilt_WhenFirmwareVersionHasSuffix()
        {
            // A GUID file name keeps concurrent runs apart; the finally block deletes the file
            // even when an assertion fails.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            File.WriteAllText(file, "{ \"Model\": \"ENI-MOCK\", \"FirmwareVersion\": \"1.0.0b\", \"DeviceAppNames\": [] }");
            try
            {
                var device = new MockENIDeviceHost();
                device.LoadDeviceConfig(file);
                Assert.Equal("ENI-MOCK", device.GetDeviceInfo().Model);
                Assert.Null(device.GetDeviceInfo().FirmwareVersion);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void Tier1Collate_PairsOnlyTheOtherWavelengthOfTheSameFiber()
        {
            // WLENSUFFIX ends up as WavelengthSuffix, and a /THRS_EVAL of 0 is what lets fiber B's
            // lone result pass below.
            Func<string, int, TIER1.WavelengthResult> result = (fiber, suffix) =>
            {
                var r = new TIER1.WavelengthResult();
                r.PopulateFrom(new Dictionary<string, string> { { "WLENSUFFIX", suffix.ToString() }, { "/THRS_EVAL", "0" } });
                r.FiberID = fiber;
                return r;
            };
            // Fiber A's suffix 2 is paired with one suffix 1 and stored in wavelength order, so
            // measurement 0 reads 1 then 2 though 2 came first. The other A suffix 1 has no second
            // wavelength left and stands alone with a null Wavelength2. B's result never pairs
            // with A's, so it forms the third measurement.
            var measurements = Tier1App.Collate(new[] { result("A", 2), result("A", 1), result("A", 1), result("B", 2) });

            Assert.Equal(3, measurements.Count);
            Assert.Equal(1, measurements[0].Wavelength1.WavelengthSuffix);
            Assert.Equal(2, measurements[0].Wavelength2.WavelengthSuffix);
            Assert.Null(measurements[1].Wavelength2);
            Assert.Equal("B", measurements[2].FiberID);
            Assert.True(measurements[2].OverallPassFail);
        }
    }
}
