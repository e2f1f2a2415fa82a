/*
 * Tests PropertyMap's JSON reading, the typed getters on missing or mistyped keys, and an
 * IndexedPropertyMap round trip through a JSON file. The last test maps a Query tree into a
 * PropertyMap with ObjectMap, then restores it with MCOSSTSerializer. Query writes its text and
 * children in MapTo and reads them back in its IObjectMap constructor. It then checks that the
 * compressed base64 form decodes to the raw JSON and can be loaded again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using EVTARA.FIT.SST;
using EVTARA.FIT.SST.MCOSST;
using Xunit;

namespace EVTARA.FIT.SST.Tests
{
    public class PropertyMapTests
    {
        /// <summary>
        /// Covers an int, a number beyond int range, a double, a bool, a string array, a nested
        /// object and an ISO date with an offset.
        /// </summary>
        private const string DeviceJson =
            "{ \"Model\": \"X1\", \"Delay\": 250, \"Big\": 5000000000, \"Ratio\": 0.5, \"On\": true," +
            "  \"DeviceAppNames\": [\"MSCOPE\", \"BBPOW\"], \"MSCOPE\": { \"Delay_GetImageData\": 10 }," +
            "  \"Date\": \"2020-01-02T03:04:05+01:00\" }";

        [Fact]
        public void ReadJSONString_GivesStringsNumbersListsAndMaps()
        {
            var map = new PropertyMap();
            SSTUtils.ReadJSONString(DeviceJson, map);

            Assert.Equal("X1", map.GetString("Model"));
            Assert.Equal(250, map.GetInt("Delay"));
            // 5000000000 exceeds Int32.MaxValue (2147483647), so the int read is refused while the
            // long read succeeds.
            Assert.False(map.CanGetInt("Big"));
            Assert.Equal(5000000000L, map.GetLong("Big"));
            Assert.Equal(0.5, map.GetDouble("Ratio"));
            Assert.True(map.GetBool("On"));
            Assert.Equal(new[] { "MSCOPE", "BBPOW" }, map.GetPropertyList("DeviceAppNames").AsStringList());
            Assert.Equal(10, map.GetPropertyMap("MSCOPE").GetInt("Delay_GetImageData"));
            // Dates stay strings in the map; GetDate parses them.
            Assert.Equal(SSTType.String, map.GetPropertyType("Date"));
            // The +01:00 offset is kept, not converted to local or UTC time.
            Assert.Equal(new DateTimeOffset(2020, 1, 2, 3, 4, 5, TimeSpan.FromHours(1)), map.GetDate("Date"));
        }

        [Fact]
        public void MissingAndMistypedKeys_AreReportedAsCallersExpect()
        {
            var map = new PropertyMap();
            SSTUtils.ReadJSONString(DeviceJson, map);

            // Reference values: null, so callers test for null (MockENIDeviceHost, LoggingViewer).
            Assert.Null(map.GetString("Missing"));
            Assert.Null(map.GetPropertyMap("Missing"));
            Assert.Null(map.GetPropertyList("Missing"));
            Assert.False(map.CanGetPropertyMap("Missing"));
            // Plain values: CanGetXxx is false and GetXxx throws.
            Assert.False(map.CanGetInt("Missing"));
            Assert.Throws<KeyNotFoundException>(() => map.GetInt("Missing"));
            // "Model" holds a string, so GetInt throws instead of trying to parse it.
            Assert.Throws<InvalidCastException>(() => map.GetInt("Model"));
            // A top-level JSON array is refused; the text must be an object.
            Assert.Throws<FormatException>(() => SSTUtils.ReadJSONString("[1, 2]", map));
        }

        [Fact]
        public void WriteJSONThenReadJSON_RoundTripsSettings()
        {
            var settings = new IndexedPropertyMap();
            settings.SetInt("FilterLevel", -1);
            settings.SetDouble("Width", 12.0);
            settings.SetNewPropertyList("OpenFiles").AddString("a.log");
            settings.SetNewPropertyMap("ColumnProperties").SetNewPropertyMap("Message").SetBool("IsVisible", false);
            string file = Path.GetTempFileName();
            try
            {
                SSTUtils.WriteJSON(settings, file);
                // Clearing first ensures the checks below see only what was read from the file.
                settings.ClearAll();
                SSTUtils.ReadJSON(file, settings);
            }
            finally
            {
                File.Delete(file);
            }

            // Property names come back in the order they were first set.
            Assert.Equal(new[] { "FilterLevel", "Width", "OpenFiles", "ColumnProperties" }, settings.PropertyNames.ToArray());
            Assert.Equal(-1, settings.GetInt("FilterLevel"));
            // 12.0 has no fraction, yet it must still read back as Double and not as an integer.
            Assert.Equal(SSTType.Double, settings.GetPropertyType("Width"));
            Assert.Equal("a.log", settings.GetPropertyList("OpenFiles").GetString(0));
            Assert.False(settings.GetPropertyMap("ColumnProperties").GetPropertyMap("Message").GetBool("IsVisible"));
        }

        private class Query : IObjectMappable
        {
            public string Text;
            public readonly List<Query> Children = new List<Query>();

            public Query(string text) { Text = text; }

            /// <summary>
            /// The keys "Query" and "Children" must match the ones MapTo writes.
            /// </summary>
            private Query(IObjectMap map)
            {
                Text = map.GetString("Query");
                Children.AddRange(map.GetCollection<Query>("Children"));
            }

            public void MapTo(IObjectMap map)
            {
                map.SetString("Query", Text);
                map.SetCollection("Children", Children);
            }
        }

        [Fact]
        public void ObjectMapAndSerializer_RoundTripMappableObjects()
        {
            var root = new Query("Level >= Info");
            root.Children.Add(new Query("Logger == \"User*\""));

            var map = new PropertyMap();
            // SetRootObject writes the root into the map, and the serializer then deserializes
            // from that same map.
            new ObjectMap(map).SetRootObject(root);
            var serializer = new MCOSSTSerializer();
            serializer.SetData(map);
            Query copy = serializer.Deserialize<Query>();
            Assert.Equal("Level >= Info", copy.Text);
            Assert.Equal("Logger == \"User*\"", copy.Children.Single().Text);

            // The compressed form is gzipped UTF-8 JSON in base64, as the image viewer reads it.
            serializer.Serialize(root, FrameworkTypeMappers.Mappers);
            string json;
            // Decodes in three steps: base64 to bytes, gunzip, then UTF-8 text.
            using (var zip = new GZipStream(new MemoryStream(Convert.FromBase64String(serializer.GetCompressedBase64JSON())), CompressionMode.Decompress))
            using (var reader = new StreamReader(zip, Encoding.UTF8))
                json = reader.ReadToEnd();
            Assert.Equal(serializer.GetRawJSON(), json);
            // Loading the raw JSON back must again give the root with its one child.
            serializer.SetRawJSON(json);
            Assert.Single(serializer.Deserialize<Query>(FrameworkTypeMappers.Mappers).Children);
        }
    }
}
