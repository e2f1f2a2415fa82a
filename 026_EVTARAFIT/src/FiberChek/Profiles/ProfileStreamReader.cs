/*
 * Reads back, field by field, what ProfileStreamWriter writes, so the caller must call the Read
 * methods in the same order as the writer's Write calls; the stream holds no field names outside
 * property bags. Strings and byte blocks go through ReadBytes, which throws on a short read
 * instead of returning fewer bytes. Property bags are rebuilt entry by entry from a name, a
 * one-byte type tag shared with the writer, and the value.
 */
using System;
using System.IO;
using System.Text;
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.FiberChek.Profiles
{
    /// <summary>
    /// Reads the fields of a binary profile (.pro) in the layout ProfileStreamWriter writes. The
    /// stream is left open.
    /// </summary>
    public class ProfileStreamReader
    {
        /// <summary>
        /// Circle overlay data is a fixed block of four 32-bit values.
        /// </summary>
        private const int CircleOverlaySize = 16;

        private readonly BinaryReader m_reader;

        public ProfileStreamReader(Stream input)
        {
            m_reader = new BinaryReader(input, Encoding.UTF8, true);
        }

        public int ReadInt32() { return m_reader.ReadInt32(); }

        public long ReadInt64() { return m_reader.ReadInt64(); }

        public double ReadDouble() { return m_reader.ReadDouble(); }

        public bool ReadBoolean() { return m_reader.ReadBoolean(); }

        public string ReadString()
        {
            int length = m_reader.ReadInt32();
            // The writer marks null with -1; any other negative length also gives null rather than
            // an error.
            if (length < 0)
                return null;
            return Encoding.UTF8.GetString(ReadBytes(length));
        }

        /// <summary>
        /// Returns the 16 bytes of circle overlay data, or null when the writer wrote zeros in their
        /// place.
        /// </summary>
        public byte[] ReadCircleOverlay()
        {
            byte[] data = ReadBytes(CircleOverlaySize);
            // A real overlay whose 16 bytes are all zero cannot be told apart from a missing one,
            // so it also comes back as null.
            return Array.TrueForAll(data, b => b == 0) ? null : data;
        }

        public PropertyBag ReadPropertyBag()
        {
            PropertyBag bag = new PropertyBag();
            // A count of zero or less skips the loop and yields an empty bag.
            int count = m_reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string name = ReadString();
                byte tag = m_reader.ReadByte();
                object value;
                switch (tag)
                {
                    case ProfileStreamWriter.NullTag: value = null; break;
                    case ProfileStreamWriter.BoolTag: value = m_reader.ReadBoolean(); break;
                    case ProfileStreamWriter.Int32Tag: value = m_reader.ReadInt32(); break;
                    case ProfileStreamWriter.Int64Tag: value = m_reader.ReadInt64(); break;
                    case ProfileStreamWriter.DoubleTag: value = m_reader.ReadDouble(); break;
                    case ProfileStreamWriter.StringTag: value = ReadString(); break;
                    // Byte arrays carry their own Int32 length before the data, unlike the
                    // fixed-size overlay block.
                    case ProfileStreamWriter.BytesTag: value = ReadBytes(m_reader.ReadInt32()); break;
                    case ProfileStreamWriter.DateTimeTag: value = DateTime.FromBinary(m_reader.ReadInt64()); break;
                    // An unknown tag leaves the value's length unknown, so no later field could be
                    // found; reading stops here.
                    default: throw new IOException("Invalid profile stream. Unknown property type " + tag + " for '" + name + "'.");
                }
                bag.Set(name, value);
            }
            return bag;
        }

        private byte[] ReadBytes(int count)
        {
            byte[] data = m_reader.ReadBytes(count);
            // BinaryReader.ReadBytes returns fewer bytes at the end of the stream instead of
            // throwing, so this check turns a truncated file into an exception.
            if (data.Length != count)
                throw new EndOfStreamException("Profile stream ended early.");
            return data;
        }
    }
}
