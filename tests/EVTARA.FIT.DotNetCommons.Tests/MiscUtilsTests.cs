/*
 * Tests the MiscUtils helpers and related collection types. It covers parse helpers that return a
 * given default instead of throwing, the INI reader, file-name escaping, case-insensitive XML
 * lookup, Unix time strings, stream compression, translation tables, an auto-adding dictionary,
 * sorted insert, duplicate-name fixing and a weak-reference collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using Xunit;

namespace EVTARA.FIT.DotNetCommons.Tests
{
    public class MiscUtilsTests
    {
        [Fact]
        public void TryParse_ReturnsValueForGoodInputAndDefaultForBad()
        {
            // Surrounding spaces are accepted, while "4x2" and null both give the default -1.
            Assert.Equal(42, MiscUtils.TryParseInt(" 42 ", -1));
            Assert.Equal(-1, MiscUtils.TryParseInt("4x2", -1));
            Assert.Equal(-1, MiscUtils.TryParseInt(null, -1));
            Assert.Equal(1.5, "1.5".TryParseDouble(0.0));
            Assert.Equal(0.0, "1,5x".TryParseDouble(0.0));
            Assert.True(MiscUtils.TryParseBool("True", false));
            // "maybe" cannot be parsed, so the default true comes back.
            Assert.True(MiscUtils.TryParseBool("maybe", true));
            // The "0x" prefix is accepted, and "FF" gives 255.
            Assert.Equal(255, MiscUtils.TryParseHexInt("0xFF", 0));
            Assert.Equal(new Version(2, 6, 1), "2.6.1".TryParseVersion(null));
            Assert.Null("two".TryParseVersion(null));
            // The final true makes the match ignore case, so "friday" gives Friday, while the
            // unknown "Someday" gives the default Monday.
            Assert.Equal(DayOfWeek.Friday, MiscUtils.TryParseEnum("friday", DayOfWeek.Monday, true));
            Assert.Equal(DayOfWeek.Monday, MiscUtils.TryParseEnum("Someday", DayOfWeek.Monday, true));
            Assert.Equal("NA", MiscUtils.TryToString(null, "NA"));
        }

        [Fact]
        public void ReadIniFile_GroupsKeysBySectionAndSkipsComments()
        {
            string path = Path.GetTempFileName();
            try
            {
                // The key before any section goes into the "" section, and the line starting with
                // ";" is skipped. "[Devices]" and "[devices]" share one section, found as
                // "DEVICES", and "DEV2" is found as "dev2". Spaces around "=" are trimmed, but the
                // value keeps its inner comma.
                File.WriteAllLines(path, new[] { "top = 1", "; comment", "[Devices]", "dev1 = a.json, store", "", "[devices]", "DEV2=b" });
                var ini = MiscUtils.ReadIniFile(path);
                Assert.Equal("1", ini[""]["top"]);
                Assert.Equal("a.json, store", ini["Devices"]["dev1"]);
                Assert.Equal("b", ini["DEVICES"]["dev2"]);
                Assert.False(ini["Devices"].ContainsKey("; comment"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void FileAndXmlHelpers()
        {
            // The "/" and ":" are each replaced by "_".
            Assert.Equal("a_b_c.txt", MiscUtils.EscapeFileName("a/b:c.txt"));
            var e = XElement.Parse("<P Name='x' uid='7'><Child>v</Child></P>");
            // The true flag matches the attribute name ignoring case; without it, "UID" does not
            // match "uid".
            Assert.Equal("7", MiscUtils.GetAttributeValue(e, "UID", true));
            Assert.Null(MiscUtils.GetAttributeValue(e, "UID"));
            // The element name "child" also matches "Child" when the ignore-case flag is true.
            Assert.Equal("v", e.GetElementValue("child", null, true));
            // FullName gives the namespace, the nested type path joined with "+", and the member
            // name.
            Assert.Equal("EVTARA.FIT.DotNetCommons.Tests.MiscUtilsTests+Color.Red", Color.Red.FullName());
            var now = new DateTimeOffset(2020, 1, 2, 3, 4, 5, TimeSpan.Zero);
            string unix = now.ToUnixTime().ToString();
            Assert.True(MiscUtils.IsUnixTimeString(unix));
            Assert.Equal(now, MiscUtils.FromUnixTimeString(unix));
            // Repeated bytes are compressed and then decompressed back to the same five bytes.
            var data = new MemoryStream(new byte[] { 1, 2, 3, 3, 3 });
            var packed = new MemoryStream();
            MiscUtils.Compress(data, packed);
            packed.Position = 0;
            Assert.Equal(new byte[] { 1, 2, 3, 3, 3 }, MiscUtils.Decompress(packed).ToArray());
        }

        enum Color { Red }

        [Fact]
        public void Translation_FillsPlaceholdersAndFallsBackToKey()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<Language><Context Name='Main'><String Key='Saved {#1} of {#2}'>Gespeichert {#1} von {#2}</String></Context>"
                + "<Context Name='Skip'><String Key='Cancel'>Abbrechen</String></Context></Language>");
            // The callback returns false for strings in the "Skip" context, so "Cancel" is not
            // loaded. It is reset to null after loading so later loads are unaffected.
            TranslationTables.OnProcessStringCallback = (XmlElement el, ref string text) => ((XmlElement)el.ParentNode).GetAttribute("Name") != "Skip";
            TranslationTables.LoadLanguage(doc, "de-DE");
            TranslationTables.OnProcessStringCallback = null;
            // Placeholders {#1} and {#2} are filled with 2 and 5 in the translated text.
            Assert.Equal("Gespeichert 2 von 5", TranslationTables.Lookup("Saved {#1} of {#2}", 2, 5));
            // With no entry loaded, Localize falls back to the key itself.
            Assert.Equal("Cancel", "Cancel".Localize());
            // The {N} placeholder is filled with "Profile1", and the English key text is used
            // because there is no entry for it.
            Assert.Equal("Copy of Profile1", new LocalizedString("Copy of {N}", "Profile1").Value);
            // A runtime entry supplies a translation for "Cancel" even though loading skipped it.
            TranslationTables.SetRuntimeEntry("Cancel", "Stop");
            Assert.Equal("Stop", "Cancel".Localize());
        }

        [Fact]
        public void CollectionsAndNames()
        {
            // Reading a missing key creates a list through the factory, so Add works on map["a"]
            // without first storing a list.
            IDictionary<string, IList<int>> map = new AutoAddDictionary<string, IList<int>>(() => new List<int>());
            map["a"].Add(1);
            map["a"].Add(2);
            Assert.Equal(2, map["a"].Count);
            // The Get extension returns null for a missing key instead of throwing.
            Assert.Null(new Dictionary<string, string>().Get("missing"));

            var list = new List<int> { 1, 3, 5 };
            // 4 goes before the first larger element, 5, which keeps the list sorted.
            list.SortedInsert(4);
            Assert.Equal(new[] { 1, 3, 4, 5 }, list);

            var fixer = new DuplicateNameFixer(2);
            // The first use of a name is returned unchanged; the second gets " (2)", numbering
            // from the 2 passed in.
            Assert.Equal("Fiber", fixer.Fix("Fiber"));
            Assert.Equal("Fiber (2)", fixer.Fix("Fiber"));
            // With "P" and "P (2)" taken, the next free name is "P (3)".
            Assert.Equal("P (3)", DuplicateNameFixer.FixSingleName("P", 2, new[] { "P", "P (2)" }));
        }

        [Fact]
        public void WeakReferenceCollection_LetsCollectedItemsGo()
        {
            var keep = new object();
            var items = new WeakReferenceCollection<object>();
            items.Add(keep);
            // The ten objects are created in a separate method so this frame holds no references
            // to them.
            AddGarbage(items);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // The second collection reclaims anything that finalization kept alive during the
            // first pass.
            GC.Collect();
            Assert.Same(keep, Assert.Single(items));
            // Keeps keep reachable until after the assertion.
            GC.KeepAlive(keep);
        }

        static void AddGarbage(WeakReferenceCollection<object> items)
        {
            for (int i = 0; i < 10; i++) items.Add(new object());
        }
    }
}
