using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml;

using EVTARA.FIT.ENI;
using EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport;
using EVTARA.FIT.FiberChek.Inspection.PInvokeSupport;
using EVTARA.FIT.SST.FFOS;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Inspection
{
    /// <summary>
    /// Serialized two ways: ISerializable with a version check, and a FAST binary layout that
    /// carries no version and no endface values.
    /// </summary>
    [Serializable]
    public class RawInspectionResult : ISerializable, IFASTSerializable
    {
        #region class vars

        /// <summary>
        /// Bumping this changes what older readers accept: the ISerializable constructor rejects
        /// any stream whose version is newer.
        /// </summary>
        public static readonly Version CurVersion = new Version("1.1");
        private Version version = CurVersion;

        #endregion

        #region CTOR

        /// <summary>
        /// FeatureMap is indexed [column, row], so the first dimension is width.
        /// </summary>
        public RawInspectionResult(int width, int height)
        {
            Features = new List<Feature>();
            FeatureMap = new short[width, height];
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the collection of features found in this result
        /// </summary>
        public IList<Feature> Features { get; private set; }

        /// <summary>
        /// Gets the feature map data
        /// </summary>
        public Int16[,] FeatureMap { get; private set; }

        /// <summary>
        /// Gets or sets the X coordinate (pixels) of the fiber 
        /// core (circle compensated) sample area.
        /// </summary>
        public double XHoleCenter { get; set; }

        /// <summary>
        /// Gets or sets the Y coordinate (pixels) of the fiber 
        /// core (circle compensated) sample area.
        /// </summary>
        public double YHoleCenter { get; set; }

        /// <summary>
        /// Gets or sets the X coordinate (pixels) of the fiber 
        /// glass.
        /// Glass Center
        /// </summary>
        public double XGlassCenterPix { get; set; }

        /// <summary>
        /// Gets or sets the Y coordinate (pixels) of the fiber 
        /// glass.
        /// Glass Center
        /// </summary>
        public double YGlassCenterPix { get; set; }

        /// <summary>
        /// Gets or sets the diameter (microns) of the fiber core 
        /// (circle compensated) sample area.
        /// Hole diameter
        /// </summary>
        public double HoleDiameter { get; set; }

        /// <summary>
        /// Gets or sets the core saturation percentage.
        /// </summary>
        public double MaxCoreSaturationPercent { get; set; }
        /// <summary>
        /// Filled from XML, the engine results and both serializers; MaxCoreSaturationPercent is
        /// read only from XML and is serialized by neither.
        /// </summary>
        public double CoreSaturationPercent { get; set; }

        /// <summary>
        /// Gets or sets where the edge of the epoxy bead was detected
        /// in a range of 0...1, where 0 is the glass and larger values increasingly more epoxy.
        /// </summary>
        public double EpoxyRingGap { get; set; }

        /// <summary>
        /// Gets or sets the physical to pixel ratio of the image
        /// used for this inspection.
        /// UMPerPixel
        /// </summary>
        public double UMPerPixel { get; set; }

        /// <summary>
        /// Nullable so a missing or unparsable endface value stays distinct from zero.
        /// </summary>
        public double? EndfaceCenterX { get; set; }

        public double? EndfaceCenterY { get; set; }

        public double? EndfaceDiameter { get; set; }

        #endregion

        /// <summary>
        /// Initializes a new <see cref="RawInspectionResult"/> instance with inspection results and a
        /// connector endface map.
        /// </summary>
        /// <param name="importXml">The xml to read the information from</param>
        /// <param name="magType">The magnification for the results</param>
        /// <param name="featureMap">The endface map</param>
        public RawInspectionResult(XmlDocument importXml, MagnificationType magType, PGMFile featureMap)
        {
            // Scalars are parsed first; BuildFeatures then reads child lists from the same node,
            // and a null node leaves an empty feature list.
            XmlNode rawRoot = ParseXmlInfo(importXml, magType);
            CopyFeatureMapFrom(featureMap);
            BuildFeatures(rawRoot);
        }

        /// <summary>
        /// Initializes a new <see cref="RawInspectionResult"/> instance with inspection results and a
        /// smart scope video image endface map.
        /// </summary>
        /// <param name="importXml">The xml to read the information from</param>
        /// <param name="magType">The magnification for the results</param>
        /// <param name="featureMap">The endface map</param>
        public RawInspectionResult(XmlDocument importXml, MagnificationType magType, SmartClassFiber.VideoImage featureMap)
        {
            XmlNode rawRoot = ParseXmlInfo(importXml, magType);
            CopyFeatureMapFrom(featureMap);
            BuildFeatures(rawRoot);
        }


        

        /// <summary>
        /// Processes all the features in the inspection result
        /// </summary>
        private void BuildFeatures(XmlNode rawNode)
        {

            // Always replaced, so the result never carries features from an earlier parse.
            Features = new List<Feature>();

            if (rawNode == null)
            {
                return;
            }

            //process scratches
            XmlNode rawScratches = rawNode.SelectSingleNode("Scratches");
            if (rawScratches != null)
            {
                foreach (XmlNode scratch in rawScratches.ChildNodes)
                {
                    var sch = new Scratch(scratch, true);
                    {
                        Features.Add(sch);
                    }
                }
            }

            //process particles
            XmlNode rawParticles = rawNode.SelectSingleNode("Particles");
            if (rawParticles != null)
            {
                foreach (XmlNode particle in rawParticles.ChildNodes)
                {
                    Defect def = new Defect(particle);
                    Features.Add(def);
                }
            }

            //show the features in the right order (by label)
            ((List<Feature>)Features).Sort((a, b) => a.Label.CompareTo(b.Label));
        }

        /// <summary>
        /// Converts the values encoded in an XML document into the members of this class.
        /// </summary>
        /// <param name="importXml">the document containing raw inspection results.</param>
        /// <param name="magType">The magnification for the results</param>
        private XmlNode ParseXmlInfo(XmlDocument importXml, MagnificationType magType)
        {
            // Only the RawInspectionResult node whose Magnification attribute matches the enum
            // name is used; if none matches, scalars keep their defaults.
            XmlNode rawRoot = importXml.SelectSingleNode("/InspectionSummary/RawInspectionResult[@Magnification = '" + magType.ToString() + "']");
            if (rawRoot != null)
            {
                //restore scalar values
                foreach (XmlNode node in rawRoot.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "XGlassPix":
                            // Missing or unparsable values fall back to 0.0; unrecognised element
                            // names are ignored.
                            XGlassCenterPix = MiscUtils.TryParseDouble(node.InnerText, 0.0);
                            break;
                        case "YGlassPix":
                            YGlassCenterPix = MiscUtils.TryParseDouble(node.InnerText, 0.0);
                            break;
                        case "HoleDiameterUM":
                            HoleDiameter = MiscUtils.TryParseDouble(node.InnerText, 0.0);
                            break;
                        case "CoreSaturationPercent":
                            CoreSaturationPercent = MiscUtils.TryParseDouble(node.InnerText, 0.0);
                            break;
                        case "MaxCoreSaturationPercent":
                            MaxCoreSaturationPercent = MiscUtils.TryParseDouble(node.InnerText, 0.0);
                            break;
                        case "UMPerPixel":
                            UMPerPixel = MiscUtils.TryParseDouble(node.InnerText, 0.0);
                            break;
                    }
                }
            }

            // The endface node is shared by both magnifications, so both results get the same
            // endface values.
            XmlNode endfaceRoot = importXml.SelectSingleNode("/InspectionSummary/Endface");
            if (endfaceRoot != null)
            {
                //restore scalar values
                foreach (XmlNode node in endfaceRoot.ChildNodes)
                {
                    double value;
                    switch (node.Name)
                    {
                        case "XUM":
                            // Parsed with the invariant culture; a failed parse leaves the property
                            // null.
                            if (double.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                EndfaceCenterX = value;
                            break;
                        case "YUM":
                            if (double.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                EndfaceCenterY = value;
                            break;
                        case "DiamUM":
                            if (double.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                EndfaceDiameter = value;
                            break;
                    }
                }
            }

            return rawRoot;

        }

        /// <summary>
        /// Initializes internal instance from inspection engine results.
        /// </summary>
        /// <param name="features">Nullable array of feature classes</param>
        /// <param name="results">The results structure</param>
        /// <param name="width">The width of the feature map region</param>
        /// <param name="height">The height of the feature map region</param>
        /// <param name="featureMap">Nullable array of feature map integers</param>
        /// <param name="nmPerPixel">nanos meter per pixel</param>
        internal RawInspectionResult(EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.Feature[] features, ANALYSIS_RESULTS results, uint width,
            uint height, Int32[] featureMap, float nmPerPixel)
        {
            // Must be allocated before CopyFeatureMapFrom(Int32[]), which takes its size from this
            // array.
            FeatureMap = new Int16[width, height];
            Features = new List<Feature>();

            XGlassCenterPix = results.XCenterPix;
            YGlassCenterPix = results.YCenterPix;
            // Converts pixels to microns. Example: 500 px at 250 nm/px gives 500 × 0.25 = 125 µm.
            HoleDiameter = results.FiberDiameterPix * (nmPerPixel / 1000d);
            CoreSaturationPercent = results.CoreSaturation;
            EpoxyRingGap = 0L;

            CopyFeatureMapFrom(featureMap);
            CopyFeatureListFrom(features);
        }

        /// <summary>
        /// Initializes the internal feature map data from the PGMFile class.
        /// </summary>
        /// <param name="featureMap">The file to obtain the data from</param>
        void CopyFeatureMapFrom(PGMFile featureMap)
        {
            if (featureMap != null)
            {
                try
                {
                    //copy the image map of features
                    FeatureMap = new Int16[featureMap.Width, featureMap.Height];

                    //get the data into a friendly format
                    Int16[] rawData = new Int16[featureMap.Width * featureMap.Height];
                    // A maximum grey value above 255 means two bytes per sample, decoded with the
                    // platform byte order; otherwise each byte is one sample.
                    if (featureMap.Color > 255)
                    {
                        for (int i = 0; i < featureMap.Data.Length; i += 2)
                        {
                            rawData[i / 2] = BitConverter.ToInt16(featureMap.Data, i);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < featureMap.Data.Length; i++)
                        {
                            rawData[i] = Convert.ToByte(featureMap.Data[i]);
                        }
                    }

                    //copy the rest of the file into the image map
                    CopyFeatures(rawData, FeatureMap.GetUpperBound(0) + 1, FeatureMap.GetUpperBound(1) + 1);
                }
                catch (Exception e)
                {
                    // A map that fails to decode is dropped to null and the error is logged rather
                    // than thrown.
                    FeatureMap = null;
                    FCProCore.Logger.Error(e);
                }
            }
        }

        /// <summary>
        /// Initializes the internal feature map data from the VideoImage class.
        /// </summary>
        /// <param name="featureMap">The file to obtain the data from</param>
        void CopyFeatureMapFrom(SmartClassFiber.VideoImage featureMap)
        {
            if (featureMap != null)
            {
                try
                {
                    //copy the image map of features
                    FeatureMap = new Int16[featureMap.Width, featureMap.Height];

                    //get the data into a friendly format
                    Int16[] rawData = new Int16[featureMap.Width * featureMap.Height];
                    // Samples are always read as two-byte values here, whatever the image's bytes
                    // per pixel.
                    for (int i = 0; i < featureMap.Image.Length; i += 2)
                    {
                        rawData[i / 2] = BitConverter.ToInt16(featureMap.Image, i);
                    }

                    //copy the rest of the file into the image map
                    int width = FeatureMap.GetUpperBound(0) + 1;
                    int height = FeatureMap.GetUpperBound(1) + 1;

                    CopyFeatures(rawData, width, height);
                }
                catch (Exception e)
                {
                    FeatureMap = null;
                    FCProCore.Logger.Error(e);
                }
            }
        }

        /// <summary>
        /// Converts raw stored codes to labels: set sign bit maps to 0, otherwise n maps to n−1 and
        /// 0 stays 0. Example: 5 becomes 4. Returns the largest label.
        /// </summary>
        private int CopyFeatures(Int16[] features, int w, int h)
        {
            int maxValue = 0;

            for (int row = 0; row < h; row++)
            {
                for (int col = 0; col < w; col++)
                {
                    // Raw data is row-major, while FeatureMap is indexed [column, row].
                    Int16 val = features[col + row * w];
                    // FC2 changes the 'code' n of a feature to n+1
                    // negative values signify these pixels are outside the circle
                    // positive values signify these pixels are inside the circle
                    // if the value is out of this range, then its probably a feature label
                    if ((val & 0x8000) == 0x8000)
                    {
                        FeatureMap[col, row] = 0;
                    }
                    else
                    {
                        FeatureMap[col, row] = (Int16)((val > 0) ? val - 1 : 0);
                    }
                    maxValue = Math.Max(maxValue, FeatureMap[col, row]);

                }
            }
            return maxValue;
        }

        /// <summary>
        /// Initializes the internal feature map data from FoundFeatureMap int[] array.
        /// </summary>
        /// <param name="featureMap">The int[] array to obtain the data from.</param>
        void CopyFeatureMapFrom(Int32[] featureMap)
        {
            if (featureMap == null)
                return;
            //copy the image map of features
            int width = FeatureMap.GetUpperBound(0) + 1;
            int height = FeatureMap.GetUpperBound(1) + 1;

            //copy the rest of the file into the image map
            int maxValue = 0;

            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    // Only the low 16 bits of each int are kept before the sign test.
                    Int16 val = (Int16)featureMap[col + row * width];
                    // FC2 changes the 'code' n of a feature to n+1
                    // negative values signify these pixels are outside the circle
                    // positive values signify these pixels are inside the circle
                    // if the value is out of this range, then its probably a feature label
                    if ((val & 0x8000) == 0x8000)
                    {
                        FeatureMap[col, row] = 0;
                    }
                    else
                    {
                        // Unlike CopyFeatures, a value of 1 also maps to 0 here; 2 becomes 1.
                        FeatureMap[col, row] = (Int16)((val > 1) ? val - 1 : 0);
                    }

                    maxValue = Math.Max(maxValue, FeatureMap[col, row]);

                }
            }
            FCProCore.Logger.DebugFormat("Max Feature Map Value = {0}", maxValue);
        }

        /// <summary>
        /// Initializes the internal feature list from the Feature[] array.
        /// </summary>
        /// <param name="features">The array to source the data from.</param>
        void CopyFeatureListFrom(EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.Feature[] features)
        {
            if (features != null)
            foreach (EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.Feature feature in features)
            {
                switch (feature.type)
                {
                    case EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.FeatureType.UNDEFINED:
                        // Undefined features are skipped; any other unlisted type also adds
                        // nothing.
                        continue;

                    case EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.FeatureType.PARTICLE:
                        Defect defect = new Defect(feature);
                        Features.Add(defect);
                        break;

                    case EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.FeatureType.SCRATCH:
                        Scratch scratch = new Scratch(feature, true);
                        Features.Add(scratch);
                        break;
                }
            }
            FCProCore.Logger.DebugFormat("Feature Count = {0}", Features.Count);
        }

        #region ISerializable
        protected RawInspectionResult(SerializationInfo info, StreamingContext context)
        {
            version = info.GetValue("Version", typeof(Version)) as Version;
            // Older versions load, with missing fields left at defaults; a newer version throws
            // instead of being read partially.
            if (version > CurVersion)
            {
                throw new IncompatibleFormatVersionException(typeof(RawInspectionResult), CurVersion, version);
            }

            Features = info.GetValue("Features", typeof(List<Feature>)) as List<Feature>;
            FeatureMap = info.GetValue("FeatureMap", typeof(Int16[,])) as Int16[,];

            XHoleCenter = info.GetDouble("XHoleCenter");
            YHoleCenter = info.GetDouble("YHoleCenter");
            XGlassCenterPix = info.GetDouble("XGlassCenterPix");
            YGlassCenterPix = info.GetDouble("YGlassCenterPix");
            HoleDiameter = info.GetDouble("HoleDiameter");
            CoreSaturationPercent = info.GetDouble("CoreSaturationPercent");
            EpoxyRingGap = info.GetDouble("EpoxyRingGap");

            // Endface values exist only from version 1.1 on; earlier streams leave them null.
            if (version == CurVersion)
            {
                EndfaceCenterX = (double?)info.GetValue("EndfaceCenterX", typeof(double?));
                EndfaceCenterY = (double?)info.GetValue("EndfaceCenterY", typeof (double?));
                EndfaceDiameter = (double?) info.GetValue("EndfaceDiameter", typeof (double?));
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", version);
            info.AddValue("Features", (List<Feature>)Features);
            info.AddValue("FeatureMap", FeatureMap);
            info.AddValue("XHoleCenter", XHoleCenter);
            info.AddValue("YHoleCenter", YHoleCenter);
            info.AddValue("XGlassCenterPix", XGlassCenterPix);
            info.AddValue("YGlassCenterPix", YGlassCenterPix);
            info.AddValue("HoleDiameter", HoleDiameter);
            info.AddValue("CoreSaturationPercent", CoreSaturationPercent);
            info.AddValue("EpoxyRingGap", EpoxyRingGap);
            info.AddValue("EndfaceCenterX", EndfaceCenterX);
            info.AddValue("EndfaceCenterY", EndfaceCenterY);
            info.AddValue("EndfaceDiameter", EndfaceDiameter);
        }
        #endregion

        #region IFASTSerializable Members

        public RawInspectionResult(BinaryReaderEx reader)
        {
            int featureCount = reader.ReadInt32();
            // A count of −1 is what FASTSerialize writes for a null list, and it leaves Features
            // null.
            if (featureCount >= 0)
            {
                Features = new List<Feature>();
                string featureClass;
                for (int i = 0; i < featureCount; i++)
                {
                    Feature feature = null;
                    featureClass = reader.ReadString();
                    if (featureClass == "Defect")
                    {
                        feature = new Defect(reader);
                    }
                    else if (featureClass == "Scratch")
                    {
                        feature = new Scratch(reader);
                    }
                    // An unrecognised class name adds a null entry, keeping the count matching
                    // what was written.
                    Features.Add(feature);
                }

            }

            // Field order must match FASTSerialize exactly, since the stream carries no names.
            FeatureMap = reader.Read2DInt16Array();

            XHoleCenter = reader.ReadDouble();
            YHoleCenter = reader.ReadDouble();
            XGlassCenterPix = reader.ReadDouble();
            YGlassCenterPix = reader.ReadDouble();
            HoleDiameter = reader.ReadDouble();
            CoreSaturationPercent = reader.ReadDouble();
            EpoxyRingGap = reader.ReadDouble();
        }

        public void FASTSerialize(BinaryWriterEx writer)
        {
            if (Features != null)
            {
                writer.Write(Features.Count);
                for (int i = 0; i < Features.Count; i++)
                {
                    if (Features[i] is Defect)
                    {
                        Defect defect = (Defect)Features[i];
                        writer.Write("Defect");
                        defect.FASTSerialize(writer);
                    }
                    else if (Features[i] is Scratch)
                    {
                        Scratch scratch = (Scratch)Features[i];
                        writer.Write("Scratch");
                        scratch.FASTSerialize(writer);
                    }
                    else
                    {
                        // Only the tag is written for other feature types, so the reader adds a
                        // null for them.
                        writer.Write("Unknown");
                    }
                }
            }
            else
            {
                writer.Write(-1);
            }

            writer.Write(FeatureMap);

            writer.Write(XHoleCenter);
            writer.Write(YHoleCenter);
            writer.Write(XGlassCenterPix);
            writer.Write(YGlassCenterPix);
            writer.Write(HoleDiameter);
            writer.Write(CoreSaturationPercent);
            writer.Write(EpoxyRingGap);
        }

        /// <summary>
        /// Builds a 2× zoom of the quarter-area window centred on the low-mag fiber circle, each
        /// source pixel becoming a 2×2 block. The loop copies two bytes per pixel.
        /// </summary>
        public static SmartClassFiber.VideoImage GetHighMagFeatureMap(EVTARA.FIT.FiberChek.Graphix.FCProImage lowMagImage, SmartClassFiber.VideoImage lowMagFeatureMap)
        {
            SmartClassFiber.VideoImage highMagFeatureMap = new SmartClassFiber.VideoImage(
                lowMagFeatureMap.Width, lowMagFeatureMap.Height, lowMagFeatureMap.BytesPerPixel);
            int w = highMagFeatureMap.Width;
            int h = highMagFeatureMap.Height;
            int bpp = highMagFeatureMap.BytesPerPixel;
            // The centre is normalised and multiplied back by size below, so it ends up in pixels
            // again.
            double xCenter = (double)((EVTARA.FIT.FiberChek.Graphix.Circle)lowMagImage.Metadata.FiberCircle).XCenter / w;
            double yCenter = (double)((EVTARA.FIT.FiberChek.Graphix.Circle)lowMagImage.Metadata.FiberCircle).YCenter / h;


            int left = (int)Math.Max(0, (xCenter * w) - (w / 4));
            int top = (int)Math.Max(0, (yCenter * h) - (h / 4));

            // Clamps the window so a w/2 by h/2 region stays inside the image. Example: w=640,
            // centre x=600 gives left 440, clamped to 320.
            left = Math.Min(left, w - (w / 2));
            int adjustedTop = Math.Min(top, h - (h / 2));

            int rowOffset = w * bpp;
            int firstRow = adjustedTop;
            int endRow = adjustedTop + h / 2;
            int firstCol = left * bpp;
            int endCol = firstCol + ((w / 2) * bpp);
            int lineNumber = 0;
            int fOffset = ((firstRow) * rowOffset);
            for (int i = firstRow; i < endRow; i++)
            {
                for (int j = firstCol; j < endCol; j += bpp)
                {
                    byte pixel0 = lowMagFeatureMap.Image[fOffset + j];
                    byte pixel1 = lowMagFeatureMap.Image[fOffset + j + 1];
                    highMagFeatureMap.Image[lineNumber] = pixel0;
                    highMagFeatureMap.Image[lineNumber + 1] = pixel1;
                    highMagFeatureMap.Image[lineNumber + 2] = pixel0;
                    highMagFeatureMap.Image[lineNumber + 3] = pixel1;
                    int line2 = rowOffset + lineNumber;
                    highMagFeatureMap.Image[line2] = pixel0;
                    highMagFeatureMap.Image[line2 + 1] = pixel1;
                    highMagFeatureMap.Image[line2 + 2] = pixel0;
                    highMagFeatureMap.Image[line2 + 3] = pixel1;
                    // Each source pixel fills four bytes of two output rows; skipping rowOffset
                    // below steps over the second row already written.
                    lineNumber += 4;
                }
                lineNumber += rowOffset;
                fOffset += rowOffset;
            }
            return highMagFeatureMap;
        }

        #endregion
    }
}
