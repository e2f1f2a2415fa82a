/*
 * Saves the user settings tree, job definitions, connector definitions and OPM wavelength tables
 * to files in a temp folder and reads them back through fresh objects, so each value must survive
 * the file round trip. xUnit builds a new StoreTests for each test: the constructor creates a
 * unique folder and Dispose deletes it recursively. Job and connector stores are disposed before
 * the next one opens. CommitChanges takes the items to save first and those to delete second.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EVTARA.FIT.ENI;
using EVTARA.FIT.FiberChek.Application.Connectors;
using EVTARA.FIT.FiberChek.Application.ENI;
using EVTARA.FIT.FiberChek.Application.Jobs;
using EVTARA.FIT.FiberChek.Connectors;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Logging;
using Xunit;

namespace EVTARA.FIT.FiberChek.Application.Tests
{
    /// <summary>
    /// The settings tree (User_Prefs.xml), the job definition, connector definition and OPM wavelength-table stores,
    /// on files in a temp folder.
    /// </summary>
    public class StoreTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "fcapp-" + Guid.NewGuid().ToString("N"));

        public StoreTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void SettingsTreeChangeIsSavedAndLoadedBack()
        {
            string file = Path.Combine(_dir, "User_Prefs.xml");
            var settings = new FCProAppSettings();
            // A fresh settings object starts with automatic software update checks on, so the
            // change to false is visible after loading.
            Assert.True(settings.AutoCheckForSoftwareUpdates);
            settings.AutoCheckForSoftwareUpdates = false;
            settings.PairedTantorWAPs.Add("WAP-1");
            settings.SaveToFile(file);

            // The path constructor loads the saved file; SchemaVersion then reads 2.4.1.
            var loaded = new FCProAppSettings(file);
            Assert.False(loaded.AutoCheckForSoftwareUpdates);
            Assert.Equal(new[] { "WAP-1" }, loaded.PairedTantorWAPs.ToArray());
            Assert.Equal("2.4.1", loaded.SchemaVersion);
        }

        [Fact]
        public void JobDefinitionIsSavedReadBackAndDeleted()
        {
            // Points the job store at the temp folder through FCProEnvironment.
            FCProEnvironment.JobDefinitionsDirectory = Path.Combine(_dir, "JobDefinitions");
            var map = new FiberMapDefinition(new[] { "A", "B" }, new[] { "1" }, new string[,] { { "A1" }, { "B1" } });
            var job = new JobDefinition("Splice 12", map);

            using (var store = new JobDefinitionStore(new NullLoggerFactory()))
                store.CommitChanges(new IJobDefinition[] { job }, new IJobDefinition[0]);

            using (var store = new JobDefinitionStore(new NullLoggerFactory()))
            {
                var read = store.GetJobDefinitions().Single();
                Assert.Equal("Splice 12", read.Name);
                Assert.Equal(2, read.FiberMapDefinition.ColumnCount);
                // The definition read back is passed in the delete list, and a new store then
                // finds none.
                store.CommitChanges(new IJobDefinition[0], new[] { read });
            }

            using (var store = new JobDefinitionStore(new NullLoggerFactory()))
                Assert.Empty(store.GetJobDefinitions());
        }

        [Fact]
        public void ThreeJobDefinitionsWithOneNameAreAllSaved()
        {
            // Set as the process variable it is read from: FCProEnvironment's setter takes one value per process.
            Environment.SetEnvironmentVariable("JobDefinitionsDirectory", Path.Combine(_dir, "JobDefinitions"));
            var map = new FiberMapDefinition(new[] { "A" }, new[] { "1" }, new string[,] { { "A1" } });
            // Three separate definitions share the name Splice and the same map.
            var jobs = Enumerable.Range(0, 3).Select(i => (IJobDefinition)new JobDefinition("Splice", map)).ToArray();

            using (var store = new JobDefinitionStore(new NullLoggerFactory()))
                store.CommitChanges(jobs, new IJobDefinition[0]);

            using (var store = new JobDefinitionStore(new NullLoggerFactory()))
                Assert.Equal(3, store.GetJobDefinitions().Select(j => j.Name).Distinct().Count());
        }

        [Fact]
        public void ConnectorDefinitionIsSavedAndReadBack()
        {
            TestEnvironment.Ensure();
            // Fibers 1,0,1 are read back as true, false, true, and the UID is kept across the
            // save.
            var def = ConnectorDefinition.LoadFromXElement(XElement.Parse(
                "<ConnectorDefinition><Name>MPO 12</Name><FiberType>Ribbon</FiberType><ColumnCount>3</ColumnCount>" +
                "<RowCount>1</RowCount><Fibers>1,0,1</Fibers></ConnectorDefinition>"));

            using (var store = new PCConnectorDefinitionStore())
                store.CommitChanges(new IConnectorDefinition[] { def }, new IConnectorDefinition[0]);

            using (var store = new PCConnectorDefinitionStore())
            {
                var read = store.GetConnectorDefinitions().Single(d => d.Name == "MPO 12");
                Assert.Equal("MPO 12", read.Name);
                Assert.Equal(def.Metadata.UID, read.Metadata.UID);
                Assert.Equal(new[] { true, false, true }, read.Fibers.ToArray());
            }
        }

        [Fact]
        public void ConnectorDefinitionWithTakenNameGetsFreeNumberedName()
        {
            TestEnvironment.Ensure();
            Func<string, IConnectorDefinition> def = name => ConnectorDefinition.LoadFromXElement(XElement.Parse(
                "<ConnectorDefinition><Name>" + name + "</Name><FiberType>Ribbon</FiberType><ColumnCount>1</ColumnCount>" +
                "<RowCount>1</RowCount><Fibers>1</Fibers></ConnectorDefinition>"));

            using (var store = new PCConnectorDefinitionStore())
            {
                // Within one commit, LC 2 and LC 2 (1) are taken, so the second LC 2 gets the next
                // free number: LC 2 (2).
                store.CommitChanges(new[] { def("LC 2"), def("LC 2 (1)"), def("LC 2") }, new IConnectorDefinition[0]);
                Assert.Contains(store.GetConnectorDefinitions(), d => d.Name == "LC 2 (2)");
            }
        }

        [Fact]
        public void OPMWavelengthTableIsSavedReadBackAndDeleted()
        {
            TestEnvironment.Ensure();
            // Reference -12.345 is read back as -12.35, rounded to two decimals; the last argument
            // false is read back as IsVisible.
            var table = new OPMWavelengthTable("PON Set", new[] { new OPMWavelengthSettings(1310, -12.345, -20, false) });
            // A separate store instance saves, so the read below goes through the file.
            new OPMWavelengthTableXmlStore(new NullLoggerFactory()).SaveItem(table);

            var store = new OPMWavelengthTableXmlStore(new NullLoggerFactory());
            var read = store.GetItems().Single();
            Assert.Equal("PON Set", read.Name);
            var wave = read.Wavelengths.Single();
            Assert.Equal(1310, wave.Wavelength);
            Assert.Equal(-12.35, wave.Reference);
            Assert.False(wave.IsVisible);
            // Deleting by name leaves a new store with no tables.
            store.DeleteItem("PON Set");

            Assert.Empty(new OPMWavelengthTableXmlStore(new NullLoggerFactory()).GetItems());
        }
    }
}
