/*
 * Turns a filter typed by the user into an expression string over a logging event bound to the
 * name e, by passing it to QueryBuilder together with the public properties of LoggingEventVM. A
 * blank or whitespace-only filter becomes the literal true, so every event passes. For example,
 * Level == "ERROR" comes back as Matches(e.Level , "ERROR").
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace EVTARA.FIT.Logging.Viewer
{
    public static class LoggingEventQueryBuilder
    {
        private static Dictionary<string, string> _ReplPropMap;

        static LoggingEventQueryBuilder()
        {
            _ReplPropMap = new Dictionary<string, string>();
            _ReplPropMap.Add("File", "LocationInformation.FileName");
            _ReplPropMap.Add("Type", "LocationInformation.ClassName");
            _ReplPropMap.Add("Method", "LocationInformation.MethodName");
            _ReplPropMap.Add("Line", "LocationInformation.LineNumber");
            _ReplPropMap.Add("Message", "RenderedMessage");
            _ReplPropMap.Add("Logger", "LoggerName");
            _ReplPropMap.Add("Thread", "ThreadName");
            _ReplPropMap.Add("Time", "TimeStamp");
        }

        public static string TransformQueryString(string query)
        {
            return TransformQueryString(query, false);
        }

        /// <summary>
        /// With useRegex true, quoted comparisons become MatchesRegex calls instead of wildcard
        /// Matches or MatchesLoosely calls.
        /// </summary>
        public static string TransformQueryString(string query, bool useRegex)
        {
            if (string.IsNullOrWhiteSpace(query))
                return "true";

            return QueryBuilder.TransformQueryString(query, "e", typeof(LoggingEventVM), useRegex);
        }

        private static string ReplPropMatchEval(Match m, string repl)
        {
            return m.Groups["match"].Success ? repl : m.Value;
        }
    }
}
