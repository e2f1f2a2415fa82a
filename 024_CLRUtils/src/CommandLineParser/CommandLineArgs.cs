using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CommandLineParser {
    /// <summary>
    /// Represents a parsed command line parameter set that supports GNU parameter syntax including long
    /// GNU style options, short GNU style options, raw GNU style parameters and DOS style options.
    /// See here for formal command line syntax: http://www.gnu.org/software/libtool/manual/libc/Argument-Syntax.html#Argument-Syntax
    /// </summary>
    /// <example>
    /// An example command line "C:>CmdLineArgDemo.exe /task compress -displaytime /fileList "c:\files.txt" comp.zip" might be represented like this:
    /// CommandLineParams.Options - {"task":["compress"], "fileList":["c:\files.txt"]}
    /// CommandLineParams.Flags - {"displaytime", true)
    /// CommandLineParams.Params- { "comp.zip" }
    /// </example>
    public class CommandLineArgs {
        /// <summary>
        /// Creates a new instance of CommandLineArgs from the string command line and using <see cref="m:SplitHonoringQuotes"/> to split the
        /// command line into a list of parameters.
        /// </summary>
        /// <param name="args">command line</param>
        /// <param name="ignoreCase">Indicates whether option names should be case sensitive or not.</param>
        /// <returns></returns>
        public static CommandLineArgs Parse(string args, bool ignoreCase) { return new CommandLineArgs(SplitHonoringQuotes(args), ignoreCase); }
        /// <summary>
        /// Creates a new instance of CommandLineArgs from the command line elements where option names are NOT case sensitive.
        /// </summary>
        /// <param name="args">command line elements</param>
        /// <returns></returns>
        public static CommandLineArgs Parse(string[] args) { return new CommandLineArgs(args, ignoreCase: true); }
        /// <summary>
        /// Creates a new instance of CommandLineArgs from the command line elements.
        /// </summary>
        /// <param name="args">command line elements</param>
        /// <param name="ignoreCase">Indicates whether option names should be case sensitive or not.</param>
        /// <returns></returns>
        public static CommandLineArgs Parse(string[] args, bool ignoreCase) { return new CommandLineArgs(args, ignoreCase); }
        /// <summary>
        /// Creates a new instance of CommandLineArgs from the command line elements but allows the user
        /// to retain or re-split the command line arguments according to spaces but honoring quoted sections
        /// as one argument.
        /// </summary>
        /// <param name="args">command line elements</param>
        /// <param name="reparseSpaces">Indicates whether to honor quoted strings as one argument.</param>
        /// <param name="ignoreCase">Indicates whether option names should be case sensitive or not.</param>
        /// <returns></returns>
        public static CommandLineArgs Parse(string[] args, bool reparseSpaces, bool ignoreCase) {
            // Joining with spaces and splitting again lets a quoted value that arrived split
            // across elements become one element again; quotes are removed.
            if (reparseSpaces)
                args = ResplitHonoringQuotes(args);

            return new CommandLineArgs(args, ignoreCase);
        }


        /// <summary>
        /// This string method splits a long string into separate components but recognizes strings encased in quotes
        /// as one string component even though the individual string elements are separated by spaces.  In addition, the
        /// quotes are removed from the returned string elements.
        /// </summary>
        /// <param name="args">command line string</param>
        /// <returns>returns an array of strings stripped of quotes</returns>
        public static string[] SplitHonoringQuotes(string args) {
            // Each match is either a run of characters that are not whitespace or quotes, or a
            // quoted section with the quotes stripped. For example, a "b c" d gives ["a", "b c",
            // "d"]. An empty quoted pair gives an empty element.
            return Regex.Matches(args, @"(?<match>[^\s""]+)|""(?<match>[^""]*)""")
                .Cast<Match>().Select(m => m.Groups["match"].Value).ToArray();
        }

        /// <summary>
        /// This string method splits strings in the given args array into separate components but recognizes substrings encased in quotes
        /// as one string component even though the individual string elements are separated by spaces.  In addition, the
        /// quotes are removed from the returned string elements.  This could be used to convert .Net command line parameters
        /// to a more appropriately splittable parameter set so that quotes can be honored after the CLR has already parsed the
        /// the command line.
        /// </summary>
        /// <param name="args">command line elements</param>
        /// <returns>returns an array of strings stripped of quotes</returns>
        public static string[] ResplitHonoringQuotes(string[] args) { return SplitHonoringQuotes(string.Join(" ", args)); }

        /// <summary>
        /// Instantiates a CommandLineArg object to hold the set of command line arguments passed to an application.
        /// </summary>
        /// <param name="args"></param>
        private CommandLineArgs(string[] args, bool ignoreCase) {
            // The stored original args are the ones after any re-split done by Parse, not the raw
            // process arguments.
            _originalArgs = args;

            // A null array gives empty Params and no options, so HasOption returns false and the
            // getters return null.
            if (args == null) {
                Params = new string[] { };
                _optionsMap = new Dictionary<string, string[]>();
                return;
            }


            // Gather up any parameters that precede the first option
            List<string> paramsList = new List<string>();
            int i = 0;
            // Only leading non-option tokens become Params; any non-option after the first option
            // is treated as an argument of that option.
            while (i < args.Length) {
                if (IsOption(args[i]))
                    break;

                paramsList.Add(args[i]);
                i++;
            }
            Params = paramsList.ToArray();

            // Maps to store options and flags
            Dictionary<string, List<string>> optionsMap = ignoreCase
                ? new Dictionary<string, List<string>>(new CaseInsensitiveStringComparer())
                : new Dictionary<string, List<string>>();

            // Gather up any options and flags
            if (i < args.Length) {
                // Drops only the leading '-' or '/'; "--name" therefore keeps a leading '-' as
                // "-name".
                string cmdName = args[i].Substring(1, args[i].Length - 1);
                optionsMap[cmdName] = new List<string>();
                ++i;

                while (i < args.Length) {
                    if (!IsOption(args[i])) {
                        optionsMap[cmdName].Add(args[i]);
                    } else {
                        cmdName = args[i].Substring(1, args[i].Length - 1);
                        // A repeated option starts a fresh list, so only the last occurrence's
                        // arguments survive.
                        optionsMap[cmdName] = new List<string>();
                    }
                    i++;
                }
            }

            if (ignoreCase) {
                // The working map uses the same comparer, so with ignoreCase, options that differ
                // only by case are one option, and the last occurrence's arguments survive.
                _optionsMap = new Dictionary<string, string[]>(new CaseInsensitiveStringComparer());
            } else {
                _optionsMap = new Dictionary<string, string[]>();
            }

            foreach (var keyVal in optionsMap) {
                _optionsMap.Add(keyVal.Key, keyVal.Value.ToArray());
            }
        }


        /// <summary>
        /// Indicates whether the given string represents an option string or not
        /// </summary>
        private bool IsOption(string s) {
            // A lone "-" or "/" is not an option, so it is treated as a parameter or an option
            // argument.
            return s != null && s.Length > 1 && (s[0] == '-' || s[0] == '/');
        }

        readonly private Dictionary<string, string[]> _optionsMap;
        readonly private string[] _originalArgs;

        /// <summary>
        /// A list of non-option parameters supplied by the user
        /// </summary>
        public string[] Params { get; private set; }
        /// <summary>
        /// Returns an array of the original arguments that were submitted to this class.
        /// </summary>
        public string[] OriginalArgs { get { return _originalArgs; } }

        /// <summary>
        /// This checks whether an option was passed to the application
        /// </summary>
        /// <param name="opt">option to check for</param>
        /// <returns>true if the given option is passed to the application</returns>
        public bool HasOption(string opt) {
            // Follows the map's comparer, so lookup is case-insensitive only when ignoreCase was
            // set.
            return _optionsMap.ContainsKey(opt);
        }

        /// <summary>
        /// This method returns the associated additional string associated with a specific option.
        /// For example: For the command line parameter string "/td test1.txt" the /td is the option
        /// while "test1.txt" is the associated option argument which would be returned by this method if
        /// submitted with "td"
        /// </summary>
        /// <param name="opt">command line option</param>
        /// <returns>argument associated with command line option</returns>
        ///
        /// <remarks>
        /// If no option args are supplied for a given option, null will be returned.
        /// </remarks>
        public string GetOptionArg(string opt) {
            string arg = null;

            if (HasOption(opt)) {
                string[] args = _optionsMap[opt];
                // An option given with no arguments still yields null here, the same as an absent
                // option; use HasOption to tell the two apart.
                if (args.Length > 0)
                    arg = args[0];
            }

            return arg;
        }

        /// <summary>
        /// This method returns an array of strings of the associated additional option arguments given to one given
        /// option.  i.e. for the command line /t t1 t2 t3 the arg_string(from the MyParams) = "t1", the arg_string1 = "t2",
        /// and the arg_string2 is "t3" (if there are exactly three spaces given at command line).
        /// </summary>
        /// <param name="opt">option to retrieve</param>
        /// <returns>string array of option arguments</returns>
        public string[] GetOptionArgs(string opt) {
            // Returns the stored array itself, so changes made by the caller show up in later
            // calls.
            if (HasOption(opt))
                return _optionsMap[opt];

            return null;
        }

        public int ParamsCount { get { return Params.Length; } }
        public int OptionsCount { get { return _optionsMap.Count; } }

        /// <summary>
        /// Returns an iterator of all the valid options that were parsed.
        /// </summary>
        public IEnumerable<string> Options { get { return _optionsMap.Keys; } }

    }

    /// <summary>
    /// A helper class that compares dictionary keys by their lower-case form.  Useful for case-insensitive key lookups.
    /// </summary>
    internal class CaseInsensitiveStringComparer : IEqualityComparer<string>
    {
        private System.Globalization.CultureInfo _cultureInfo;

        public CaseInsensitiveStringComparer(System.Globalization.CultureInfo cultureInfo)
        {
            _cultureInfo = cultureInfo;
        }

        public CaseInsensitiveStringComparer()
            : this(System.Globalization.CultureInfo.InvariantCulture)
        {
        }

        #region IEqualityComparer<string> Members

        public bool Equals(string x, string y)
        {
            if (x == null && y == null)
                return true;
            if (x == null && y != null)
                return false;
            if (x != null && y == null)
                return false;

            // Null equals only null. Comparison is by lower-case form in the given culture, which
            // defaults to the invariant culture.
            return x.ToLower(_cultureInfo) == y.ToLower(_cultureInfo);
        }

        public int GetHashCode(string obj)
        {
            int hashCode = 0;
            if (obj != null)
            {
                // The hash uses the same lowering as Equals so that keys that are equal also hash
                // equally; null hashes to 0.
                hashCode = obj.ToLower(_cultureInfo).GetHashCode();
            }
            return hashCode;
        }

        #endregion
    }
}
