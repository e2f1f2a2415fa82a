/*
 * Builds a default profile with some zone settings changed and checks that it survives a binary
 * .pro and an XML round trip, comparing the whole profile by its XElement text. It also reloads
 * XML whose Version attributes were removed and loads duplicate names through LocalProfileStore.
 * Finally it expects an OutdatedProfileFormatException for a .pro whose format version was
 * overwritten with an older one.
 */
using System.IO;
using System.Xml.Linq;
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
            // The zone settings below use index 1, so the default profile built here must have at
            // least two zones.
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
            // Comparing the XML text of the whole profile checks every written field at once,
            // rather than one property at a time.
            string expected = profile.ToXElement().ToString();

            string proFile = Path.Combine(dir, "test.pro");
            profile.WriteToFile(proFile);
            Assert.Equal(expected, new InspectionProfile(proFile).ToXElement().ToString());

            string xmlFile = Path.Combine(dir, "test.xml");
            profile.WriteToXmlFile(xmlFile);
            Assert.Equal(expected, InspectionProfile.FromXml(xmlFile).ToXElement().ToString());
        }

        [Fact]
        public void ProfileXmlWithoutVersionIsWrittenBack()
        {
            XElement xml = NewProfile().ToXElement();
            string expected = xml.ToString();
            // Setting an attribute to null removes it, and DescendantsAndSelf strips Version at
            // every level. The expected text still holds the versions, so loading must put them
            // back.
            foreach (XElement e in xml.DescendantsAndSelf())
                e.SetAttributeValue("Version", null);
            string xmlFile = Path.Combine(CoreDatabaseTests.NewDataFolder(), "noversion.xml");
            xml.Save(xmlFile);

            Assert.Equal(expected, InspectionProfile.FromXml(xmlFile).ToXElement().ToString());
        }

        [Fact]
        public void DuplicateNameCountedPastNineIsRenamedOnLoad()
        {
            string dir = CoreDatabaseTests.NewDataFolder();
            // Two files share "Probe (9)", and "Probe (10)" is already taken, so the renamed one
            // is expected to become "Probe (11)", one past the highest count.
            string[] names = { "Probe (10)", "Probe (9)", "Probe (9)" };
            for (int i = 0; i < names.Length; i++)
            {
                InspectionProfile profile = NewProfile();
                profile.Name = names[i];
                string file = Path.Combine(dir, "p" + i + ".pro");
                profile.WriteToFile(file);
                // Newest first: the last file is the oldest, so it is the one renamed.
                File.SetLastWriteTime(file, System.DateTime.Now.AddMinutes(-i));
            }

            // The store reads every profile in the folder, which is where the duplicate names are
            // resolved.
            var store = new LocalProfileStore { SourceFolder = dir };
            Assert.Contains(store.GetProfiles(), p => p.Name == "Probe (11)");
        }

        [Fact]
        public void OutdatedProfileIsRefused()
        {
            string proFile = Path.Combine(CoreDatabaseTests.NewDataFolder(), "old.pro");
            NewProfile().WriteToFile(proFile);

            // The format version follows the 4-byte magic number; 2.0 is older than any readable one.
            byte[] bytes = File.ReadAllBytes(proFile);
            // GetBytes gives the 8 bytes of the double in machine byte order, overwriting offsets
            // 4 to 11 of the file.
            System.BitConverter.GetBytes(2.0).CopyTo(bytes, 4);
            File.WriteAllBytes(proFile, bytes);

            // The constructor itself must throw, so an outdated file never yields a profile
            // object.
            Assert.Throws<OutdatedProfileFormatException>(() => new InspectionProfile(proFile));
        }
    }
}
