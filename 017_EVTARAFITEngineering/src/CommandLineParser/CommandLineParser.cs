using System.Text.RegularExpressions;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CommandLineParser
{
    /// <summary>
    /// This class is responsible for parsing the command line into a very simple dictionary.
    /// </summary>
    /// <example>
    /// Example command string from test harness:
    /// C:\Projects\KillerCode&gt;source -input AudioPlaylist.json -out output.json -formatted</example>
    /// <remarks>
    /// Most of the time you will be using this class through the CommandLineProcessor. The
    /// idea behind this code was that a programmer should not completely change the way they
    /// handle parameters from the command line simply because they want to handle various parameters
    /// in a more "standard" manner than a string[] call allows. This means that default parameters 
    /// typically found from the command line are supported. Parameters are a series of strings containing 
    /// no spaces or intervening double quotes and are separated by whitespace. 
    ///
    /// Full parameters are indicated with a leading "-" or a leading "/". Curiously,
    /// File paths can also look like options because they can lead in with a "/" on OSX
    /// or linux. Values are plain strings with or without leading/trailing" double quotes.
    ///
    /// For example:
    ///                        |- An option, with one argument "x".
    ///                        V
    /// Example 1: prog.exe -t x
    /// Example 2: prog.exe -t x -quiet
    ///                         ^--- An option with no arguments.
    /// Example 3: prog.exe /t x
    /// Example 4: prog.exe "/foo/bar/baz" -u:user
    /// Example 5: prog.exe /foo/bar/baz /u=user
    /// Example 6: prog.exe -n First /n Last
    /// Example 7: prog.exe -files file1.txt file2.txt -debug
    /// </remarks>
    public class CommandLineArgs
    {
        /// <summary>
        /// Parse args contained in a single string, with whitespace separating values and with
        /// pairs of double quotes around values that are to be kept together (for example file paths).
        /// </summary>
        /// <param name="args">Args passed in through a single string (note: this is not "argv"
        /// run through "ToString()").</param>
        /// <param name="ignoreCase">True to make all the keys ignore case.</param>
        /// <returns>An instance of CommandLineArgs, with the values parsed.</returns>
        public static CommandLineArgs Parse(string args, bool ignoreCase) // MS Speak
        {
            // Quoted groups keep their spaces and lose the quotes before option parsing.
            return new CommandLineArgs(CommandLineArgs.SplitHonoringQuotes(args), ignoreCase);
        }

        /// <summary>
        /// Parse C-Style args. Keys are case insensitive.
        /// </summary>
        /// <param name="args">Args as passed into the Main(string[] arg) function.</param>
        /// <returns>An instance of CommandLineArgs, with the values parsed.</returns>
        public static CommandLineArgs Parse(string[] args)
        {
            return new CommandLineArgs(args, true);
        }

        /// <summary>
        /// Parse C-Style args.
        /// </summary>
        /// <param name="args">Args as passed into the Main(string[] arg) function.</param>
        /// <param name="ignoreCase">True to make all the keys ignore case.</param>
        /// <returns>An instance of CommandLineArgs, with the values parsed.</returns>
        public static CommandLineArgs Parse(string[] args, bool ignoreCase)
        {
            return new CommandLineArgs(args, ignoreCase);
        }

        /// <summary>
        /// Parse C-Style args.
        /// </summary>
        /// <param name="args">Args as passed into the Main(string[] arg) function.</param>
        /// <param name="reparseSpaces">True to reparse each option value that contains spaces
        /// using regex, to catch values withen double quotes that may have been split on exec().
        /// On Linux for example, double quotes can result in args being split.</param>
        /// <param name="ignoreCase">True to make all the keys ignore case.</param>
        /// <returns>An instance of CommandLineArgs, with the values parsed.</returns>
        /// <remarks>
        /// Example:
        /// mono prog.exe -p "C:\Program Files\Path"
        /// If you pass the option values containing spaces to regex, 
        /// then the resulting array can be parsed correctly.
        /// </remarks>
        public static CommandLineArgs Parse(string[] args, bool reparseSpaces, bool ignoreCase)
        {
            // Handle that muchos annoying case where on linut/mac args that contain
            // quotes get massacred into bits a peaces. Pop them together and rerun
            // through regex, which is designed to do this correctly.
            if (reparseSpaces == true)
            {
                // Joining with single spaces and resplitting merges quoted pieces. It also
                // collapses runs of whitespace inside quotes.
                args = ResplitHonoringQuotes(args);
            }

            return new CommandLineArgs(args, ignoreCase);
        }

        /// <summary>
        /// Reparse string args with spaces and double quotes honored. Use on non-windows operating
        /// systems since most of them split args before actual exec() call. Example mono prog.exe cmd "foo bar".
        /// </summary>
        /// <param name="args">Args from Main(string[] args).</param>
        /// <returns>Reparsed version of args honoring double quotes.</returns>
        public static string[] SplitHonoringQuotes(string args)
        {
            // This regar splits argument string on spaces to get the args into an array
            // that CommandLineArgs can deal with, while honoring double quotes.
            string regex = @"(?<match>[^\s""]+)|""(?<match>[^""]*)""";
            var matches = Regex.Matches(args, regex).Cast<Match>();
            return matches.Select(m => m.Groups["match"].Value).ToArray();
        }

        /// <summary>
        /// Reparse Main(string[] args) use in cases where the underlying osystem splits args, which results
        /// in parsing error because of incorrect pairing of quotes.
        /// </summary>
        /// <param name="args">Original args from Main(string[] args).</param>
        /// <returns>Reparsed version of args honoring double quotes.</returns>
        public static string[] ResplitHonoringQuotes(string[] args)
        {
            return SplitHonoringQuotes(String.Join(" ", args));
        }

        // Only constructable from this class and helper methods.
        CommandLineArgs(String[] args, bool ignoreCase)
        {
            _originalArgs = args;

            // A null args gives no params and no options. OriginalArgs stays null.
            if (args == null)
            {
                this.Params = new string[] { };
                _optionsMap = new Dictionary<string, string[]>();
                return;
            }

            // Split args into parameters and options. A parameter is a string without a
            // leading option prefix.
            List<String> paramsList = new List<String>();
            int optionsStart = 0;
            // Params are only the args before the first option. Bare values after an option become
            // that option's values instead. For example, "x -t y z" gives Params ["x"] and t =
            // ["y", "z"].
            for (optionsStart = 0; optionsStart < args.Length; optionsStart++)
            {
                if (IsOption(args[optionsStart]) == true)
                {
                    break;
                }
                paramsList.Add(args[optionsStart]);
            }

            Params = paramsList.ToArray();

            //Remaining args are option flags and values
            Dictionary<string, List<string>> optMap =
                new Dictionary<string, List<string>>();

            if (optionsStart < args.Length)
            {
                // Strips only the single prefix character, so "--x" yields the key "-x". "-u:user"
                // keeps the whole "u:user" as the key.
                string optionKey = args[optionsStart].Substring(1, args[optionsStart].Length - 1);
                optMap[optionKey] = new List<string>();
                optionsStart++;

                for (; optionsStart < args.Length; optionsStart++)
                {
                    if (IsOption(args[optionsStart]) == false)
                    {
                        optMap[optionKey].Add(args[optionsStart]);
                    } // if not option
                    else
                    {
                        optionKey = args[optionsStart].Substring(1, args[optionsStart].Length - 1);
                        // A repeated option replaces its earlier values. In "-n First /n Last", n
                        // ends up as ["Last"].
                        optMap[optionKey] = new List<string>();
                    }
                }
            } // if options
            // Transform options from a dictionary of lists into a dictionary of arrays.

            if (ignoreCase)
            {
                // With ignoreCase, keys differing only in case collide. The later one then
                // replaces the earlier, as a repeated option does, for "-a x -A y".
                _optionsMap =
                    new Dictionary<string, string[]>(new CaseInsensitiveStringComparer());
            }
            else
            {
                _optionsMap =
                    new Dictionary<string, string[]>();
            }
            foreach (KeyValuePair<string, List<string>> kv in optMap)
            {
                _optionsMap[kv.Key] = kv.Value.ToArray();
            }
        }

        /// <summary>
        /// A lone "-" or "/" counts as a value. Any longer arg starting with "/", such as a Unix
        /// path, counts as an option.
        /// </summary>
        private bool IsOption(string s)
        {
            // An additional check for if a Param contains "/" can see if peramiter is path or not. 
            return  // null or too short to have a prefix.
                s != null &&
                s.Length > 1 &&
                // i.e. - or /
                (s[0] == '-' || s[0] == '/');
        }

        /// <summary>
        /// All options are stored in a dictionary keyed by the option name, assigned to an array of values.
        /// </summary>
        private Dictionary<string, string[]> _optionsMap;
        // Original array of all args from main function.
        private string[] _originalArgs;

        /// <summary>
        /// Returns the arguments that where originally passed. This property was added at the request of a
        /// consumer of CommandLineParser for use for custom functions.
        /// </summary>
        public string[] OriginalArgs
        {
            get { return _originalArgs; }
        }

        /// <summary>
        /// The command line parameters without a prefix, in the order they are to be found.
        /// If args is empty, Params.Length will be 0.
        /// </summary>
        public string[] Params
        {
            get;
            private // Only settable from within this instance, so not "public set".
            set;
        }

        /// <summary>
        /// Check for the presence of an option, for example
        /// 
        /// program.exe -opt val1 val2 -opt2 -debug
        /// 
        /// HasOption("opt") would be true, as would be HasOption("debug").
        /// </summary>
        /// <param name="opt">The option to look for.</param>
        /// <returns>True if option exists, false otherwise.</returns>
        public bool HasOption(string opt)
        {
            return _optionsMap.ContainsKey(opt);
        }

        /// <summary>
        /// Get an option by name without the dash character.
        /// For example, GetOptionArg("foo") would get the first
        /// value in the args list for -foo. If there are multiple
        /// values associated with the option, the first one is returned.
        /// </summary>
        /// <param name="opt">The option to look for.</param>
        /// <returns>Returns null if option has no arguments, or
        /// option does not exist in the command line args. Otherwise
        /// the first value is returned.</returns>
        public string GetOptionArg(string opt)
        {
            string result = null;

            if (HasOption(opt))
            {
                string[] optionArgs = _optionsMap[opt];

                if (optionArgs.Length > 0)
                {
                    result = optionArgs[0];
                }
            }

            return result;
        }

        /// <summary>
        /// Return all args associated with an option.
        /// </summary>
        /// <param name="opt">The option to look for.</param>
        /// <returns>An array containing the option values, or null if the option does not exist.</returns>
        public string[] GetOptionArgs(string opt)
        {
            if (HasOption(opt))
            {
                return _optionsMap[opt];
            }
            return null;
        }

        /// <summary>
        /// Determine how many non-argument arguments were parsed in the Parse function.
        /// </summary>
        public int ParamsCount
        {
            get
            {
                return Params.Length;
            }
        }

        /// <summary>
        /// Determine how many argument arguments were parsed in the Parse function.
        /// </summary>
        public int OptionsCount
        {
            get
            {
                return _optionsMap.Count;
            }
        }

        /// <summary>
        /// Returns a list of options. For example,
        /// foo -bar val1 val2 /Baz val3 val4 -Test 
        /// would result in ["bar", "Baz", "Test"].
        /// </summary>
        public IEnumerable<String> Options
        {
            get
            {
                return _optionsMap.Keys;
            }
        }

    }

    /// <summary>
    /// Compares strings by lowercasing them with the given culture. The default is the invariant
    /// culture.
    /// </summary>
    class CaseInsensitiveStringComparer : IEqualityComparer<string>
    {
        private CultureInfo _cultureInfo;

        public CaseInsensitiveStringComparer(CultureInfo cultureInfo)
        {
            _cultureInfo = cultureInfo;
        }

        public CaseInsensitiveStringComparer()
            : this(CultureInfo.InvariantCulture)
        {
        }

        #region IEqualityComparer<string> Members

        /// <summary>
        /// From IEqualityComparer - Returns case insensitive equality among strings.
        /// </summary>
        public bool Equals(string x, string y)
        {
            if (x == null && y == null)
                return true;
            if (x == null && y != null)
                return false;
            if (x != null && y == null)
                return false;
            return (x.ToLower(_cultureInfo) == y.ToLower(_cultureInfo));
        }

        /// <summary>
        /// From IEqualityComparer - returns hash code of lower cased string key.
        /// </summary>
        public int GetHashCode(string obj)
        {
            // A null string hashes to 0, which is consistent with Equals treating two nulls as
            // equal.
            int returnHashCode = 0;
            if (obj != null)
                returnHashCode = obj.ToLower(_cultureInfo).GetHashCode();
            return returnHashCode;
        }

        #endregion
    }

}
