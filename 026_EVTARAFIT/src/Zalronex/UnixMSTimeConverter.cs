/*
 * Converts DateTime and DateTimeOffset values to and from whole milliseconds since 1 January 1970
 * UTC. Writing turns the value to UTC, subtracts the epoch and cuts off the fraction. Reading
 * accepts an integer or a numeric string, adds it to the epoch and returns either a UTC DateTime
 * or a DateTimeOffset at offset zero. Dates before the epoch are refused in both directions, and
 * null is accepted only for nullable targets.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace EVTARA.FIT.Zalronex
{
    public class UnixMSTimeConverter : DateTimeConverterBase
    {
        public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            long millisSinceEpoch;

            if (value is DateTime)
            {
                // ToUniversalTime treats a value of Unspecified kind as local time. The cast to
                // long drops the sub-millisecond part, so 1.9 ms gives 1.
                millisSinceEpoch = (long)(((DateTime)value).ToUniversalTime() - UnixEpoch).TotalMilliseconds;
            }
            else if (value is DateTimeOffset)
            {
                // The epoch is cast to a DateTimeOffset at offset zero, so the difference is the
                // same instant gap whatever the value's own offset.
                millisSinceEpoch = (long)(((DateTimeOffset)value).ToUniversalTime() - (DateTimeOffset)UnixEpoch).TotalMilliseconds;
            }
            else
            {
                throw new JsonSerializationException("Expected date object value.");
            }

            // A negative count, meaning a time before the epoch, is refused rather than written.
            if (millisSinceEpoch < 0)
                throw new JsonSerializationException("Cannot convert date value that is before Unix epoch of 00:00:00 UTC on 1 January 1970.");

            writer.WriteValue(millisSinceEpoch);
        }

        public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            // True for DateTime? and DateTimeOffset?, which decides whether a JSON null is
            // allowed.
            var isNullable = objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(Nullable<>);

            if (reader.TokenType == JsonToken.Null)
            {
                if (!isNullable)
                {
                    throw new JsonSerializationException(String.Format("Cannot convert null value to {0}.", objectType));
                }

                return null;
            }

            Int64 millisSinceEpoch;

            if (reader.TokenType == JsonToken.Integer)
            {
                // An integer token is unboxed as Int64; for example, 1000 becomes 1970-01-01
                // 00:00:01 UTC.
                millisSinceEpoch = (Int64)reader.Value;
            }
            else if (reader.TokenType == JsonToken.String)
            {
                // A string such as "1000" gives the same result, while text that is not a whole
                // number, such as "12.5", throws.
                if (!Int64.TryParse((String)reader.Value, out millisSinceEpoch))
                {
                    throw new JsonSerializationException(String.Format("Cannot convert invalid value to {0}.", objectType));
                }
            }
            else
            {
                throw new JsonSerializationException(String.Format("Unexpected token parsing date. Expected Integer or String, got {0}.", reader.TokenType));
            }

            if (millisSinceEpoch >= 0)
            {
                var d = UnixEpoch.AddMilliseconds(millisSinceEpoch);
                // Unwraps the nullable type so DateTime? and DateTimeOffset? are handled like
                // their plain types.
                var t = isNullable ? Nullable.GetUnderlyingType(objectType) : objectType;

                if (t == typeof(DateTimeOffset))
                    return new DateTimeOffset(d, TimeSpan.Zero);

                // Any target other than DateTimeOffset gets the UTC DateTime.
                return d;
            }

            throw new JsonSerializationException(String.Format("Cannot convert value that is before Unix epoch of 00:00:00 UTC on 1 January 1970 to {0}.", objectType));
        }
    }
}
