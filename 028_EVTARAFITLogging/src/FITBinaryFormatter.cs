using System;
using System.IO;
using System.Text;
using log4net.Core;
using log4net.Util;

namespace EVTARA.FIT.Logging
{
    /// <summary>
    /// Reads and writes one logging event as a plain binary record, the record of the .fclog file
    /// (see <see cref="EVTARARollingFileAppender"/>) and of a datagram sent to the log viewer.
    /// </summary>
    /// <remarks>
    /// Layout (little-endian, strings as <see cref="BinaryWriter.Write(string)"/> preceded by a
    /// byte 1, or a single byte 0 for null): the 4 ASCII bytes "FITE"; logger name; level name;
    /// int32 level value; int64 time stamp (UTC ticks); thread name; rendered message; exception
    /// text; user name; identity; domain; class name; file name; line number; method name;
    /// int32 property count, then that many pairs of key and value (the value's string form).
    /// </remarks>
    public class FITBinaryFormatter
    {
        private static readonly byte[] _recordMarker = Encoding.ASCII.GetBytes("FITE");

        /// <summary>
        /// Writes <paramref name="loggingEvent"/> as one record at the stream's position.
        /// </summary>
        internal void Serialize(Stream stream, LoggingEvent loggingEvent)
        {
            LoggingEventData data = loggingEvent.GetLoggingEventData(FixFlags.All);
            var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(_recordMarker);
            WriteString(writer, data.LoggerName);
            WriteString(writer, data.Level == null ? null : data.Level.Name);
            writer.Write(data.Level == null ? Level.Debug.Value : data.Level.Value);
            writer.Write(data.TimeStampUtc.Ticks);
            WriteString(writer, data.ThreadName);
            WriteString(writer, data.Message);
            WriteString(writer, data.ExceptionString);
            WriteString(writer, data.UserName);
            WriteString(writer, data.Identity);
            WriteString(writer, data.Domain);
            LocationInfo location = data.LocationInfo;
            WriteString(writer, location == null ? null : location.ClassName);
            WriteString(writer, location == null ? null : location.FileName);
            WriteString(writer, location == null ? null : location.LineNumber);
            WriteString(writer, location == null ? null : location.MethodName);
            PropertiesDictionary properties = data.Properties;
            string[] keys = properties == null ? new string[0] : properties.GetKeys();
            writer.Write(keys.Length);
            foreach (string key in keys)
            {
                WriteString(writer, key);
                object value = properties[key];
                WriteString(writer, value == null ? null : value.ToString());
            }
            writer.Flush();
        }

        /// <summary>
        /// Reads one record from the stream's position.
        /// </summary>
        /// <returns>The event, or null when the stream does not hold a record of this format there.</returns>
        /// <exception cref="EndOfStreamException">The record is cut short.</exception>
        public LoggingEvent Deserialize(Stream stream)
        {
            var reader = new BinaryReader(stream, Encoding.UTF8);
            byte[] marker = reader.ReadBytes(_recordMarker.Length);
            for (int i = 0; i < _recordMarker.Length; i++)
            {
                if (marker.Length != _recordMarker.Length || marker[i] != _recordMarker[i])
                {
                    return null;
                }
            }

            var data = new LoggingEventData();
            data.LoggerName = ReadString(reader);
            string levelName = ReadString(reader);
            data.Level = new Level(reader.ReadInt32(), levelName ?? string.Empty);
            data.TimeStampUtc = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
            data.ThreadName = ReadString(reader);
            data.Message = ReadString(reader);
            data.ExceptionString = ReadString(reader);
            data.UserName = ReadString(reader);
            data.Identity = ReadString(reader);
            data.Domain = ReadString(reader);
            string className = ReadString(reader);
            string fileName = ReadString(reader);
            string lineNumber = ReadString(reader);
            string methodName = ReadString(reader);
            data.LocationInfo = new LocationInfo(className, methodName, fileName, lineNumber);
            int count = reader.ReadInt32();
            if (count < 0)
            {
                throw new InvalidDataException("Negative property count in logging event record.");
            }
            data.Properties = new PropertiesDictionary();
            for (int i = 0; i < count; i++)
            {
                string key = ReadString(reader);
                data.Properties[key] = ReadString(reader);
            }
            return new LoggingEvent(data);
        }

        private static void WriteString(BinaryWriter writer, string value)
        {
            writer.Write(value != null);
            if (value != null)
            {
                writer.Write(value);
            }
        }

        private static string ReadString(BinaryReader reader)
        {
            return reader.ReadBoolean() ? reader.ReadString() : null;
        }
    }
}
