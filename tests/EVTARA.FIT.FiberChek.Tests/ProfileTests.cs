using System.IO;
using EVTARA.FIT.FiberChek.Profiles;
using Xunit;

namespace EVTARA.FIT.FiberChek.Tests
{
    /// <summary>
    /// Inspection profiles written as binary .pro and as XML, and the refusal of outdated .pro files.
    /// </summary>
    public class ProfileTests
    {
        private static InspectionProfile NewProfile()
        {
            InspectionProfile profile = InspectionProfile.NewDefaultProfile(4);
            profile.Name = "SM PC test";
            profile.CoreDiameter = 9;
            profile.Criteria.Zones[1].Name = "Cladding";
            profile.Criteria.Zones[1].InnerDiameter = 25;
            profile.Criteria.Zones[1].MaximumNumScratches = 5;
            profile.Criteria.Zones[1].MaximumDirtAreaSum = 12.5;
            profile.Criteria.Zones[1].MaxDirtAreaSumUnitType = UnitType.Percentage;
            profile.Criteria.Zones[1].HasExclusionZone = true;
            profile.Criteria.Zones[1].ExclusionZoneOuterDiameter = 30;
            return profile;
        }

        [Fact]
        public void ProfileSavedAsProAndAsXmlReadsBackEqual()
        {
            string dir = CoreDatabaseTests.NewDataFolder();
            InspectionProfile profile = NewProfile();
            string expected = profile.ToXElement().ToString();

            string proFile = Path.Combine(dir, "test.pro");
            profile.WriteToFile(proFile);
            Assert.Equal(expected, new InspectionProfile(proFile).ToXElement().ToString());

            string xmlFile = Path.Combine(dir, "test.xml");
            profile.WriteToXmlFile(xmlFile);
            Assert.Equal(expected, InspectionProfile.FromXml(xmlFile).ToXElement().ToString());
        }

        [Fact]
        public void OutdatedProfileIsRefused()
        {
            string proFile = Path.Combine(CoreDatabaseTests.NewDataFolder(), "old.pro");
            NewProfile().WriteToFile(proFile);

            // The format version follows the 4-byte magic number; 2.0 is older than any readable one.
            byte[] bytes = File.ReadAllBytes(proFile);
            System.BitConverter.GetBytes(2.0).CopyTo(bytes, 4);
            File.WriteAllBytes(proFile, bytes);

            Assert.Throws<OutdatedProfileFormatException>(() => new InspectionProfile(proFile));
        }
    }
}
