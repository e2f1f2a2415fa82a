/*
 * Tests LoggingService loggers against log4net's repository for the LoggingService assembly.
 * Configure gives the root one appender and one threshold before each test, and Dispose resets the
 * repository and deletes the temporary folder. The tests cover level filtering and message
 * rendering, and EVTARARollingFileAppender writing a daily file. They also cover SaveLogFile and
 * OpenLogFile with stored properties, and the refusal of truncated, foreign or missing files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Xunit;

namespace EVTARA.FIT.Logging.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so these tests never change the
    /// shared repository at the same time.
    /// </summary>
    [Collection("log4net")]
    public class LoggingTests : IDisposable
    {
        /// <summary>
        /// The repository is looked up by the LoggingService assembly, which is the one its loggers
        /// are expected to use.
        /// </summary>
        private readonly Hierarchy _hierarchy = (Hierarchy)LogManager.GetRepository(typeof(LoggingService).Assembly);
        /// <summary>
        /// A new folder for each test instance, so log files from different tests never meet.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "fclogtest_" + Guid.NewGuid().ToString("N"));

        public LoggingTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Resetting shuts down the appenders, so the file appender releases its files before
            // the folder is deleted and the next test starts unconfigured.
            _hierarchy.ResetConfiguration();
            _hierarchy.Root.RemoveAllAppenders();
            Directory.Delete(_dir, true);
        }

        private void Configure(IAppender appender, Level threshold)
        {
            _hierarchy.ResetConfiguration();
            _hierarchy.Root.RemoveAllAppenders();
            _hierarchy.Root.AddAppender(appender);
            _hierarchy.Root.Level = threshold;
            // Marks the repository as configured by hand, since no configurator runs here.
            _hierarchy.Configured = true;
        }

        [Fact]
        public void LoggerFromServiceWritesAtItsLevels()
        {
            var memory = new MemoryAppender();
            // At a Trace threshold FineTrace is below it, so only four of the five calls below
            // produce events.
            Configure(memory, Level.Trace);
            ILogger logger = LoggingService.GetLogger(typeof(LoggingTests));
            var ex = new InvalidOperationException("boom");

            Assert.True(logger.IsTraceEnabled);
            Assert.False(logger.IsFineTraceEnabled);
            logger.FineTrace("hidden {0}", 1);
            logger.Trace("trace {0}", 2);
            logger.Debug("debug {0}", "x");
            // Braces in a message given without arguments must come through literally, not be
            // treated as a format string.
            logger.Warn("literal {braces}");
            // The exception is attached to the event rather than rendered into its message, which
            // events[3] checks.
            logger.Error("failed", ex);

            LoggingEvent[] events = memory.GetEvents();
            Assert.Equal(new[] { Level.Trace, Level.Debug, Level.Warn, Level.Error }, events.Select(e => e.Level).ToArray());
            Assert.Equal(new[] { "trace 2", "debug x", "literal {braces}", "failed" }, events.Select(e => e.RenderedMessage).ToArray());
            Assert.Same(ex, events[3].ExceptionObject);
            Assert.Equal(typeof(LoggingTests).FullName, events[0].LoggerName);
            Assert.Equal("UserActions", LoggingService.GetLogger("UserActions").Name);
        }

        [Fact]
        public void AppenderFileOpensWithEventsAndSavedBookmarksReadBack()
        {
            string daily = Path.Combine(_dir, "DailyLog.fclog");
            var appender = new EVTARARollingFileAppender { File = daily, AppendToFile = true, RollingStyle = RollingFileAppender.RollingMode.Size };
            // ActivateOptions opens the file, and it must run before the appender receives events.
            appender.ActivateOptions();
            Configure(appender, Level.All);
            ILogger logger = LoggingService.GetLogger("Device");
            logger.Info("first");
            logger.Error("second", new Exception("inner"));
            // Set only around the third call, so only that event is expected to carry the
            // property.
            ThreadContext.Properties["IsFirstLoggingEvent"] = true;
            logger.Debug("third");
            ThreadContext.Properties.Remove("IsFirstLoggingEvent");
            // Resetting closes the file, so OpenLogFile sees all three events.
            _hierarchy.ResetConfiguration();

            IList<LoggingEvent> events = null;
            IDictionary<string, object> properties = null;
            Assert.True(EVTARARollingFileAppender.OpenLogFile(daily, ref events, ref properties));
            // A daily log written by the appender holds no saved properties, so the ref argument
            // stays null.
            Assert.Null(properties);
            Assert.Equal(new[] { "first", "second", "third" }, events.Select(e => e.RenderedMessage).ToArray());
            Assert.Equal(new[] { Level.Info, Level.Error, Level.Debug }, events.Select(e => e.Level).ToArray());
            Assert.Contains("inner", events[1].GetExceptionString());
            Assert.Equal("Device", events[0].LoggerName);
            Assert.True(events[2].Properties.Contains("IsFirstLoggingEvent"));
            Assert.False(events[0].Properties.Contains("IsFirstLoggingEvent"));

            string saved = Path.Combine(_dir, "Saved.fclog");
            var bookmarks = new Dictionary<int, string> { { 0, "start" }, { 2, "end" } };
            EVTARARollingFileAppender.SaveLogFile(events, saved, new Dictionary<string, object> { { "Bookmarks", bookmarks } });
            IList<LoggingEvent> reread = null;
            Assert.True(EVTARARollingFileAppender.OpenLogFile(saved, ref reread, ref properties));
            // LoggingEvent has no value equality, so events are compared by their time stamp,
            // message and thread name joined together.
            Assert.Equal(events.Select(e => e.TimeStamp + e.RenderedMessage + e.ThreadName), reread.Select(e => e.TimeStamp + e.RenderedMessage + e.ThreadName));
            Assert.Equal(bookmarks, properties["Bookmarks"] as IDictionary<int, string>);
        }

        [Fact]
        public void TruncatedOrForeignFileIsRefused()
        {
            string saved = Path.Combine(_dir, "Saved.fclog");
            var evt = new LoggingEvent(new LoggingEventData { LoggerName = "L", Level = Level.Warn, Message = "message", TimeStampUtc = DateTime.UtcNow });
            EVTARARollingFileAppender.SaveLogFile(new[] { evt, evt }, saved, null);
            byte[] bytes = File.ReadAllBytes(saved);
            IList<LoggingEvent> events = null;

            // Cutting off the last 3 bytes must make the whole file fail rather than return the
            // first event.
            File.WriteAllBytes(saved, bytes.Take(bytes.Length - 3).ToArray());
            Assert.False(EVTARARollingFileAppender.OpenLogFile(saved, out events));
            File.WriteAllBytes(saved, bytes.Take(3).ToArray());
            Assert.False(EVTARARollingFileAppender.OpenLogFile(saved, out events));
            // A text line that merely looks like log data is refused, and a missing file gives
            // false rather than an exception.
            File.WriteAllText(saved, "1a2b,INFO,\"text\"\n");
            Assert.False(EVTARARollingFileAppender.OpenLogFile(saved, out events));
            Assert.False(EVTARARollingFileAppender.OpenLogFile(Path.Combine(_dir, "missing.fclog"), out events));
            // Five bytes that are not a full stream deserialize to null.
            Assert.Null(new FITBinaryFormatter().Deserialize(new MemoryStream(new byte[] { 0, 1, 0, 0, 0 })));
        }
    }
}
