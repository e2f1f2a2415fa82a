/*
 * Writes one .wof file of KEY,value lines and an empty User_J77.dat into a new folder, then parses
 * both with WOFData.ParseFolder. Each file yields a job whose number comes from its file name.
 */
using System.IO;
using System.Linq;
using EVTARA.FIT.FiberChek.BT;
using Xunit;

namespace EVTARA.FIT.FiberChek.Tests
{
    /// <summary>
    /// BT edition work orders: a folder of .wof files and User_*.dat jobs.
    /// </summary>
    public class WorkOrderTests
    {
        [Fact]
        public void ParsesAFolderOfWorkOrders()
        {
            string dir = CoreDatabaseTests.NewDataFolder();
            File.WriteAllLines(Path.Combine(dir, "JOB123.wof"), new[]
            {
                "PROVIDER,Openreach",
                "Address,\"12 High St\" Ipswich IP1 2AB",
                "TEL,01234 567890",
                "ENGINEERS NOTES,fibre, cleaned",
                "VERSION,3"
            });
            // An empty job file still counts as a job.
            File.WriteAllText(Path.Combine(dir, "User_J77.dat"), "");

            var jobs = WOFData.ParseFolder(dir);

            WOFData wof = jobs.Single(j => j.JobNo == "JOB123");
            Assert.Equal("Openreach", wof.Provider);
            Assert.Equal("01234 567890", wof.Telephone);
            // The address line is split at spaces: the quoted part, quotes kept, then the city,
            // then the two postcode halves.
            Assert.Equal("\"12 High St\"", wof.Address.Address1);
            Assert.Equal("Ipswich", wof.Address.City);
            Assert.Equal("IP1", wof.Address.PostalCode1);
            Assert.Equal("2AB", wof.Address.PostalCode2);
            // A value holding a comma is dropped.
            Assert.Equal("", wof.EngineersNotes);
            Assert.Contains(jobs, j => j.JobNo == "J77");
        }
    }
}
