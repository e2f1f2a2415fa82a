using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace EVTARA.FIT.SST.FFOS
{
    /// <summary>
    /// Writes the FAST binary format: the BinaryWriter primitives (little endian) plus strings that
    /// may be null, dates, sizes, 2D arrays, lists, FAST objects and tagged values of any type.
    /// <see cref="BinaryReaderEx"/> reads each of them back.
    /// </summary>
    public class BinaryWriterEx : BinaryWriter
    {
        public BinaryWriterEx(Stream output) : base(output, Encoding.UTF8) { }

        public BinaryWriterEx(Stream output, bool leaveOpen) : base(output, Encoding.UTF8, leaveOpen) { }

        /// <summary>A presence flag, then the length-prefixed UTF-8 text when the string is not null.</summary>
        public override void Write(string value)
        {
            base.Write(value != null);
            if (value != null) base.Write(value);
        }

        /// <summary>The raw bytes, as BinaryWriter writes them (keeps Write&lt;T&gt;(IList&lt;T&gt;) from taking byte arrays).</summary>
        public override void Write(byte[] buffer)
        {
            base.Write(buffer);
        }

        /// <summary>The DateTime.ToBinary value, which keeps the kind.</summary>
        public void Write(DateTime value)
        {
            base.Write(value.ToBinary());
        }

        public void Write(Size value)
        {
            base.Write(value.Width);
            base.Write(value.Height);
        }

        /// <summary>A presence flag, then the object's own FASTSerialize output.</summary>
        public void Write(IFASTSerializable value)
        {
            base.Write(value != null);
            if (value != null) value.FASTSerialize(this);
        }

        /// <summary>The two lengths (-1 for null), then the values row by row.</summary>
        public void Write(short[,] value)
        {
            if (value == null)
            {
                base.Write(-1);
                return;
            }
            int n0 = value.GetLength(0), n1 = value.GetLength(1);
            base.Write(n0);
            base.Write(n1);
            for (int i = 0; i < n0; i++)
                for (int j = 0; j < n1; j++)
                    base.Write(value[i, j]);
        }

        /// <summary>The count (-1 for null), then each item as by WriteObject.</summary>
        public void Write<T>(IList<T> list)
        {
            if (list == null)
            {
                base.Write(-1);
                return;
            }
            base.Write(list.Count);
            foreach (T item in list)
                WriteObject(item);
        }

        /// <summary>A type tag, then the value. Types without a tag of their own go through BinaryFormatter.</summary>
        public void WriteObject(object value)
        {
            if (value == null) Tag(FASTTypeCode.Null);
            else if (value is bool) { Tag(FASTTypeCode.Boolean); base.Write((bool)value); }
            else if (value is int) { Tag(FASTTypeCode.Int32); base.Write((int)value); }
            else if (value is long) { Tag(FASTTypeCode.Int64); base.Write((long)value); }
            else if (value is double) { Tag(FASTTypeCode.Double); base.Write((double)value); }
            else if (value is string) { Tag(FASTTypeCode.String); base.Write((string)value); }
            else if (value is DateTime) { Tag(FASTTypeCode.DateTime); Write((DateTime)value); }
            else if (value is byte[]) { Tag(FASTTypeCode.Bytes); base.Write(((byte[])value).Length); base.Write((byte[])value); }
            else if (value is IFASTSerializable)
            {
                Tag(FASTTypeCode.FAST);
                base.Write(value.GetType().AssemblyQualifiedName);
                ((IFASTSerializable)value).FASTSerialize(this);
            }
            else
            {
                Tag(FASTTypeCode.Serialized);
                using (var ms = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(ms, value);
                    base.Write((int)ms.Length);
                    base.Write(ms.GetBuffer(), 0, (int)ms.Length);
                }
            }
        }

        private void Tag(FASTTypeCode code)
        {
            base.Write((byte)code);
        }
    }
}
