/*
 * Builds a small .fwp zip in the temp folder holding package info JSON, a hex image and a de_DE
 * strings file, and deletes it in a finally block. It checks revision and info reading through
 * FirmwarePackageBase's static methods. It then checks hex, component and language access through
 * an SCFFirmwarePackage opened on the same file.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using EVTARA.FIT.Devices.Firmware;
using EVTARA.FIT.SmartClassFiber.Firmware;
using Xunit;

namespace EVTARA.FIT.SmartClassFiber.Tests
{
    public class FirmwarePackageTests
    {
        private static void AddEntry(ZipArchive zip, string name, string text)
        {
            // StreamWriter defaults to UTF-8 without a byte order mark. For this ASCII text the
            // entry bytes are therefore plain ASCII, which the asserts decode.
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                writer.Write(text);
        }

        [Fact]
        public void PackageFileIsDescribedAndOpenedAsTheCatalogDoes()
        {
            string path = Path.Combine(Path.GetTempPath(), "scf-test-" + Guid.NewGuid().ToString("N") + ".fwp");
            try
            {
                using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
                {
                    AddEntry(zip, "PackageInfo.json", "{ \"Family\": \"ORCA\", \"Revision\": 5, \"DisplayVersion\": \"1.6\", \"Version\": \"1.6.1059.2221\", \"Languages\": [ \"de-DE\" ] }");
                    AddEntry(zip, "Firmware.hex", ":00000001FF");
                    AddEntry(zip, "de_DE.Strings.txt", "Hallo");
                }

                Assert.Equal(5, FirmwarePackageBase.GetPackageRevision(path));
                // A missing file gives revision 0 instead of throwing.
                Assert.Equal(0, FirmwarePackageBase.GetPackageRevision(path + ".missing"));
                var info = new SCFFirmwarePackageInfo(FirmwarePackageBase.GetPackageInfo(path));
                Assert.Equal(FirmwareFamily.ORCA, info.Family);
                // The version comes from the four-part "Version" field, not from DisplayVersion.
                Assert.Equal(new Version(1, 6, 1059, 2221), info.Version);
                Assert.Equal("de-DE", info.AvailableLanguagePacks.Single().Name);

                using (var package = new SCFFirmwarePackage(path))
                {
                    Assert.Equal(":00000001FF", Encoding.ASCII.GetString(package.GetHex()));
                    Assert.False(package.HasComponent(SCFFirmwarePackage.V2OpmComponent));
                    // en-US comes first although the zip has no en_US entry; de-DE follows from
                    // the JSON's Languages list.
                    Assert.Equal(new[] { "en-US", "de-DE" }, package.GetLanguages().Select(c => c.Name));
                    // The de-DE culture must find the entry named de_DE.Strings.txt.
                    Assert.Equal("Hallo", Encoding.ASCII.GetString(package.GetLanguagePack(new System.Globalization.CultureInfo("de-DE")).StringsData));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
