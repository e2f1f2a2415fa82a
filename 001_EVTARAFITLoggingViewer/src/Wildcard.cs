using System;
using System.Text.RegularExpressions;

namespace EVTARA.FIT.Logging.Viewer
{
    /// <summary>
    /// A regular expression built from a wildcard pattern that must match the whole input:
    /// * stands for any run of characters, ? for one character, everything else for itself.
    /// </summary>
    public class Wildcard : Regex
    {
        public Wildcard(string pattern, RegexOptions options)
            : base(WildcardToRegex(pattern), options)
        {
        }

        public static bool IsMatch(string input, string pattern, RegexOptions options)
        {
            return Regex.IsMatch(input, WildcardToRegex(pattern), options);
        }

        private static string WildcardToRegex(string pattern)
        {
            return "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
        }
    }
}
