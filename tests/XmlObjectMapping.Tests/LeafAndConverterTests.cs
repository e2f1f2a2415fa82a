/*
 * Exercises the XmlObjectMapping pieces that the settings code depends on. It covers a converter
 * registered through XOMConverters for a custom value type, a DictionaryAdapter round trip through
 * XML text, a second write of the adapter after its collection changes, and CopyFrom on list and
 * dictionary leaves. XOMConverters is reached through static calls with no instance. So the
 * converter test's first assertion holds only while Range has not yet been registered in the
 * process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using XmlObjectMapping;
using XmlObjectMapping.TreeSettings;

namespace XmlObjectMapping.Tests
{
    /// <summary>
    /// The branches the settings jobs rest on: registered converters for dictionary values, and
    /// copying list and dictionary leaves (what Clone does for each leaf).
    /// </summary>
    public class LeafAndConverterTests
    {
        public class Range
        {
            public int Min, Max;
        }

        public class RangeConverter : IXOMConverter<Range>
        {
            /// <summary>
            /// Min and Max become attributes on a Range element. FromXElement reads them back with
            /// XAttribute's explicit int conversion, which throws if either attribute is missing.
            /// </summary>
            public XElement ToXElement(Range item) => new XElement("Range", new XAttribute("Min", item.Min), new XAttribute("Max", item.Max));
            public Range FromXElement(XElement e) => new Range { Min = (int)e.Attribute("Min"), Max = (int)e.Attribute("Max") };
        }

        [Fact]
        public void DictionaryValues_UseTheRegisteredConverter()
        {
            Assert.Null(XOMConverters.Resolve<Range>());
            XOMConverters.Register<Range, RangeConverter>();
            Assert.IsType<RangeConverter>(XOMConverters.Resolve<Range>());

            var adapter = new DictionaryAdapter<string, Range>("Limits");
            adapter.Collection["gain"] = new Range { Min = 1, Max = 8 };
            var xml = (XElement)adapter.ToXObject();
            // The Type attribute names the dictionary with its key and value type names in
            // parentheses.
            Assert.Equal("IDictionary(String,Range)", (string)xml.Attribute("Type"));
            Assert.Equal("8", (string)xml.Descendants("Range").Single().Attribute("Max"));

            var loaded = new DictionaryAdapter<string, Range>("Limits");
            // Parsing the string output makes the load work from fresh XML rather than from the
            // element the adapter just produced.
            loaded.FromXObject(XElement.Parse(xml.ToString()));
            Assert.Equal(1, loaded.Collection["gain"].Min);
            Assert.Equal(8, loaded.Collection["gain"].Max);
        }

        [Fact]
        public void DictionaryAdapter_WritesAgainAfterAChange()
        {
            var adapter = new DictionaryAdapter<string, int>("Map");
            // The first write happens while the map is empty, so the second must reflect the added
            // entry instead of repeating the earlier output.
            adapter.ToXObject();
            adapter.Collection["a"] = 1;
            Assert.Equal("1", ((XElement)adapter.ToXObject()).Descendants("Value").Single().Value);
        }

        [Fact]
        public void Leaves_CopyFromTheirOwnTypeOnly()
        {
            var changed = new List<string>();
            var list = new TreeSettingsListLeaf<int>("Sizes", (s, e) => changed.Add(e.PropertyName));
            var other = new TreeSettingsListLeaf<int>("Sizes", null);
            other.Collection.Add(3);
            other.Collection.Add(4);
            list.Collection.Add(9);
            // Clearing here drops the notification raised by adding 9, so only those raised by
            // CopyFrom are counted.
            changed.Clear();

            list.CopyFrom(other);
            // CopyFrom replaces the 9 rather than appending to it, leaving exactly 3 and 4.
            Assert.Equal(new[] { 3, 4 }, list.Collection);
            Assert.Equal(3, changed.Count); // Clear, then one per item
            // A list leaf of another element type is refused even though it has the same name.
            Assert.Throws<WrongTypeException>(() => list.CopyFrom(new TreeSettingsListLeaf<string>("Sizes", null)));
            Assert.Throws<ArgumentNullException>(() => list.CopyFrom(null));

            var dict = new TreeSettingsDictionaryLeaf<string, int>("Map");
            var source = new TreeSettingsDictionaryLeaf<string, int>("Map");
            dict.Collection["old"] = 1;
            source.Collection["new"] = 2;
            // Copying replaces the whole dictionary, so the key old is gone afterwards.
            dict.CopyFrom(source);
            Assert.Equal(new[] { "new" }, dict.Collection.Keys);
            // A list leaf passed to a dictionary leaf is refused in the same way.
            Assert.Throws<WrongTypeException>(() => dict.CopyFrom(list));
        }
    }
}
