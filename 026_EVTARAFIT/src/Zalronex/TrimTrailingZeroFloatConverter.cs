/*
 * Writes decimal, float and double values without a trailing .0, and leaves reading to Json.NET's
 * normal handling.
 */
using System;
using Newtonsoft.Json;

namespace EVTARA.FIT.Zalronex
{
    public class TrimTrailingZeroFloatConverter : JsonConverter
    {
        /// <summary>
        /// With CanRead false, Json.NET reads these values itself, so ReadJson is never reached.
        /// </summary>
        public override Boolean CanRead
        {
            get { return false; }
        }

        public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            throw new NotImplementedException("Unnecessary because CanRead is false. The type will skip the converter.");
        }

        public override Boolean CanConvert(Type objectType)
        {
            return objectType == typeof(Decimal) || objectType == typeof(Single) || objectType == typeof(Double);
        }

        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            var text = JsonConvert.ToString(value);
            // JsonConvert.ToString gives 25.0 for a whole double, which becomes 25; a value such
            // as 25.5 stays as it is.
            if (text.EndsWith(".0"))
            {
                text = text.Substring(0, text.Length - 2);
            }
            // Written raw so the trimmed text goes out as a number, not as a quoted string.
            writer.WriteRawValue(text);
        }
    }
}
