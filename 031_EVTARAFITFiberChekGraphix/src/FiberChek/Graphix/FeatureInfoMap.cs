/*
 * Keeps tool tip text per pixel for an image, plus a second map laid over it, and finds which
 * features lie near a hovered point. GetDescription and GetDescriptions both use the private
 * Search. It maps the point into the secondary map by ScaleTransform and the shift, scans a
 * clamped square there and keeps non-empty pixels inside the circle. Those hits are mapped back to
 * primary pixels, then the primary map is scanned the same way, and callers sort all hits by
 * squared distance. The FAST binary and object map paths both store each map as its size plus the
 * run text of EncodeRuns, rebuilt by FillMap, so these two must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using EVTARA.FIT.SST.FFOS;
using EVTARA.FIT.SST.MCOSST;

namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// The tool tip text of each pixel of an image, indexed [x, y]; null or empty where there is
    /// no feature. A secondary map (the high magnification image) lies over the primary one:
    /// its pixel = primary pixel * ScaleTransform + ShiftTransform.
    /// </summary>
    [Serializable]
    public class FeatureInfoMap : IFASTSerializable, IObjectMappable
    {
        public FeatureInfoMap()
        {
            // Defaults to 1 so that a secondary map is searched; Search skips the secondary map
            // when the scale is 0 or below. Both deserializing constructors overwrite this value.
            ScaleTransform = 1;
        }

        public string[,] PrimaryMap { get; set; }

        public string[,] SecondaryMap { get; set; }

        /// <summary>
        /// Example: scale 2 and shift (10, 4) put primary pixel (5, 5) at secondary pixel (20, 14).
        /// </summary>
        public double ScaleTransform { get; set; }

        public double ShiftTransformX { get; set; }

        public double ShiftTransformY { get; set; }

        /// <summary>
        /// Finds the feature nearest to the primary pixel (x, y) within searchRadius pixels, the
        /// secondary map first, as it is drawn on top. The result has no text when none is found.
        /// </summary>
        public ImageHitInfo GetDescription(int x, int y, int searchRadius)
        {
            // OrderBy is stable, so when a secondary hit and a primary hit are equally near, the
            // secondary one, yielded first, wins. Distances are measured in primary pixels, from
            // each hit's mapped-back point.
            ImageHitInfo nearest = Search(x, y, searchRadius)
                .OrderBy(hit => Distance2(hit.Key, x, y)).Select(hit => hit.Value).FirstOrDefault();
            // With no hit, Text stays null and only SearchPoint is set.
            return nearest ?? new ImageHitInfo { SearchPoint = new Point(x, y) };
        }

        /// <summary>
        /// Finds every feature within searchRadius pixels of the primary pixel (x, y), by text.
        /// </summary>
        public Dictionary<string, ImageHitInfo> GetDescriptions(int x, int y, int searchRadius)
        {
            var result = new Dictionary<string, ImageHitInfo>();
            foreach (var hit in Search(x, y, searchRadius).OrderBy(h => Distance2(h.Key, x, y)))
            {
                // Hits arrive nearest first, so for text found at several pixels, the nearest
                // occurrence is the one kept.
                if (!result.ContainsKey(hit.Value.Text))
                {
                    result.Add(hit.Value.Text, hit.Value);
                }
            }
            return result;
        }

        private static double Distance2(Point p, int x, int y)
        {
            // A squared distance is enough for ordering and for the circle test, and needs no
            // square root. The double casts keep the products from overflowing int.
            return (double)(p.X - x) * (p.X - x) + (double)(p.Y - y) * (p.Y - y);
        }

        /// <summary>
        /// Yields each feature pixel in the search circle as (primary pixel, hit), the secondary
        /// map's hits before the primary's.
        /// </summary>
        private IEnumerable<KeyValuePair<Point, ImageHitInfo>> Search(int x, int y, int searchRadius)
        {
            var searchPoint = new Point(x, y);
            if (SecondaryMap != null && ScaleTransform > 0)
            {
                double sx = x * ScaleTransform + ShiftTransformX;
                double sy = y * ScaleTransform + ShiftTransformY;
                // Rounded up so the secondary circle covers at least the primary one: radius 3 at
                // scale 1.5 becomes 5.
                int radius = (int)Math.Ceiling(searchRadius * ScaleTransform);
                foreach (Point p in Search(SecondaryMap, (int)Math.Round(sx), (int)Math.Round(sy), radius))
                {
                    // Inverse of the mapping above. At scales over 1, several secondary pixels
                    // round to the same primary point, and each of them is yielded.
                    var primary = new Point((int)Math.Round((p.X - ShiftTransformX) / ScaleTransform),
                                            (int)Math.Round((p.Y - ShiftTransformY) / ScaleTransform));
                    yield return new KeyValuePair<Point, ImageHitInfo>(primary,
                        new ImageHitInfo { Text = SecondaryMap[p.X, p.Y], SearchPoint = searchPoint, HitPoint = primary });
                }
            }
            if (PrimaryMap != null)
            {
                foreach (Point p in Search(PrimaryMap, x, y, searchRadius))
                {
                    yield return new KeyValuePair<Point, ImageHitInfo>(p,
                        new ImageHitInfo { Text = PrimaryMap[p.X, p.Y], SearchPoint = searchPoint, HitPoint = p });
                }
            }
        }

        private static IEnumerable<Point> Search(string[,] map, int x, int y, int radius)
        {
            int width = map.GetLength(0);
            int height = map.GetLength(1);
            // Bounds are clamped to the map, so a point far outside gives an empty range and no
            // hits instead of an index error.
            for (int px = Math.Max(0, x - radius); px <= Math.Min(width - 1, x + radius); px++)
            {
                for (int py = Math.Max(0, y - radius); py <= Math.Min(height - 1, y + radius); py++)
                {
                    // Cuts the square down to a circle; radius 0 keeps only the pixel itself, and
                    // only when it has text.
                    if (!string.IsNullOrEmpty(map[px, py]) && Distance2(new Point(px, py), x, y) <= (double)radius * radius)
                    {
                        yield return new Point(px, py);
                    }
                }
            }
        }

        #region FAST Serialization

        /// <summary>
        /// Reads the fields in the order FASTSerialize writes them.
        /// </summary>
        public FeatureInfoMap(BinaryReaderEx reader)
        {
            PrimaryMap = ReadMap(reader);
            SecondaryMap = ReadMap(reader);
            ScaleTransform = reader.ReadDouble();
            ShiftTransformX = reader.ReadDouble();
            ShiftTransformY = reader.ReadDouble();
        }

        public void FASTSerialize(BinaryWriterEx writer)
        {
            WriteMap(writer, PrimaryMap);
            WriteMap(writer, SecondaryMap);
            writer.Write(ScaleTransform);
            writer.Write(ShiftTransformX);
            writer.Write(ShiftTransformY);
        }

        private static string[,] ReadMap(BinaryReaderEx reader)
        {
            int width = reader.ReadInt32();
            // -1 is WriteMap's mark for a null map.
            if (width < 0)
            {
                return null;
            }
            // The height follows the width in the stream, and the run text follows both.
            var map = new string[width, reader.ReadInt32()];
            FillMap(map, reader.ReadString());
            return map;
        }

        private static void WriteMap(BinaryWriterEx writer, string[,] map)
        {
            if (map == null)
            {
                writer.Write(-1);
                return;
            }
            writer.Write(map.GetLength(0));
            writer.Write(map.GetLength(1));
            writer.Write(EncodeRuns(map));
        }

        /// <summary>
        /// Encodes the map as one line per distinct text: the runs of pixel indices (x + y * width)
        /// that hold it, as "start:length" separated by commas, a tab, then the text with its
        /// backslashes, tabs and line breaks escaped.
        /// </summary>
        private static string EncodeRuns(string[,] map)
        {
            int width = map.GetLength(0);
            int count = width * map.GetLength(1);
            var runs = new Dictionary<string, StringBuilder>();
            // i is advanced only by the inner loop, one run of equal pixels at a time. Indices go
            // along rows as x + y * width, so a run can cross a row end. At width 4, "A" at (1,0)
            // to (3,0) and at (0,1) covers indices 1 to 4, the single run "1:4".
            for (int i = 0; i < count; )
            {
                string text = map[i % width, i / width];
                int start = i;
                // == compares string values and null equals null, so empty pixels also form runs,
                // which the check below drops.
                while (i < count && map[i % width, i / width] == text)
                {
                    i++;
                }
                if (!string.IsNullOrEmpty(text))
                {
                    StringBuilder sb;
                    if (!runs.TryGetValue(text, out sb))
                    {
                        runs[text] = sb = new StringBuilder();
                    }
                    sb.Append(sb.Length > 0 ? "," : "").Append(start).Append(':').Append(i - start);
                }
            }
            // Backslashes are escaped first so the escapes added after them are not doubled. The
            // order of lines carries no meaning, since FillMap writes each run wherever its
            // indices point.
            return string.Join("\n", runs.Select(r => r.Value + "\t" +
                r.Key.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n")));
        }

        /// <summary>
        /// Pixels named by no run stay null. An empty run text, from a map with no features, yields
        /// no lines and leaves the whole map null.
        /// </summary>
        private static void FillMap(string[,] map, string runs)
        {
            int width = map.GetLength(0);
            foreach (string line in runs.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // The first tab is the separator, because tabs inside the text are escaped.
                int tab = line.IndexOf('\t');
                string text = Unescape(line.Substring(tab + 1));
                foreach (string run in line.Substring(0, tab).Split(','))
                {
                    string[] parts = run.Split(':');
                    int start = int.Parse(parts[0]);
                    for (int i = start; i < start + int.Parse(parts[1]); i++)
                    {
                        map[i % width, i / width] = text;
                    }
                }
            }
        }

        private static string Unescape(string text)
        {
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                // A backslash at the very end is kept as is. After a backslash, t, r and n map to
                // their control characters, and any other character, such as a second backslash,
                // stands for itself.
                if (c == '\\' && i + 1 < text.Length)
                {
                    char e = text[++i];
                    c = e == 't' ? '\t' : e == 'r' ? '\r' : e == 'n' ? '\n' : e;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        #endregion

        #region IObjectMappable

        /// <summary>
        /// Reads back the keys that MapTo writes.
        /// </summary>
        private FeatureInfoMap(IObjectMap map)
        {
            PrimaryMap = GetMap(map, "Primary");
            SecondaryMap = GetMap(map, "Secondary");
            ScaleTransform = map.GetDouble("ScaleTransform");
            ShiftTransformX = map.GetDouble("ShiftTransformX");
            ShiftTransformY = map.GetDouble("ShiftTransformY");
        }

        public void MapTo(IObjectMap map)
        {
            SetMap(map, "Primary", PrimaryMap);
            SetMap(map, "Secondary", SecondaryMap);
            map.SetDouble("ScaleTransform", ScaleTransform);
            map.SetDouble("ShiftTransformX", ShiftTransformX);
            map.SetDouble("ShiftTransformY", ShiftTransformY);
        }

        private static string[,] GetMap(IObjectMap map, string name)
        {
            // A missing width key means the map was null, since SetMap writes no keys for a null
            // map.
            if (!map.HasProperty(name + "Width"))
            {
                return null;
            }
            var result = new string[map.GetInt(name + "Width"), map.GetInt(name + "Height")];
            FillMap(result, map.GetString(name + "Runs"));
            return result;
        }

        private static void SetMap(IObjectMap map, string name, string[,] value)
        {
            if (value != null)
            {
                map.SetInt(name + "Width", value.GetLength(0));
                map.SetInt(name + "Height", value.GetLength(1));
                map.SetString(name + "Runs", EncodeRuns(value));
            }
        }

        #endregion
    }
}
