/*
 * Holds the layers drawn over an image (bitmaps, lines and circles) plus optional feature tool
 * tips, and converts them to and from a FAST binary stream and an object map. Both deserializing
 * constructors chain to the parameterless one, so the three lists always exist and reading only
 * appends to them. The binary reader must consume values in exactly the order FASTSerialize writes
 * them: each list as a count followed by its items, then the feature map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.SST.FFOS;
using EVTARA.FIT.SST.MCOSST;

namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// What is drawn over an image: bitmaps of the image's size, then lines and circles, and the
    /// tool tip text of the features.
    /// </summary>
    [Serializable]
    public class GraphicOverlay : IFASTSerializable, IObjectMappable
    {
        public GraphicOverlay()
        {
            // The lists are created only here; their setters are private, so callers fill them
            // rather than replace them.
            Bitmaps = new List<Image>();
            Lines = new List<LineOverlay>();
            Circles = new List<CircleOverlay>();
        }

        public List<Image> Bitmaps { get; private set; }

        public List<LineOverlay> Lines { get; private set; }

        public List<CircleOverlay> Circles { get; private set; }

        public FeatureInfoMap FeatureInfoMap { get; set; }

        #region FAST Serialization

        public GraphicOverlay(BinaryReaderEx reader)
            : this()
        {
            // A count of 0 or below reads no items.
            for (int i = reader.ReadInt32(); i > 0; i--)
            {
                Bitmaps.Add(reader.ReadImage());
            }
            for (int i = reader.ReadInt32(); i > 0; i--)
            {
                // Arguments are read left to right as X1, Y1, X2, Y2, pen width and ARGB colour.
                // The initializer then reads the description, which matches the write order.
                Lines.Add(new LineOverlay(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble(),
                                          reader.ReadDouble(), Color.FromArgb(reader.ReadInt32()))
                          {
                              Description = reader.ReadString()
                          });
            }
            for (int i = reader.ReadInt32(); i > 0; i--)
            {
                var circle = new CircleOverlay(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble(),
                                               reader.ReadDouble(), Color.FromArgb(reader.ReadInt32()))
                             {
                                 Description = reader.ReadString()
                             };
                // -1 stands for a null dash array and 0 for an empty one, so the difference
                // survives a round trip.
                int dashes = reader.ReadInt32();
                if (dashes >= 0)
                {
                    // ToArray runs the lazy Select at once, so the dash values are read here,
                    // before the next circle.
                    circle.StrokeDashArray = Enumerable.Range(0, dashes).Select(d => reader.ReadInt32()).ToArray();
                }
                Circles.Add(circle);
            }
            FeatureInfoMap = reader.ReadSerializable<FeatureInfoMap>();
        }

        public void FASTSerialize(BinaryWriterEx writer)
        {
            writer.Write(Bitmaps.Count);
            foreach (Image bitmap in Bitmaps)
            {
                writer.Write(bitmap);
            }
            writer.Write(Lines.Count);
            foreach (LineOverlay line in Lines)
            {
                writer.Write(line.X1);
                writer.Write(line.Y1);
                writer.Write(line.X2);
                writer.Write(line.Y2);
                writer.Write(line.PenWidthPx);
                // The colour is stored as one ARGB int and read back with Color.FromArgb.
                writer.Write(line.PenColor.ToArgb());
                writer.Write(line.Description);
            }
            writer.Write(Circles.Count);
            foreach (CircleOverlay circle in Circles)
            {
                writer.Write(circle.XCenter);
                writer.Write(circle.YCenter);
                writer.Write(circle.Radius);
                writer.Write(circle.PenWidthPx);
                writer.Write(circle.PenColor.ToArgb());
                writer.Write(circle.Description);
                writer.Write(circle.StrokeDashArray != null ? circle.StrokeDashArray.Length : -1);
                // For a null array the loop writes nothing, matching the -1 count above.
                foreach (int dash in circle.StrokeDashArray ?? new int[0])
                {
                    writer.Write(dash);
                }
            }
            writer.Write(FeatureInfoMap);
        }

        #endregion

        #region IObjectMappable

        private GraphicOverlay(IObjectMap map)
            : this()
        {
            Bitmaps.AddRange(map.GetCollection<Image>("Bitmaps"));
            Lines.AddRange(map.GetCollection<LineOverlay>("Lines"));
            Circles.AddRange(map.GetCollection<CircleOverlay>("Circles"));
            // The feature map is optional; MapTo writes its key only when it is set.
            if (map.HasProperty("FeatureInfoMap"))
            {
                FeatureInfoMap = map.GetObject<FeatureInfoMap>("FeatureInfoMap");
            }
        }

        public void MapTo(IObjectMap map)
        {
            map.SetCollection("Bitmaps", Bitmaps);
            map.SetCollection("Lines", Lines);
            map.SetCollection("Circles", Circles);
            if (FeatureInfoMap != null)
            {
                map.SetObject("FeatureInfoMap", FeatureInfoMap);
            }
        }

        #endregion
    }
}
