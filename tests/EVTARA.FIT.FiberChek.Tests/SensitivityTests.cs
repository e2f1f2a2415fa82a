using System.IO;
using EVTARA.FIT.FiberChek.Microscopes;
using Xunit;

namespace EVTARA.FIT.FiberChek.Tests
{
    /// <summary>
    /// Camera settings from Sensitivity.xml, which the install folder of the tests does not hold.
    /// </summary>
    public class SensitivityTests
    {
        // Made when the test object is, so that the install directory is set before FCProCore.App is first used.
        private readonly string dir = CoreDatabaseTests.NewDataFolder();

        [Fact]
        public void MissingSettingsFileFailsEveryCall()
        {
            Assert.ThrowsAny<IOException>(() => SensitivityUtils.GetSensitivity("USB2", "1", "FBP", "Simplex", "Low"));
            Assert.ThrowsAny<IOException>(() => SensitivityUtils.GetSensitivity("USB2", "1", "FBP", "Simplex", "Low"));
        }
    }
}
