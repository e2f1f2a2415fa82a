/*
 * Runs adb logcat child processes and turns each line of their output into a log4net LoggingEvent,
 * raised through LoggingEventReceived; it also reads saved log files into event lists. Start
 * clears the device log, then launches one process filtered to the chosen tag and, optionally, two
 * more for System.out and for System.err/AndroidRuntime, each wired to its own output handler. Tag
 * lines go through ParseCSV, which splits on commas or pipes while honouring quotes and maps ten
 * or more fields onto event data; the other two streams become plain Info or Error events. Stop
 * and the finalizer end the processes, the finalizer by the process ids kept alongside them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using log4net.Core;
using log4net.Util;
using System.Text.RegularExpressions;

namespace EVTARA.FIT.Logging.Viewer
{
    public class ADBLogCatAdapter
    {
        Process _adbProcess;
        /// <summary>
        /// Process ids are copied out so the finalizer can kill by id instead of using the Process
        /// objects; zero means no process, and Stop resets all three to zero.
        /// </summary>
        int _adbProcID;

        Process _adbProcess2;
        int _adbProcID2;

        Process _adbProcess3;
        int _adbProcID3;

        static readonly Regex _CommaSplitRegex = new Regex("(?<match>,)|\"[^\"]*\"");
        /// <summary>
        /// Matches each character that is not a word character, '.', '-' or '$'; SanitizeTag
        /// deletes these so the tag cannot put spaces or other text into the adb arguments.
        /// </summary>
        static readonly Regex _UnsafeTagCharsRegex = new Regex(@"[^\w\.\-\$]");
        /// <summary>
        /// Base date for hexadecimal millisecond timestamps; its Kind is Unspecified, so the later
        /// ToLocalTime treats the result as UTC.
        /// </summary>
        static DateTime Min = new DateTime(1970, 1, 1);

        /// <summary>
        /// This is the event that this adapter uses to broadcast that a new logging event has arrived.
        /// </summary>
        public event Action<LoggingEvent> LoggingEventReceived;

        public ADBLogCatAdapter()
        {
        }

        public void Start(string logCatTag, bool includeStdin)
        {
            // Only the main tag process is checked; a second call does nothing until it has exited
            // or Stop has run.
            if (_adbProcess != null && !_adbProcess.HasExited)
            {
                return;
            }

            // clear old data
            ProcessStartInfo pi = new ProcessStartInfo("adb", "logcat -c");
            pi.CreateNoWindow = true;
            pi.UseShellExecute = false;
            // "logcat -c" clears the device's log buffer, so only lines written after Start are
            // read; the wait is capped at one second and its result is not checked.
            Process.Start(pi).WaitForExit(1000);

            // start it up
            Process p = new Process();
            p.StartInfo.FileName = "adb";
            // "-v raw" prints only the message text of each entry; "tag:*" lets every priority of
            // the tag through while "*:S" silences all other tags.
            p.StartInfo.Arguments = string.Format("logcat -v raw {0}:* *:S", SanitizeTag(logCatTag));
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.CreateNoWindow = true;
            p.OutputDataReceived += adbProcess_OutputDataReceived;
            p.Start();
            // Asynchronous reading raises the handlers on thread-pool threads, not the UI thread,
            // so LoggingEventReceived subscribers must marshal to the UI themselves.
            p.BeginOutputReadLine();

            // save away for later discarding
            if (_adbProcess != null)
            {
                try
                {
                    // The guard above returned if this process was still running, so here it is
                    // exited and Dispose only releases its handle.
                    _adbProcess.Dispose();
                }
                catch
                {
                    // do nothing
                }
            }
            _adbProcess = p;
            _adbProcID = _adbProcess.Id;

            if (includeStdin)
            {
                // start it up
                p = new Process();
                p.StartInfo.FileName = "adb";
                // System.out at all priorities; its lines become Info events without parsing.
                p.StartInfo.Arguments = string.Format("logcat -v raw {0}:* *:S", "System.out");
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.CreateNoWindow = true;
                p.OutputDataReceived += stdin_OutputDataReceived;
                p.Start();
                p.BeginOutputReadLine();

                // save away for later discarding
                if (_adbProcess2 != null)
                {
                    try
                    {
                        _adbProcess2.Dispose();
                    }
                    catch
                    {
                        // do nothing
                    }
                }
                _adbProcess2 = p;
                _adbProcID2 = p.Id;

                // start it up
                p = new Process();
                p.StartInfo.FileName = "adb";
                // System.err at all priorities plus AndroidRuntime at warning and above, all other
                // tags silenced; these lines become Error events.
                p.StartInfo.Arguments = string.Format("logcat -v raw {0}:* {1}:W *:S", "System.err", "AndroidRuntime");
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.CreateNoWindow = true;
                p.OutputDataReceived += stderr_OutputDataReceived;
                p.Start();
                p.BeginOutputReadLine();

                // save away for later discarding
                if (_adbProcess3 != null)
                {
                    try
                    {
                        _adbProcess3.Dispose();
                    }
                    catch
                    {
                        // do nothing
                    }
                }
                _adbProcess3 = p;
                _adbProcID3 = p.Id;
            }
        }

        private static string SanitizeTag(string tag)
        {
            // Example: "My Tag!" becomes "MyTag"; null is returned unchanged.
            if (tag == null)
                return tag;

            return _UnsafeTagCharsRegex.Replace(tag, "");
        }

        public void Stop()
        {
            // Each call kills, waits for and disposes one process through the ref overload, which
            // also nulls the field.
            Stop(ref _adbProcess);
            Stop(ref _adbProcess2);
            Stop(ref _adbProcess3);
            // Zeroed ids make the finalizer's TryKill skip these slots.
            _adbProcID = 0;
            _adbProcID2 = 0;
            _adbProcID3 = 0;
        }

        /// <summary>
        /// Kills a still-running process and waits up to one second; the handle is disposed only if
        /// the process has exited by then, but the caller's field is set to null either way. Errors
        /// from Kill or Dispose are swallowed.
        /// </summary>
        private void Stop(ref Process p)
        {
            if (p == null)
                return;

            if (!p.HasExited)
            {
                try
                {
                    p.Kill();
                    p.WaitForExit(1000);
                }
                catch
                {
                }
            }

            if (p.HasExited)
            {
                try
                {
                    p.Dispose();
                }
                catch
                {
                }
            }

            p = null;
        }

        private void stdin_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Data is null when the stream ends and blank lines carry nothing, so both are
            // dropped, as is every line while nobody is subscribed.
            if (LoggingEventReceived == null || string.IsNullOrWhiteSpace(e.Data))
            {
                return;
            }

            LoggingEventData d = new LoggingEventData();
            d.LocationInfo = new LocationInfo("System", "out", "", "");
            d.Level = Level.Info;
            d.LoggerName = "System.out";
            d.Message = e.Data;
            d.ThreadName = "";

            LoggingEventReceived(new LoggingEvent(d));
        }

        private void stderr_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (LoggingEventReceived == null || string.IsNullOrWhiteSpace(e.Data))
            {
                return;
            }

            LoggingEventData d = new LoggingEventData();
            // Same as the stdout handler but with the Error level and the System.err logger name.
            d.LocationInfo = new LocationInfo("System", "err", "", "");
            d.Level = Level.Error;
            d.LoggerName = "System.err";
            d.Message = e.Data;
            d.ThreadName = "";

            LoggingEventReceived(new LoggingEvent(d));
        }

        private void adbProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (LoggingEventReceived == null || string.IsNullOrWhiteSpace(e.Data))
                return;

            LoggingEventData des;
            // Lines that do not split into at least ten fields are dropped without notice.
            if (ParseCSV(e.Data, out des))
                LoggingEventReceived(new LoggingEvent(des));
        }

        /// <summary>
        /// Returns false when the record has fewer than ten fields. Field order: 0 timestamp, 1
        /// level, 2 message, 3 to 6 class, method, file and line, 7 exception text, 8 logger, 9
        /// thread, and an optional 10 equal to IsFirstLoggingEvent (trimmed, any case), which sets
        /// that property to true. Fields 2, 3 and 7 lose one pair of surrounding quotes.
        /// </summary>
        private static bool ParseCSV(string csv, out LoggingEventData data)
        {
            // The verbatim string is the literal backslash-u-000D text, not a control character;
            // each occurrence becomes Environment.NewLine before splitting.
            csv = csv.Replace(@"\u000D", Environment.NewLine);

            data = new LoggingEventData();
            char delim= ',';

            // A record starting with "0x" uses '|' as delimiter; ParseTimeStamp reads the same
            // prefix as a binary DateTime.
            if(csv.Length>1 && csv[0]=='0'&& csv[1]=='x')
            {
                delim= '|';
            }


            var fields = SplitHonoringQuotes(csv, delim);
            if (fields.Count < 10)
                return false;
            data.Properties = new PropertiesDictionary();
            data.TimeStamp = ParseTimeStamp(fields[0]);
            data.Level = ParseLevelString(fields[1]);
            data.Message = TrimDoubleQuotes(fields[2]);
            data.LocationInfo = new LocationInfo(
                TrimDoubleQuotes(fields[3]), fields[4], fields[5], fields[6]);
            data.ExceptionString = TrimDoubleQuotes(fields[7]);
            data.LoggerName = fields[8];
            data.ThreadName = fields[9];

            if ((fields.Count > 10) && fields[10].Trim().Equals("IsFirstLoggingEvent", StringComparison.InvariantCultureIgnoreCase))
            {
               data.Properties["IsFirstLoggingEvent"] = true;
            }
            return true;
        }

        /// <summary>
        /// Delimiter positions outside quotes are collected between the sentinels -1 and the
        /// length, and the text between each neighbouring pair becomes a field, quotes kept.
        /// Example: a,"b,c",,d gives a, "b,c", an empty field and d. Empty input gives one empty
        /// field; a trailing delimiter adds an empty last field.
        /// </summary>
        public static IList<string> SplitHonoringQuotes(string csv, char delim = ',')
        {
            var quote = false;
            List<int> partitions = new List<int>();
            partitions.Add(-1);
            for (var current = 0; current < csv.Length; current += 1)
            {
                // Each double quote flips the state; a doubled "" flips twice and leaves it
                // unchanged.
                if (csv[current] == '"')
                    quote = !quote;
                if (!quote)
                {
                    if (csv[current] == delim)
                        partitions.Add(current);
                }
            }
            partitions.Add(csv.Length);
            var final = new List<string>();
            for (var i = 0; i < partitions.Count - 1; ++i)
            {
                int start = partitions[i] + 1;
                int finish = partitions[i + 1] - 1;
                if (finish >= start)
                {
                    final.Add(csv.Substring(start, finish - start + 1));
                }
                else
                {
                    final.Add("");
                }
            }
            return final;
        }

        /// <summary>
        /// Case-insensitive; FINETRACE maps to Finest, and null or any unknown text falls back to
        /// Debug.
        /// </summary>
        private static Level ParseLevelString(string level)
        {
            if (level != null)
            {
                switch (level.ToUpperInvariant())
                {
                    case "FINETRACE":
                        return Level.Finest;
                    case "TRACE":
                        return Level.Trace;
                    case "DEBUG":
                        return Level.Debug;
                    case "INFO":
                        return Level.Info;
                    case "WARN":
                        return Level.Warn;
                    case "ERROR":
                        return Level.Error;
                    case "FATAL":
                        return Level.Fatal;
                }
            }
            return Level.Debug;
        }

        /// <summary>
        /// With a "0x" prefix the rest is hex for DateTime.FromBinary. Otherwise the whole string
        /// is hex milliseconds since 1970: "3E8" is 1000 ms, times 10000 gives 10,000,000 ticks,
        /// one second past Min, then converted to local time. A failed parse leaves 0 in either
        /// branch.
        /// </summary>
        private static DateTime ParseTimeStamp(string longStringValue)
        {
            if (longStringValue != null && longStringValue.Length > 1 && longStringValue[0]=='0' && longStringValue[1]=='x')
            {
                long bin = 0;
                long.TryParse(longStringValue.Substring(2), System.Globalization.NumberStyles.HexNumber,System.Globalization.CultureInfo.InvariantCulture, out bin);
                return DateTime.FromBinary(bin);
            }
            else
            {
                long timestampMilliseconds = 0;
                long.TryParse(longStringValue, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out timestampMilliseconds);

                return new DateTime(ADBLogCatAdapter.Min.Ticks + (timestampMilliseconds * 10000)).ToLocalTime();
            }
        }

        /// <summary>
        /// Strips one outer pair only when the value starts and ends with a quote: "abc" in quotes
        /// gives abc, two quotes alone give an empty string, and blank text or a lone leading quote
        /// is returned as is.
        /// </summary>
        private static string TrimDoubleQuotes(string s)
        {
            if (!string.IsNullOrWhiteSpace(s) && s.Length > 1 && s[0] == '"' && s[s.Length - 1] == '"')
            {
                if (s.Length > 2)
                {
                    s = s.Substring(1, s.Length - 2);
                }
                else
                {
                    s = string.Empty;
                }
            }
            return s;
        }

        private static string ReformatException(string s)
        {
            if (s == null)
            {
                return s;
            }
            s = s.Replace(@"\u03B7", Environment.NewLine);
            return ADBLogCatAdapter.TrimDoubleQuotes(s);
        }

        /// <summary>
        /// Fallback for when Stop was never called; it works only from the saved ids.
        /// </summary>
        ~ADBLogCatAdapter()
        {
            TryKill(_adbProcID);
            TryKill(_adbProcID2);
            TryKill(_adbProcID3);
        }

        /// <summary>
        /// Zero ids are skipped; GetProcessById throws once no such process exists, and that and
        /// any Kill error are swallowed.
        /// </summary>
        void TryKill(int procID)
        {
            if (procID == 0)
                return;

            try
            {
                Process p = Process.GetProcessById(procID);
                if (p != null && !p.HasExited)
                    p.Kill();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Read in a log file.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="logEvents"></param>
        /// <returns></returns>
        public static bool OpenLogFile(string filePath, out IList<LoggingEvent> logEvents)
        {
            // If an exception stops reading partway, the list keeps the events added before it and
            // the method returns false.
            logEvents = new List<LoggingEvent>();

            try
            {
                byte[] rawBytes = null;
                // Only a ".gzip" extension, in any case, sends the stream through
                // MiscUtils.Decompress; other files are read as they are.
                if (System.IO.Path.GetExtension(filePath).Equals(".gzip", StringComparison.InvariantCultureIgnoreCase))
                {
                    using (System.IO.FileStream f = System.IO.File.OpenRead(filePath))
                    {
                        rawBytes = EVTARA.FIT.DotNetCommons.MiscUtils.Decompress(f).ToArray();
                    }
                }
                else
                {
                    rawBytes = System.IO.File.ReadAllBytes(filePath);
                }

                // Every byte is bitwise inverted before UTF-8 decoding, so the file holds the
                // complement of the text; inverting twice restores it.
                for (int i = 0; i < rawBytes.Length; ++i)
                    rawBytes[i] = (byte)~rawBytes[i];

                string all = System.Text.Encoding.UTF8.GetString(rawBytes);
                // Records are separated by the 'η' character rather than newlines; each piece
                // ParseCSV accepts becomes one event and the rest are skipped.
                var lines = all.Split('η');

                LoggingEventData data;
                foreach (string line in lines)
                {
                    if (ADBLogCatAdapter.ParseCSV(line, out data))
                        logEvents.Add(new LoggingEvent(data));
                }

                return true;
            }
            catch
            {
            }

            // Any exception while reading, decompressing or parsing ends here with false.
            return false;
        }

    }
}
