/*
 * Classifies values as SST types and converts them for typed getters. TypeOf maps a runtime value
 * to its SSTType or throws, and the Is* tests say whether a value can be read as a given type.
 * Each To* method runs its test before converting and throws an InvalidCastException built by
 * Mismatch when the test fails. Numeric reads widen int to long or double, and narrow long to int
 * only when the value is in range. Dates come from DateTimeOffset values or from strings that
 * parse.
 */
using System;
using System.Globalization;

namespace EVTARA.FIT.SST
{
    /// <summary>
    /// Type tests and conversions shared by PropertyMap and PropertyList. Numbers convert between
    /// their widths as long as the value fits; nothing else converts.
    /// </summary>
    internal static class SSTValue
    {
        public static SSTType TypeOf(object value)
        {
            // Null counts as its own type, so Normalize accepts null. Any type not listed below,
            // such as float or short, reaches the throw.
            if (value == null) return SSTType.Null;
            if (value is bool) return SSTType.Bool;
            if (value is int) return SSTType.Int;
            if (value is long) return SSTType.Long;
            if (value is double) return SSTType.Double;
            if (value is string) return SSTType.String;
            if (value is DateTimeOffset) return SSTType.DateTimeOffset;
            if (value is IPropertyMap) return SSTType.PropertyMap;
            if (value is IPropertyList) return SSTType.PropertyList;
            throw new ArgumentException("Unsupported SST value type: " + value.GetType().FullName);
        }

        /// <summary>Checks that a value set through Set(name, object) or Add(object) is of an SST type.</summary>
        public static object Normalize(object value)
        {
            TypeOf(value);
            return value;
        }

        public static bool IsInt(object v)
        {
            // A long counts only if it fits in an int: 5L passes, 3000000000L fails.
            return v is int || (v is long && (long)v >= int.MinValue && (long)v <= int.MaxValue);
        }

        public static bool IsLong(object v) { return v is int || v is long; }

        public static bool IsDouble(object v) { return v is double || v is int || v is long; }

        public static bool IsDate(object v)
        {
            DateTimeOffset d;
            return v is DateTimeOffset || (v is string && TryParseDate((string)v, out d));
        }

        public static int ToInt(object v, string name)
        {
            if (!IsInt(v)) throw Mismatch(name, v, "Int");
            // Convert.ToInt32 cannot overflow here because IsInt has already checked the range.
            return Convert.ToInt32(v, CultureInfo.InvariantCulture);
        }

        public static long ToLong(object v, string name)
        {
            if (!IsLong(v)) throw Mismatch(name, v, "Long");
            return Convert.ToInt64(v, CultureInfo.InvariantCulture);
        }

        public static double ToDouble(object v, string name)
        {
            if (!IsDouble(v)) throw Mismatch(name, v, "Double");
            return Convert.ToDouble(v, CultureInfo.InvariantCulture);
        }

        public static bool ToBool(object v, string name)
        {
            if (!(v is bool)) throw Mismatch(name, v, "Bool");
            return (bool)v;
        }

        public static DateTimeOffset ToDate(object v, string name)
        {
            if (v is DateTimeOffset) return (DateTimeOffset)v;
            DateTimeOffset d;
            if (v is string && TryParseDate((string)v, out d)) return d;
            throw Mismatch(name, v, "Date");
        }

        public static bool TryParseDate(string s, out DateTimeOffset d)
        {
            // With AssumeUniversal, a string that carries no offset gets offset zero rather than
            // the local one. The invariant culture keeps parsing independent of machine settings.
            return DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out d);
        }

        public static InvalidCastException Mismatch(string name, object v, string wanted)
        {
            // TypeOf names the actual type, so ToInt(3000000000L, "x") throws with "Property 'x'
            // is Long, not Int.". A value of no SST type makes TypeOf throw ArgumentException
            // instead.
            return new InvalidCastException(string.Format(CultureInfo.InvariantCulture,
                "Property '{0}' is {1}, not {2}.", name, TypeOf(v), wanted));
        }
    }
}
