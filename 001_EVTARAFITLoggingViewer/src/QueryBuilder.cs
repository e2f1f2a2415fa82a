/*
 * Rewrites a filter written in a loose syntax into an expression string that can call the static
 * Matches helpers here. TransformQueryString runs three passes in a fixed order. First, property
 * names get the variable prefix. Next, quoted comparisons become Matches, MatchesLoosely or
 * MatchesRegex calls. Last, the remaining C-style operators become words. The first and last
 * passes leave text inside double quotes untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace EVTARA.FIT.Logging.Viewer
{
    /// <summary>
    /// Builds an Expression Evaluator query using a user-friendly query syntax specific to the provided Type.
    /// </summary>
    public static class QueryBuilder
    {
        public static bool Matches(object obj, string wildcard)
        {
            // Case-insensitive wildcard match against the whole ToString text; a null value never
            // matches.
            return obj == null ? false : Wildcard.IsMatch(obj.ToString(), wildcard, RegexOptions.IgnoreCase);
        }

        public static bool MatchesLoosely(object obj, string wildcard)
        {
            // Wraps the pattern in *, so "err" matches any text that contains err, in any case.
            return obj == null ? false : Wildcard.IsMatch(obj.ToString(), "*" + wildcard + "*", RegexOptions.IgnoreCase);
        }

        public static bool MatchesRegex(object obj, string regex)
        {
            // Unlike the wildcard helpers, this match is case-sensitive, because no RegexOptions
            // are passed.
            return obj == null ? false : Regex.IsMatch(obj.ToString(), regex);
        }

        public static IEnumerable<string> GetPropertyNames(this Type t)
        {
            return t.GetProperties(System.Reflection.BindingFlags.FlattenHierarchy | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).Select(p => p.Name);
        }

        public static IEnumerable<string> GetPropertyNames(this object obj)
        {
            return obj == null ? Enumerable.Empty<string>() : GetPropertyNames(obj.GetType());
        }

        public static string PrependProperties(string query, string varName, Type t)
        {
            foreach (string propName in t.GetPropertyNames())
            {
                // The quoted-string alternative comes first, so words inside literals are consumed
                // unchanged. Whole-word, case-insensitive hits become varName.propName with the
                // property's own casing: message ~ "Level" with e becomes e.Message ~ "Level".
                query = Regex.Replace(query, "\"[^\"]*\"|\\b" + propName + "\\b", m => m.Value.StartsWith("\"") ? m.Value : varName + "." + propName, RegexOptions.IgnoreCase);
            }

            return query;
        }

        public static string ReplaceEqualsWithMatch(string query)
        {
            return ReplaceEqualsWithMatch(query, false);
        }

        public static string ReplaceEqualsWithMatch(string query, bool asRegex)
        {
            // Only comparisons whose right side is a double-quoted literal are rewritten; the
            // optional dotted prefix lets e.Level be taken whole.
            if (asRegex)
                query = Regex.Replace(query, @"(\w*\.)*\w+\s*(!=|==|=|~|!~)\s*\""[^\""]*\""", ReplEQMatchEvalAsRegex);
            else
                query = Regex.Replace(query, @"(\w*\.)*\w+\s*(!=|==|=|~|!~)\s*\""[^\""]*\""", ReplEQMatchEval);

            return query;
        }

        private static string ReplEQMatchEval(Match match)
        {
            string op = match.Groups[2].Value;
            bool negate = op == "!=" || op == "!~";
            // Cuts the operator out of the match and puts a comma in its place, keeping the text
            // on both sides. For example, e.Level == "ERROR" gives Matches(e.Level , "ERROR"), and
            // with != it gives (not Matches(e.Level , "ERROR")).
            string matchVal = match.Value.Substring(0, match.Groups[2].Index - match.Index) + "," + match.Value.Substring(match.Groups[2].Index - match.Index + op.Length);
            // ~ and !~ select substring matching, while =, == and != match the whole value.
            string loosely = op.Contains("~") ? "Loosely" : "";
            string result = "Matches" + loosely + "(" + matchVal + ")";
            if (negate)
                result = "(not " + result + ")";
            return result;
        }

        private static string ReplEQMatchEvalAsRegex(Match match)
        {
            string op = match.Groups[2].Value;
            bool negate = op == "!=" || op == "!~";
            string matchVal = match.Value.Substring(0, match.Groups[2].Index - match.Index) + "," + match.Value.Substring(match.Groups[2].Index - match.Index + op.Length);
            string result = "MatchesRegex(" + matchVal + ")";
            if (negate)
                result = "(not " + result + ")";
            return result;
        }

        public static string ReplaceOperators(string query)
        {
            // Quoted literals are matched first and returned as is. != is listed before !, so it
            // becomes <> rather than not =, and == is matched but left unchanged.
            query = Regex.Replace(query, @"(""[^""]*""|==|&&|\|\||!=|!)", ReplOpsMatchEval);
            return query;
        }

        private static string ReplOpsMatchEval(Match match)
        {
            switch (match.Value)
            {
                case "&&":
                    return "and";
                case "||":
                    return "or";
                case "!=":
                    return "<>";
                case "!":
                    return "not ";
                default:
                    return match.Value;
            }
        }

        public static string TransformQueryString(string query, string varName, Type t)
        {
            return TransformQueryString(query, varName, t, false);
        }

        public static string TransformQueryString(string query, string varName, Type t, bool asRegex)
        {
            // Prefixing comes first so the comparison pattern sees the full e.Name operand.
            // Comparisons must be rewritten before ReplaceOperators turns != into <>, which that
            // pattern would no longer recognise.
            query = PrependProperties(query, varName, t);
            query = ReplaceEqualsWithMatch(query, asRegex);
            query = ReplaceOperators(query);
            return query;
        }
    }
}
