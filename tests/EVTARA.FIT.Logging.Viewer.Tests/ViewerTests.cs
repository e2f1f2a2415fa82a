/*
 * Drives the log viewer's ViewModel end to end: it opens saved and inverted mobile log files,
 * filters with queries, receives events live over UDP, TCP and IPC, persists settings and saves
 * logs. Each test instance creates its own temp directory in the constructor and deletes it in
 * Dispose. The Event helper builds log4net events whose second field sets their time, so order can
 * be checked. Live tests connect on a free loopback port, send events serialized with
 * BinaryFormatter, poll with WaitFor and disconnect in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using log4net.Core;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Logging.Viewer;
using EVTARA.FIT.SST;
using Xunit;

namespace EVTARA.FIT.Logging.Viewer.Tests
{
    public class ViewerTests : IDisposable
    {
        /// <summary>
        /// The GUID suffix gives each instance its own directory, so tests never see each other's
        /// files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "viewertests_" + Guid.NewGuid().ToString("N"));

        public ViewerTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// The second must be 0–59, because the DateTime constructor rejects anything else. Tests
        /// use it to give events distinct times that the viewer sorts on.
        /// </summary>
        private static LoggingEvent Event(Level level, string message, int second, string logger = "App.Main")
        {
            var data = new LoggingEventData
            {
                Level = level,
                Message = message,
                LoggerName = logger,
                ThreadName = "1",
                TimeStampUtc = new DateTime(2024, 1, 2, 3, 4, second, DateTimeKind.Utc),
                Properties = new log4net.Util.PropertiesDictionary(),
            };
            return new LoggingEvent(data);
        }

        /// <summary>A view model as the main window sets it up once loaded.</summary>
        private static ViewModel NewModel()
        {
            var vm = new ViewModel();
            vm.UpdateLayoutPattern();
            return vm;
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls up to 100 times at 50 ms, about five seconds. It then asserts once more, so a
            // timeout fails the test instead of passing silently.
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        private static int FreePort()
        {
            // Port 0 lets the OS pick a free port. The listener stops at once so the viewer can
            // bind that port.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static byte[] Serialize(LoggingEvent e)
        {
            var ms = new MemoryStream();
            new BinaryFormatter().Serialize(ms, e);
            return ms.ToArray();
        }

        [Fact]
        public void OpenFiles_Fclog_GivesEventsInTimeOrderAndBookmarks()
        {
            string path = Path.Combine(_dir, "a.fclog");
            // Bookmark keys are indices into the saved array. Index 0 is "second" (time 2), which
            // lands at DataSource[1] after sorting. Index 9 has no event and must be dropped,
            // leaving a single bookmark.
            var props = new Dictionary<string, object> { { "Bookmarks", new Dictionary<int, string> { { 0, "late one" }, { 9, "out of range" } } } };
            // The events are saved out of time order to check that opening sorts them.
            EVTARARollingFileAppender.SaveLogFile(new[] { Event(Level.Error, "second", 2), Event(Level.Info, "first", 1) }, Path.Combine(_dir, "a.fclog"), props);

            var vm = NewModel();
            // OpenFiles gives one bool per path; the missing file yields false without stopping
            // the file before it.
            Assert.Equal(new[] { true, false }, vm.OpenFiles(new[] { path, Path.Combine(_dir, "missing.fclog") }));

            Assert.Equal(new[] { "first", "second" }, vm.DataSource.Select(e => e.Message));
            // The source is the file name alone, without its directory.
            Assert.Equal("a.fclog", vm.DataSource[0].LoggingEventSource);
            var bookmark = Assert.Single(vm.Bookmarks);
            Assert.Equal("late one", bookmark.Text);
            Assert.Same(vm.DataSource[1], bookmark.LoggingEvent);
        }

        [Fact]
        public void OpenFiles_AndroidLog_DecodesInvertedRecords()
        {
            // Records are separated by 'η'. The first is comma-separated, with a hex millisecond
            // time and a trailing IsFirstLoggingEvent flag. The second is pipe-separated, with
            // "0x" plus DateTime.ToBinary in hex, the level "bogus" and an escaped carriage
            // return. The third has too few fields. Only two events may result, and "bogus" must
            // come out as Debug.
            string records = "17b5c2a1e00,WARN,\"low battery, 5%\",\"com.app.Power\",check,Power.java,42,\"\",PowerLog,main,IsFirstLoggingEvent"
                + "η0x" + new DateTime(2024, 1, 2).ToBinary().ToString("x") + "|bogus|\"line1\\u000Dline2\"|C|m|F|1|\"\"|L|t"
                + "ηtoo,few,fields";
            // Every byte is bit-inverted, so the reader must invert it back before parsing.
            byte[] bytes = Encoding.UTF8.GetBytes(records).Select(b => (byte)~b).ToArray();
            string path = Path.Combine(_dir, "mobile.log");
            File.WriteAllBytes(path, bytes);

            var vm = NewModel();
            Assert.Equal(new[] { true }, vm.OpenFiles(new[] { path }));

            Assert.Equal(2, vm.DataSource.Count);
            var warn = vm.DataSource.Single(e => e.Level == Level.Warn);
            Assert.Equal("low battery, 5%", warn.Message);
            Assert.Equal("com.app.Power", warn.Type);
            Assert.Equal("42", warn.Line);
            Assert.True(warn.IsFirstLoggingEvent);
            // The first field is hex milliseconds since the Unix epoch, shown in local time.
            Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(0x17b5c2a1e00).ToLocalTime(), warn.Time);
            var other = vm.DataSource.Single(e => e.Level == Level.Debug);
            Assert.Equal("line1" + Environment.NewLine + "line2", other.Message);
            // DateTime equality compares ticks only, so this checks the restored value, not its
            // kind.
            Assert.Equal(new DateTime(2024, 1, 2), other.Time);
        }

        [Fact]
        public void Query_KeepsMatchingEvents_AndRejectsMalformedQuery()
        {
            var events = new[]
            {
                new LoggingEventVM(Event(Level.Info, "disk full", 1, "App.Storage")),
                new LoggingEventVM(Event(Level.Debug, "disk ok", 2, "App.Storage")),
                new LoggingEventVM(Event(Level.Warn, "net down", 3, "Lib.Net")),
            };

            // Trace: "disk full" is Info, contains "disk" in any case and has a logger under
            // "App.", so it passes. "disk ok" fails Level >= Info. "net down" lacks "disk" and its
            // logger is not under "App.".
            var query = new LoggingEventQuery("Level >= Info && Message ~ \"DISK\" && Logger == \"App.*\"") { MatchAnyText = false };
            Assert.True(query.IsValid);
            Assert.Equal(new[] { "disk full" }, events.Where(query.Matches).Select(e => e.Message));

            // The wildcard "App*" matches both App.Storage events, so the negation keeps only
            // Lib.Net.
            var negated = new LoggingEventQuery("!(Logger == \"App*\")") { MatchAnyText = false };
            Assert.Equal(new[] { "net down" }, events.Where(negated.Matches).Select(e => e.Message));

            // With UseRegex set, the quoted text is a pattern; "^n.t" matches only "net down".
            var regex = new LoggingEventQuery("Message == \"^n.t\"") { UseRegex = true, MatchAnyText = false };
            Assert.Equal(new[] { "net down" }, events.Where(regex.Matches).Select(e => e.Message));

            // The missing operand makes the query invalid, and an invalid query matches nothing at
            // all.
            var malformed = new LoggingEventQuery("Level >= && Message ~ \"x\"") { MatchAnyText = false };
            Assert.False(malformed.IsValid);
            Assert.DoesNotContain(events, e => malformed.Matches(e));
        }

        [Fact]
        public void Query_LeavesQuotedTextAsTyped()
        {
            // The quoted text holds "=" and "!", which are operators outside quotes. They must
            // stay literal, so only the exact message matches.
            var events = new[] { new LoggingEventVM(Event(Level.Info, "Thread = 3 done!", 1)), new LoggingEventVM(Event(Level.Info, "Thread 3", 2)) };
            var query = new LoggingEventQuery("Message == \"Thread = 3 done!\"") { MatchAnyText = false };
            Assert.Equal(new[] { "Thread = 3 done!" }, events.Where(query.Matches).Select(e => e.Message));
        }

        [Fact]
        public void UdpBinary_SkipsADatagramThatIsNoEvent()
        {
            int port = FreePort();
            var vm = NewModel();
            // For UDP the address argument is just the port; the TCP test passes host:port
            // instead.
            vm.ConnectRealTime(ConnectionType.UdpBinary, port.ToString(), false);
            try
            {
                using (var udp = new UdpClient())
                {
                    // This datagram is not a serialized event. The receiver must skip it and still
                    // take the next datagram, leaving exactly one event.
                    byte[] text = Encoding.UTF8.GetBytes("INFO plain text line");
                    udp.Send(text, text.Length, new IPEndPoint(IPAddress.Loopback, port));
                    byte[] evt = Serialize(Event(Level.Info, "after", 1));
                    udp.Send(evt, evt.Length, new IPEndPoint(IPAddress.Loopback, port));
                    WaitFor(() => vm.DataSource.Count == 1);
                }
            }
            finally
            {
                vm.DisconnectRealTime();
            }
        }

        [Fact]
        public void UdpBinary_ReceivesEvents_AndClearsOnFirstLoggingEvent()
        {
            int port = FreePort();
            var vm = NewModel();
            // With this set, an event whose IsFirstLoggingEvent property is true clears the data
            // already shown before it is added.
            vm.ClearDataOnFirstLoggingEvent = true;
            vm.ConnectRealTime(ConnectionType.UdpBinary, port.ToString(), false);
            try
            {
                using (var udp = new UdpClient())
                {
                    byte[] first = Serialize(Event(Level.Info, "one", 1));
                    udp.Send(first, first.Length, new IPEndPoint(IPAddress.Loopback, port));
                    WaitFor(() => vm.DataSource.Count == 1);

                    var restart = Event(Level.Info, "restarted", 2);
                    restart.Properties["IsFirstLoggingEvent"] = true;
                    byte[] second = Serialize(restart);
                    udp.Send(second, second.Length, new IPEndPoint(IPAddress.Loopback, port));
                    // A count still of 1, now holding "restarted", shows that "one" was cleared
                    // rather than kept.
                    WaitFor(() => vm.DataSource.Count == 1 && vm.DataSource[0].Message == "restarted");
                }
            }
            finally
            {
                vm.DisconnectRealTime();
            }
        }

        [Fact]
        public void TcpBinary_ReceivesEveryEventOfABurst()
        {
            int port = FreePort();
            var vm = NewModel();
            vm.ConnectRealTime(ConnectionType.TcpBinary, "127.0.0.1:" + port, false);
            try
            {
                using (var tcp = new TcpClient())
                {
                    tcp.Connect(IPAddress.Loopback, port);
                    // 12 events back to back in one write, one of them longer than a read.
                    var burst = new MemoryStream();
                    // The receiver must cut each object out of one stream and join partial reads.
                    // Index 5 checks that the long message arrived whole, and index 11 checks that
                    // none were lost or reordered.
                    for (int i = 0; i < 12; i++)
                        new BinaryFormatter().Serialize(burst, Event(Level.Error, i == 5 ? new string('x', 20000) : "over tcp " + i, i));
                    tcp.GetStream().Write(burst.ToArray(), 0, (int)burst.Length);
                    WaitFor(() => vm.DataSource.Count == 12);
                    Assert.Equal("over tcp 11", vm.DataSource[11].Message);
                    Assert.Equal(20000, vm.DataSource[5].Message.Length);
                }
            }
            finally
            {
                vm.DisconnectRealTime();
            }
        }

        [Fact]
        public void SaveSettings_LoadsAtNextStart_WithUnsizedColumnsAndBoundSettings()
        {
            string file = Path.Combine(_dir, "Settings.json");
            var vm = NewModel();
            // as the "Auto load" check box's binding PersistentSettings[DataSource.AutoLoadFiles] sets it
            ((IndexedPropertyMap)vm.PersistentSettings)["DataSource.AutoLoadFiles"] = false;
            vm.SaveSettings(file);

            // A bare model, without UpdateLayoutPattern, loads the file as a fresh start would.
            var next = new ViewModel();
            next.LoadSettings(file);
            Assert.Equal(false, ((IndexedPropertyMap)next.PersistentSettings)["DataSource.AutoLoadFiles"]);
            // A NaN width after loading means the Message column comes back unsized.
            Assert.True(double.IsNaN(next.ColumnProperties["Message"].Width));
        }

        [Fact]
        public void DotNetIpc_ReceivesEventsOfIPCAppender()
        {
            // The GUID gives each run its own IPC node name.
            string name = "ViewerTests" + Guid.NewGuid().ToString("N");
            var vm = NewModel();
            vm.ConnectRealTime(ConnectionType.DotNetIPC, name, false);
            // The node name must match the name the viewer listens on.
            var appender = new IPCAppender { ComNodeName = name };
            try
            {
                // The appender drops events until it reaches the viewer's node.
                for (int i = 0; i < 40 && vm.DataSource.Count == 0; i++)
                {
                    appender.DoAppend(Event(Level.Info, "over ipc", 1));
                    Thread.Sleep(250);
                }
                Assert.Equal("over ipc", vm.DataSource.First().Message);
            }
            finally
            {
                appender.Close();
                vm.DisconnectRealTime();
            }
        }

        [Fact]
        public void SaveLogs_BinaryKeepsFilteredEventsAndBookmarks_TextWritesVisibleColumns()
        {
            string source = Path.Combine(_dir, "src.fclog");
            EVTARARollingFileAppender.SaveLogFile(new[] { Event(Level.Debug, "quiet", 1), Event(Level.Warn, "loud", 2), Event(Level.Error, "louder", 3) }, source, null);
            var vm = NewModel();
            vm.OpenFiles(new[] { source });
            // AddBookmark returns the new bookmark; DataSource[2] is "louder" (time 3).
            vm.AddBookmark(vm.DataSource[2]).Text = "mark";
            // The Warn filter hides "quiet" (Debug).
            vm.FilterLevel = Level.Warn;

            string binary = Path.Combine(_dir, "saved.fclog");
            // With these arguments the binary file must hold only the events passing the filter,
            // plus the bookmark.
            vm.SaveLogs(vm.DataSource, binary, SaveLogsFormat.Binary, true, true);
            var reopened = NewModel();
            reopened.OpenFiles(new[] { binary });
            Assert.Equal(new[] { "loud", "louder" }, reopened.DataSource.Select(e => e.Message));
            Assert.Equal("mark", Assert.Single(reopened.Bookmarks).Text);
            // On reopening, the bookmark is attached again to "louder", now at index 1 because
            // "quiet" was not saved.
            Assert.Same(reopened.DataSource[1], reopened.Bookmarks[0].LoggingEvent);

            string text = Path.Combine(_dir, "saved.txt");
            // Saving the bookmarks collection writes one line per bookmark.
            vm.SaveLogs(vm.Bookmarks, text, SaveLogsFormat.TabbedText, false, false);
            string line = Assert.Single(File.ReadAllLines(text));
            // The first tab-separated column is skipped; the next two must be the level name and
            // the message.
            Assert.Equal(new[] { "ERROR", "louder" }, line.Split('\t').Skip(1).Take(2));
        }
    }
}
