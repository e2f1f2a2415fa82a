/*
 * Splits a command line into leading positional parameters and named options, where each option
 * collects the values that follow it. A raw string, or an array that is rejoined, is split with a
 * regex that keeps quoted text together. The private constructor then scans the tokens once:
 * tokens before the first option become Params, and later tokens attach to the most recent option.
 * The options are gathered as lists, then frozen into arrays using the same case rule, which
 * HasOption and the getters rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CommandLineParser
{
    public class CommandLineArgs
    {
        public static CommandLineArgs Parse(string args, bool ignoreCase)
        {
            return new CommandLineArgs(SplitHonoringQuotes(args), ignoreCase);
        }

        public static CommandLineArgs Parse(string[] args)
        {
            return new CommandLineArgs(args, true);
        }

        public static CommandLineArgs Parse(string[] args, bool ignoreCase)
        {
            return new CommandLineArgs(args, ignoreCase);
        }

        /// <summary>
        /// Joining with spaces and splitting again merges quoted values that arrived as separate
        /// elements. For example, the elements -o, "My and Dir" become -o and My Dir. Unquoted
        /// elements that contain spaces are split apart.
        /// </summary>
        public static CommandLineArgs Parse(string[] args, bool reparseSpaces, bool ignoreCase)
        {
            if (reparseSpaces)
                args = ResplitHonoringQuotes(args);
            return new CommandLineArgs(args, ignoreCase);
        }

        /// <summary>
        /// Each match is either a run with no whitespace or quotes, or a quoted span whose quotes
        /// are dropped. So run -o "C:\My Dir" yields run, -o and C:\My Dir, and "" yields one empty
        /// token.
        /// </summary>
        public static string[] SplitHonoringQuotes(string args)
        {
            return (
                    from Match m in
                        Regex.Matches(args, "(?<match>[^\\s\"]+)|\"(?<match>[^\"]*)\"") // For Console: (?<match>[^\s\"]+)|\"(?<match>[^\"]*)\"
                    select m.Groups["match"].Value).ToArray();
        }

        public static string[] ResplitHonoringQuotes(string[] args)
        {
            return SplitHonoringQuotes(String.Join(" ", args));
        }

        private readonly Dictionary<string, string[]> _optionsMap;
        private CommandLineArgs(string[] args, bool ignoreCase)
        {
            // Holds the array actually parsed, which is the resplit one after reparsing, and may
            // be null.
            _originalArgs = args;
            if (args == null)
            {
                Params = new string[0];
                _optionsMap = new Dictionary<string, string[]>();
                return;
            }

            List<string> paramsList = new List<string>();
            int argCounter = 0;
            // Scanning stops at the first option, so tokens after any option never become Params.
            for (; argCounter < args.Length; argCounter++)
            {
                if (IsOption(args[argCounter]))
                    break; //options start here
                paramsList.Add(args[argCounter]);
            }

            Params = paramsList.ToArray();
            Dictionary<string, List<string>> tmpOptionsMap = ignoreCase
                ? new Dictionary<string, List<string>>(new CaseInsensitiveStringComparer())
                : new Dictionary<string, List<string>>();
            if (argCounter < args.Length)
            {
                // The key is the token without its leading - or /.
                string key = args[argCounter].Substring(1, args[argCounter].Length - 1);
                tmpOptionsMap[key] = new List<string>();
                argCounter++;
                for (; argCounter < args.Length; argCounter++)
                {
                    if (!IsOption(args[argCounter]))
                    {
                        tmpOptionsMap[key].Add(args[argCounter]);
                    }
                    else
                    {
                        key = args[argCounter].Substring(1, args[argCounter].Length - 1);
                        // A repeated option replaces its earlier list, so only the last
                        // occurrence's values survive: -o a -o b gives o with [b]. With
                        // ignoreCase, -O and -o count as the same key here.
                        tmpOptionsMap[key] = new List<string>();
                    }
                }
            }

            // The final map uses the same comparer choice as the temporary one, so lookups follow
            // the ignoreCase value given to Parse.
            if (ignoreCase)
                _optionsMap = new Dictionary<string, string[]>(new CaseInsensitiveStringComparer());
            else
                _optionsMap = new Dictionary<string, string[]>();

            foreach (var pair in tmpOptionsMap)
                _optionsMap.Add(pair.Key, pair.Value.ToArray());
        }

        private bool IsOption(string s)
        {
            // A lone - or / counts as a value, but any longer token starting with either, such as
            // -5 or /tmp, starts an option.
            return (s != null && s.Length > 1 && (s[0] == '-' || s[0] == '/') );
        }

        public string[] Params { get; private set; }
        private readonly string[] _originalArgs;
        public string[] OriginalArgs { get { return _originalArgs; } }

        public bool HasOption(string opt)
        {
            return _optionsMap.ContainsKey(opt);
        }

        /// <summary>
        /// Returns null both when the option is absent and when it has no values.
        /// </summary>
        public string GetOptionArg(string opt)
        {
            string ret = null;
            if (HasOption(opt))
            {
                string[] args = _optionsMap[opt];
                if (args.Length > 0)
                    ret = args[0];
            }

            return ret;
        }

        /// <summary>
        /// An absent option gives null, while a present option with no values gives an empty array.
        /// </summary>
        public string[] GetOptionArgs(string opt)
        {
            if (HasOption(opt))
                return _optionsMap[opt];
            else
                return null;
        }

        public int ParamsCount
        {
            get { return Params.Length; }
        }

        public int OptionsCount
        {
            get { return _optionsMap.Count; }
        }

        public IEnumerable<string> Options
        {
            get { return _optionsMap.Keys; }
        }
    }
}
