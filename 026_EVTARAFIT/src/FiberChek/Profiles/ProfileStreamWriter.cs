using System;
using System.IO;
using System.Text;
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.FiberChek.Profiles
{
    /// <summary>
    /// Writes the fields of a binary profile (.pro) in order: little-endian numbers, strings as an
    /// Int32 byte count (-1 for null) followed by UTF-8 bytes, and property bags as a count of typed
    /// entries. ProfileStreamReader reads the same layout. The stream is left open.
    /// </summary>
    public class ProfileStreamWriter
    {
        internal const byte NullTag = 0, BoolTag = 1, Int32Tag = 2, Int64Tag = 3, DoubleTag = 4, StringTag = 5, BytesTag = 6, DateTimeTag = 7;

        private readonly BinaryWriter m_writer;

        public ProfileStreamWriter(Stream output)
        {
            m_writer = new BinaryWriter(output, Encoding.UTF8, true);
        }

        public void Write(int value) { m_writer.Write(value); }

        public void Write(long value) { m_writer.Write(value); }

        public void Write(double value) { m_writer.Write(value); }

        public void Write(bool value) { m_writer.Write(value); }

        public void Write(string value)
        {
            if (value == null)
            {
                m_writer.Write(-1);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            m_writer.Write(bytes.Length);
            m_writer.Write(bytes);
        }

        /// <summary>
        /// Writes raw bytes, e.g. the 16 bytes of circle overlay data.
        /// </summary>
        public void Write(byte[] data)
        {
            m_writer.Write(data);
        }

        public void WriteZeros(int count)
        {
            m_writer.Write(new byte[count]);
        }

        /// <summary>
        /// Writes every property as name, type tag and value. Only the value types a profile stores
        /// (bool, int, long, double, string, byte[], DateTime and enums as int) are supported.
        /// </summary>
        public void Write(IPropertyBag propertyBag)
        {
            m_writer.Write(propertyBag.PropertyCount);
            foreach (string name in propertyBag.PropertyNames)
            {
                Write(name);
                object value = propertyBag.Get(name);
                if (value is Enum)
                    value = Convert.ToInt32(value);

                if (value == null) m_writer.Write(NullTag);
                else if (value is bool) { m_writer.Write(BoolTag); m_writer.Write((bool)value); }
                else if (value is int) { m_writer.Write(Int32Tag); m_writer.Write((int)value); }
                else if (value is long) { m_writer.Write(Int64Tag); m_writer.Write((long)value); }
                else if (value is double) { m_writer.Write(DoubleTag); m_writer.Write((double)value); }
                else if (value is string) { m_writer.Write(StringTag); Write((string)value); }
                else if (value is byte[]) { m_writer.Write(BytesTag); m_writer.Write(((byte[])value).Length); m_writer.Write((byte[])value); }
                else if (value is DateTime) { m_writer.Write(DateTimeTag); m_writer.Write(((DateTime)value).ToBinary()); }
                else
                    throw new NotSupportedException("Profile property '" + name + "' has an unsupported type: " + value.GetType());
            }
            m_writer.Flush();
        }
    }
}
