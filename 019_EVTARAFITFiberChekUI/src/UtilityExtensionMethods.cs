using System;
using System.Xml.Linq;
using System.Windows;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Extension helpers that read settings from XML and parse strings; none of the parsers throw,
    /// each reports failure through its return value.
    /// </summary>
    public static class UtilityExtensionMethods
    {
        /// <summary>
        /// Gets the child element. Returns null if none found.
        /// </summary>
        /// <param name="element">The element to search.</param>
        /// <param name="path">The path to search.</param>
        /// <returns>The child if found.</returns>
        public static string TryGetValue(this XElement element, string path)
        {
            string result = null;

            // A dotted path such as "A.B" walks one child element per segment, taking the first
            // match at each level. A null path throws here.
            string[] pathArray = path.Split('.');
            XElement currentElement = element;
            foreach (string nameInPath in pathArray)
            {
                // Once a segment has no match, the remaining segments are skipped and the result
                // stays null.
                if (currentElement == null)
                    break;
                currentElement = currentElement.Element(nameInPath);
            }

            if (currentElement != null)
            {
                // Only the "value" attribute is read; an element found without it still yields
                // null.
                XAttribute value = currentElement.Attribute("value");
                if (value != null)
                    result = value.Value;
            }
            return result;
        }

        /// <summary>
        /// Tries to parse a string as an enum of any type. If success, returns the enum,
        /// if not returns the default(T).
        /// </summary>
        /// <typeparam name="T">Enum type.</typeparam>
        /// <param name="value">Value to parse.</param>
        /// <param name="e">Parsed value or default(T).</param>
        /// <returns>True if successful, false otherwise.</returns>
        public static bool TryParseEnum<T>(this string value, out object e)
        {
            try
            {
                // Matching ignores case, and a comma list or a numeric string is also accepted. If
                // T is not an enum, Enum.Parse throws and the catch returns false.
                e = Enum.Parse(typeof(T), value, true);
                return true;
            }
            catch
            {
                // The out value is boxed, so a failed parse hands back a boxed default(T) rather
                // than null.
                e = default(T);
                return false;
            }
        }
        /// <summary>
        /// Tries to parse a string as a bool. If success, returns the boolean
        /// true or false, if not returns false.
        /// </summary>
        /// <param name="value">Value to parse.</param>
        /// <param name="b">Parsed value or false.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public static bool TryParseBool(this string value, out bool b)
        {
            return Boolean.TryParse(value, out b);
        }
        /// <summary>
        /// Tries to parse a string as an integer. If success, returns the integer, if 
        /// not, returns 0.
        /// </summary>
        /// <param name="value">Value to parse.</param>
        /// <param name="i">Parsed value or 0.</param>
        /// <returns></returns>
        public static bool TryParseInt(this string value, out int i)
        {
            return Int32.TryParse(value, out i);
        }
        /// <summary>
        /// Tries to parse a string to a double. If success, returns the double, if
        /// not, returns 0.0.
        /// </summary>
        /// <param name="value">Value to parse.</param>
        /// <param name="d">Parsed value or 0.0.</param>
        /// <returns></returns>
        public static bool TryParseDouble(this string value, out double d)
        {
            // Parsing uses the current culture, so the decimal separator depends on the user's
            // locale.
            return Double.TryParse(value, out d);
        }


    }
}
