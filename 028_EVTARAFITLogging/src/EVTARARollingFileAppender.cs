using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Util;

namespace EVTARA.FIT.Logging
{
    /// <summary>
    /// A rolling file appender that writes the binary .fclog log file (e.g. DailyLog.fclog) that the
    /// log viewer opens, and the static methods that read and write such a file.
    /// </summary>
    /// <remarks>
    /// File layout: the 5 ASCII bytes "FCLOG" and a version byte (1); an int32 (little-endian) length
    /// N, then N bytes holding the file's properties dictionary (string to object, e.g. "Bookmarks" to
    /// a Dictionary&lt;int, string&gt; of event index to bookmark text) as a BinaryFormatter graph
    /// (N = 0: no properties); then the events to the end of the file, one
    /// <see cref="FITBinaryFormatter"/> record each. The appender writes the header with no
    /// properties when it starts a file and appends one record per event; the rolling (by date or
    /// size) is the base class's.
    /// </remarks>
    public class EVTARARollingFileAppender : RollingFileAppender
    {
        private static readonly byte[] _fileMarker = Encoding.ASCII.GetBytes("FCLOG");
        private const byte _fileVersion = 1;

        private readonly FITBinaryFormatter _formatter = new FITBinaryFormatter();
        private Stream _fileStream;

        public override void ActivateOptions()
        {
            // The events are written as binary records, whatever layout the configuration names.
            Layout = new RecordLayout(this);
            // No text goes through the base class's writer; an encoding without preamble keeps it
            // from putting a byte order mark before the header.
            Encoding = new UTF8Encoding(false);
            base.ActivateOptions();
        }

        protected override void SetQWForFiles(Stream fileStream)
        {
            _fileStream = fileStream;
            base.SetQWForFiles(fileStream);
        }

        /// <summary>
        /// Writes one record; called by the layout while the base class holds the file's lock.
        /// </summary>
        private void WriteRecord(LoggingEvent loggingEvent)
        {
            var buffer = new MemoryStream();
            if (_fileStream.Length == 0)
            {
                WriteHeader(buffer, null);
            }
            _formatter.Serialize(buffer, loggingEvent);
            buffer.WriteTo(_fileStream);
            _fileStream.Flush();

            // The base class rolls by size on the count of its text writer.
            var counter = QuietWriter as CountingQuietTextWriter;
            if (counter != null)
            {
                counter.Count += buffer.Length;
            }
        }

        /// <summary>
        /// Hands each event the base class renders to <see cref="WriteRecord"/>.
        /// </summary>
        private class RecordLayout : LayoutSkeleton
        {
            private readonly EVTARARollingFileAppender _appender;

            public RecordLayout(EVTARARollingFileAppender appender)
            {
                _appender = appender;
                IgnoresException = false;
            }

            public override void ActivateOptions()
            {
            }

            public override void Format(TextWriter writer, LoggingEvent loggingEvent)
            {
                writer.Flush();
                _appender.WriteRecord(loggingEvent);
            }
        }

        private static void WriteHeader(Stream stream, IDictionary<string, object> properties)
        {
            stream.Write(_fileMarker, 0, _fileMarker.Length);
            stream.WriteByte(_fileVersion);
            byte[] propertyBytes = new byte[0];
            if (properties != null)
            {
                var graph = new MemoryStream();
                new BinaryFormatter().Serialize(graph, new Dictionary<string, object>(properties));
                propertyBytes = graph.ToArray();
            }
            stream.Write(BitConverter.GetBytes(propertyBytes.Length), 0, 4);
            stream.Write(propertyBytes, 0, propertyBytes.Length);
        }

        /// <summary>
        /// Writes <paramref name="loggingEvents"/> and <paramref name="properties"/> (may be null) to a
        /// new .fclog file at <paramref name="filePath"/>.
        /// </summary>
        public static void SaveLogFile(IEnumerable<LoggingEvent> loggingEvents, string filePath, IDictionary<string, object> properties)
        {
            var formatter = new FITBinaryFormatter();
            using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                WriteHeader(stream, properties);
                foreach (LoggingEvent loggingEvent in loggingEvents)
                {
                    formatter.Serialize(stream, loggingEvent);
                }
            }
        }

        /// <summary>
        /// Reads the .fclog file at <paramref name="filePath"/>.
        /// </summary>
        /// <returns>false when the file cannot be read, is not a .fclog file or is cut short.</returns>
        public static bool OpenLogFile(string filePath, ref IList<LoggingEvent> loggingEvents, ref IDictionary<string, object> properties)
        {
            try
            {
                using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var reader = new BinaryReader(stream);
                    byte[] marker = reader.ReadBytes(_fileMarker.Length + 1);
                    if (marker.Length != _fileMarker.Length + 1 || marker[_fileMarker.Length] != _fileVersion
                        || Encoding.ASCII.GetString(marker, 0, _fileMarker.Length) != "FCLOG")
                    {
                        return false;
                    }

                    IDictionary<string, object> fileProperties = null;
                    int propertyLength = reader.ReadInt32();
                    if (propertyLength < 0 || propertyLength > stream.Length - stream.Position)
                    {
                        return false;
                    }
                    if (propertyLength > 0)
                    {
                        byte[] propertyBytes = reader.ReadBytes(propertyLength);
                        fileProperties = new BinaryFormatter().Deserialize(new MemoryStream(propertyBytes)) as IDictionary<string, object>;
                    }

                    var events = new List<LoggingEvent>();
                    var formatter = new FITBinaryFormatter();
                    while (stream.Position < stream.Length)
                    {
                        LoggingEvent loggingEvent = formatter.Deserialize(stream);
                        if (loggingEvent == null)
                        {
                            return false;
                        }
                        events.Add(loggingEvent);
                    }

                    loggingEvents = events;
                    properties = fileProperties;
                    return true;
                }
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (SerializationException)
            {
                return false;
            }
            catch (InvalidDataException)
            {
                return false;
            }
            catch (FormatException)
            {
                // A corrupt string length in a record.
                return false;
            }
        }

        /// <summary>
        /// Reads the events of the .fclog file at <paramref name="filePath"/>, without its properties.
        /// </summary>
        public static bool OpenLogFile(string filePath, out IList<LoggingEvent> loggingEvents)
        {
            loggingEvents = null;
            IDictionary<string, object> properties = null;
            return OpenLogFile(filePath, ref loggingEvents, ref properties);
        }
    }
}
