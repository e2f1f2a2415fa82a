using System.Globalization;

namespace FEHelpers
{
    /// <summary>
    /// String helpers of the device hosts.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>string.Format with the invariant culture (device commands use '.' decimals).</summary>
        public static string FormatInvariant(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }
}
