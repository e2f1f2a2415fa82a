/*
 * Reads values back in the binary encoding of BinaryWriterEx, with strings in UTF-8. Nullable
 * values carry a leading marker: a boolean for strings and FAST objects, a negative count for
 * arrays and lists, or a type-code byte for ReadObject. FAST objects are rebuilt through their
 * constructor that takes this reader. That constructor reads its own fields from the current
 * position, so every read must follow the writer's order exactly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace EVTARA.FIT.SST.FFOS
{
    /// <summary>
    /// Reads the FAST binary format that <see cref="BinaryWriterEx"/> writes.
    /// </summary>
    public class BinaryReaderEx : BinaryReader
    {
        public BinaryReaderEx(Stream input) : base(input, Encoding.UTF8) { }

        public BinaryReaderEx(Stream input, bool leaveOpen) : base(input, Encoding.UTF8, leaveOpen) { }

        /// <summary>Reads a string written by BinaryWriterEx.Write(string); null when it was null.</summary>
        public override string ReadString()
        {
            // A false flag means null, and no string bytes follow it.
            return ReadBoolean() ? base.ReadString() : null;
        }

        public DateTime ReadDateTime()
        {
            // FromBinary restores both the ticks and the DateTimeKind packed into the int64.
            return DateTime.FromBinary(ReadInt64());
        }

        public Size ReadSize()
        {
            // Width is read before height, matching the order the constructor arguments are
            // evaluated.
            int width = ReadInt32();
            return new Size(width, ReadInt32());
        }

        /// <summary>
        /// Reads a FAST object written by BinaryWriterEx.Write(IFASTSerializable) through T's
        /// constructor that takes a BinaryReaderEx; default(T) when null was written.
        /// </summary>
        public T ReadSerializable<T>() where T : IFASTSerializable
        {
            if (!ReadBoolean()) return default(T);
            return (T)Construct(typeof(T));
        }

        public short[,] Read2DInt16Array()
        {
            int n0 = ReadInt32();
            // A negative first dimension marks null; the second dimension is read only when the
            // first is not negative.
            if (n0 < 0) return null;
            int n1 = ReadInt32();
            var value = new short[n0, n1];
            // Values come in row-major order: for a 2x3 array the order is [0,0],[0,1],[0,2],[1,0]
            // and so on.
            for (int i = 0; i < n0; i++)
                for (int j = 0; j < n1; j++)
                    value[i, j] = ReadInt16();
            return value;
        }

        /// <summary>
        /// Adds the items written by BinaryWriterEx.Write(IList) to list; false when null was written.
        /// </summary>
        public bool ReadList<T>(IList<T> list)
        {
            int count = ReadInt32();
            // On a null marker the list is left untouched. Items are otherwise appended to
            // whatever the list already holds.
            if (count < 0) return false;
            for (int i = 0; i < count; i++)
                list.Add((T)ReadObject());
            return true;
        }

        /// <summary>Reads a value written by BinaryWriterEx.WriteObject.</summary>
        public object ReadObject()
        {
            var code = (FASTTypeCode)ReadByte();
            switch (code)
            {
                case FASTTypeCode.Null: return null;
                case FASTTypeCode.Boolean: return ReadBoolean();
                case FASTTypeCode.Int32: return ReadInt32();
                case FASTTypeCode.Int64: return ReadInt64();
                case FASTTypeCode.Double: return ReadDouble();
                // This uses the base read without a null flag, since null has its own type code.
                case FASTTypeCode.String: return base.ReadString();
                case FASTTypeCode.DateTime: return ReadDateTime();
                case FASTTypeCode.Bytes: return ReadBytes(ReadInt32());
                case FASTTypeCode.FAST:
                    // Passing true makes an unresolvable type name throw instead of returning
                    // null.
                    Type type = Type.GetType(base.ReadString(), true);
                    return Construct(type);
                case FASTTypeCode.Serialized:
                    using (var ms = new MemoryStream(ReadBytes(ReadInt32())))
                        return new BinaryFormatter().Deserialize(ms);
                default:
                    throw new InvalidDataException("Unknown FAST type code " + (int)code + ".");
            }
        }

        private object Construct(Type type)
        {
            // The constructor may be public or non-public but must take exactly one
            // BinaryReaderEx.
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new[] { typeof(BinaryReaderEx) }, null);
            if (ctor == null)
                throw new InvalidOperationException(type.FullName + " has no constructor taking a BinaryReaderEx.");
            try
            {
                return ctor.Invoke(new object[] { this });
            }
            catch (TargetInvocationException e)
            {
                // The constructor's own exception is surfaced instead of the reflection wrapper.
                throw e.InnerException;
            }
        }
    }
}
