using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EVTARA.FIT.DotNetCommons;
using Xunit;

namespace EVTARA.FIT.FiberChek.Tests
{
    /// <summary>
    /// Start-up on the data folder of an older version: its database is upgraded step by step with the installed data.
    /// </summary>
    public class DatabaseUpgradeTests
    {
        [Fact]
        public void AVersion25DatabaseIsUpgradedWithTheInstalledProfiles()
        {
            // The data folder as the older version left it: the installed Database folder, stamped 2.5.
            string dataDir = CoreDatabaseTests.NewDataFolder();
            string dbDir = Path.Combine(dataDir, "Database");
            MiscUtils.CopyDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database"), dbDir, true);
            XDocument old = XDocument.Load(Path.Combine(dbDir, "Database2.xml"));
            old.Root.SetAttributeValue("version", "2.5");
            old.Save(Path.Combine(dbDir, "Database2.xml"));
            File.Delete(Path.Combine(dbDir, "Profiles", "SM APC (Ed 3 IEC-61300-3-35).pro"));

            // A core of its own, as FCProCore.App starts only once per process.
            FCProCore core = (FCProCore)Activator.CreateInstance(typeof(FCProCore), true);
            core.Initialize(dataDir);

            Assert.Equal("2.6.1", XDocument.Load(Path.Combine(dbDir, "Database2.xml")).Root.Attribute("version").Value);
            Assert.True(File.Exists(Path.Combine(dbDir, "Profiles", "SM APC (Ed 3 IEC-61300-3-35).pro")));
        }
    }
}
