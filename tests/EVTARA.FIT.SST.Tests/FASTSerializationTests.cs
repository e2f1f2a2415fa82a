/*
 * Checks that BinaryWriterEx and BinaryReaderEx round-trip a graph of IFASTSerializable objects
 * and values written with WriteObject. Node writes its fields in FASTSerialize and reads them back
 * in its BinaryReaderEx constructor in the same order. Field names are not part of what the test
 * writes, so the two methods must stay in step. The first test also requires that reading uses up
 * exactly the bytes written.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using EVTARA.FIT.SST.FFOS;
using Xunit;

namespace EVTARA.FIT.SST.Tests
{
    public class FASTSerializationTests
    {
        /// <summary>A result graph laid out like 026's FASTSerialize/constructor pairs.</summary>
        private class Node : IFASTSerializable
        {
            public string Name;
            public DateTime Time;
            public Size Frame;
            public short[,] FeatureMap;
            public List<int> Zones;
            public Node Child;
            public Node Missing;
            public object Aux;

            public Node() { }

            /// <summary>
            /// The read order must match the write order in FASTSerialize exactly, field for field.
            /// </summary>
            public Node(BinaryReaderEx reader)
            {
                Name = reader.ReadString();
                Time = reader.ReadDateTime();
                Frame = reader.ReadSize();
                FeatureMap = reader.Read2DInt16Array();
                var zones = new List<int>();
                // ReadList returns false for a null list, which leaves Zones null, as the child's
                // Zones checks.
                if (reader.ReadList(zones)) Zones = zones;
                Child = reader.ReadSerializable<Node>();
                // Missing is never set, so a null is written and must read back as null.
                Missing = reader.ReadSerializable<Node>();
                // ReadObject restores the value with its type: a string for the root, a nested
                // Node for the child.
                Aux = reader.ReadObject();
            }

            public void FASTSerialize(BinaryWriterEx writer)
            {
                writer.Write(Name);
                writer.Write(Time);
                writer.Write(Frame);
                writer.Write(FeatureMap);
                writer.Write(Zones);
                writer.Write(Child);
                writer.Write(Missing);
                writer.WriteObject(Aux);
            }
        }

        [Fact]
        public void WrittenGraph_ReadsBackEqual()
        {
            var root = new Node
            {
                Name = "Fiber 1",
                Time = new DateTime(2021, 5, 6, 7, 8, 9, DateTimeKind.Utc),
                Frame = new Size(640, 480),
                FeatureMap = new short[,] { { 1, 2, 3 }, { 4, 5, -6 } },
                Zones = new List<int> { 0, 2 },
                Child = new Node { Name = null, Aux = new Node { Name = "aux" } },
                Aux = "JSONData"
            };

            var ms = new MemoryStream();
            // The stream is read after this using block, so the writer must leave it open.
            using (var writer = new BinaryWriterEx(ms, true))
                writer.Write(root);
            ms.Position = 0;
            Node copy;
            using (var reader = new BinaryReaderEx(ms))
            {
                copy = reader.ReadSerializable<Node>();
                // The position equal to the length shows that reading used every byte and no more.
                Assert.Equal(ms.Length, ms.Position);
            }

            Assert.Equal("Fiber 1", copy.Name);
            Assert.Equal(root.Time, copy.Time);
            Assert.Equal(DateTimeKind.Utc, copy.Time.Kind);
            Assert.Equal(root.Frame, copy.Frame);
            Assert.Equal(root.FeatureMap, copy.FeatureMap);
            Assert.Equal(root.Zones, copy.Zones);
            Assert.Null(copy.Missing);
            Assert.Equal("JSONData", copy.Aux);
            Assert.Null(copy.Child.Name);
            Assert.Null(copy.Child.FeatureMap);
            Assert.Null(copy.Child.Zones);
            Assert.Equal("aux", ((Node)copy.Child.Aux).Name);
        }

        [Fact]
        public void WriteObject_KeepsTheTypeOfEachValue()
        {
            // Assert.Equal on boxed values needs the same type, so 7 read back as a long, or 2.5m
            // as a double, would fail. The byte array is compared element by element.
            var values = new object[] { null, true, 7, 8L, 1.5, "s", new DateTime(2000, 1, 1), new byte[] { 1, 2 }, 2.5m };
            var ms = new MemoryStream();
            using (var writer = new BinaryWriterEx(ms, true))
                foreach (object v in values) writer.WriteObject(v);
            ms.Position = 0;
            using (var reader = new BinaryReaderEx(ms))
                foreach (object v in values) Assert.Equal(v, reader.ReadObject());
        }
    }
}
