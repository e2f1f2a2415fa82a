/*
 * Starts the core on fresh temp data folders and checks the database file it writes. The static
 * constructor points the install directory at the test output folder, which holds the default
 * Database folder. One test uses the process-wide FCProCore.App and edits user info through
 * FCProCore.DB. The other builds a separate core through the non-public constructor to upgrade a
 * database stamped 2.6.0 to 2.6.1. NewDataFolder is also used by other test classes.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EVTARA.FIT.FiberChek.Database;
using Xunit;

namespace EVTARA.FIT.FiberChek.Tests
{
    /// <summary>
    /// FCProCore start-up on a data folder: the database is created from the installed default or
    /// upgraded from an older version, and user info is saved to it.
    /// </summary>
    public class CoreDatabaseTests
    {
        static CoreDatabaseTests()
        {
            FCProEnvironment.Load();
            FCProEnvironment.InstallDirectory = AppDomain.CurrentDomain.BaseDirectory;
        }

        internal static string NewDataFolder()
        {
            // A GUID per call keeps folders of different tests and runs apart. Nothing here
            // deletes them.
            string dir = Path.Combine(Path.GetTempPath(), "fcpro-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void InitializeOnFreshFolderCreatesDatabaseAndSavesUserInfo()
        {
            string dataDir = NewDataFolder();
            FCProCore.App.Initialize(dataDir);

            string dbFile = Path.Combine(dataDir, "Database", "Database2.xml");
            Assert.True(File.Exists(dbFile));

            UserInfo info = FCProCore.DB.GetUserInfo();
            info.CompanyField.Value = "ACME Fiber";
            info.JobIDField.Value = "JOB-42";
            FCProCore.DB.PutUserInfo(info);

            // Reads the saved XML straight from disk, so the check does not depend on what the
            // database holds in memory. Each field is an InfoField element keyed by its display
            // Name, such as "Job ID".
            XElement userInfo = XDocument.Load(dbFile).Root.Element("UserInfo");
            Func<string, string> value = name => userInfo.Elements("InfoField").Single(e => e.Attribute("Name").Value == name).Attribute("Value").Value;
            Assert.Equal("ACME Fiber", value("Company"));
            Assert.Equal("JOB-42", value("Job ID"));
            // The same value must also come back through GetUserInfo.
            Assert.Equal("JOB-42", FCProCore.DB.GetUserInfo().JobIDField.Value);
        }

        [Fact]
        public void InitializeUpgradesAnOlderDatabase()
        {
            string dataDir = NewDataFolder();
            Directory.CreateDirectory(Path.Combine(dataDir, "Database"));
            string dbFile = Path.Combine(dataDir, "Database", "Database2.xml");
            XDocument old = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database", "Database2.xml"));
            // Only the version stamp is changed, so the upgrade starts from otherwise current
            // installed content.
            old.Root.SetAttributeValue("version", "2.6.0");
            old.Save(dbFile);

            // A core of its own, as FCProCore.App starts only once per process.
            FCProCore core = (FCProCore)Activator.CreateInstance(typeof(FCProCore), true);
            core.Initialize(dataDir);

            Assert.Equal("2.6.1", XDocument.Load(dbFile).Root.Attribute("version").Value);
        }
    }
}
