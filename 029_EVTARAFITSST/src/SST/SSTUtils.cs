using System;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVTARA.FIT.SST
{
    /// <summary>
    /// JSON reading and writing of property maps (over Newtonsoft.Json). A JSON object becomes a
    /// property map, an array a property list; integers become Int (Long when they do not fit),
    /// other numbers Double. Strings stay strings, dates included (GetDate parses them). Dates set
    /// in a map are written as ISO 8601 strings; NaN and infinite doubles as the bare symbols NaN,
    /// Infinity and -Infinity, which read back as doubles.
    /// </summary>
    public static class SSTUtils
    {
        /// <summary>Reads a JSON file into the map; names in the file replace those already there.</summary>
        public static void ReadJSON(string file, IPropertyMap map)
        {
            ReadJSONString(File.ReadAllText(file), map);
        }

        /// <summary>Reads a JSON object text into the map; names in the text replace those already there.</summary>
        public static void ReadJSONString(string json, IPropertyMap map)
        {
            JToken token;
            using (var reader = new JsonTextReader(new StringReader(json)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Double;
                token = JToken.ReadFrom(reader);
            }
            var obj = token as JObject;
            if (obj == null) throw new FormatException("The JSON text is not an object.");
            Fill(obj, map);
        }

        public static void WriteJSON(IPropertyMap map, string file)
        {
            File.WriteAllText(file, ToJSONString(map, true), new UTF8Encoding(false));
        }

        public static void WriteJSON(IPropertyMap map, StringBuilder sb, bool indent)
        {
            sb.Append(ToJSONString(map, indent));
        }

        public static string ToJSONString(IPropertyMap map)
        {
            return ToJSONString(map, false);
        }

        public static string ToJSONString(IPropertyMap map, bool indent)
        {
            return Write(ToToken(map), indent);
        }

        public static string ToJSONString(IPropertyList list)
        {
            return Write(ToToken(list), false);
        }

        private static string Write(JToken token, bool indent)
        {
            var text = new StringWriter(CultureInfo.InvariantCulture);
            var writer = new JsonTextWriter(text) { Formatting = indent ? Formatting.Indented : Formatting.None, FloatFormatHandling = FloatFormatHandling.Symbol };
            token.WriteTo(writer);
            writer.Flush();
            return text.ToString();
        }

        /// <summary>Copies every entry of source into destination, replacing entries of the same name.</summary>
        public static void Merge(IPropertyMap source, IPropertyMap destination)
        {
            foreach (PropertyMapEntry entry in source)
                destination.Set(entry.Name, entry.Value);
        }

        private static void Fill(JObject obj, IPropertyMap map)
        {
            foreach (JProperty p in obj.Properties())
            {
                if (p.Value.Type == JTokenType.Object)
                    Fill((JObject)p.Value, map.SetNewPropertyMap(p.Name));
                else if (p.Value.Type == JTokenType.Array)
                    Fill((JArray)p.Value, map.SetNewPropertyList(p.Name));
                else
                    map.Set(p.Name, FromValue((JValue)p.Value));
            }
        }

        private static void Fill(JArray array, IPropertyList list)
        {
            foreach (JToken item in array)
            {
                if (item.Type == JTokenType.Object)
                    Fill((JObject)item, list.AddNewPropertyMap());
                else if (item.Type == JTokenType.Array)
                    Fill((JArray)item, list.AddNewPropertyList());
                else
                    list.Add(FromValue((JValue)item));
            }
        }

        private static object FromValue(JValue value)
        {
            switch (value.Type)
            {
                case JTokenType.Integer:
                    if (value.Value is long && (long)value.Value >= int.MinValue && (long)value.Value <= int.MaxValue)
                        return (int)(long)value.Value;
                    if (value.Value is long) return value.Value;
                    return Convert.ToDouble(value.Value, CultureInfo.InvariantCulture);
                case JTokenType.Float:
                    return Convert.ToDouble(value.Value, CultureInfo.InvariantCulture);
                case JTokenType.Boolean:
                    return (bool)value.Value;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return Convert.ToString(value.Value, CultureInfo.InvariantCulture);
            }
        }

        private static JToken ToToken(object value)
        {
            var map = value as IPropertyMap;
            if (map != null)
            {
                var obj = new JObject();
                foreach (PropertyMapEntry entry in map)
                    obj[entry.Name] = ToToken(entry.Value);
                return obj;
            }
            var list = value as IPropertyList;
            if (list != null)
            {
                var array = new JArray();
                foreach (object item in list)
                    array.Add(ToToken(item));
                return array;
            }
            if (value is DateTimeOffset) return new JValue(((DateTimeOffset)value).ToString("o", CultureInfo.InvariantCulture));
            return new JValue(value);
        }
    }
}
