/*
 * Evaluates an inspection against a profile's zone rules. The profile zones and the raw result's
 * scratches and defects are copied into interop structs and passed to the native
 * EvaluateZoneRules, and the zones and per-zone results are wrapped in an EvaluationResult. After
 * the native call the raw result's feature list is rebuilt from the returned structs. Core
 * saturation and epoxy ring gap are then checked on the managed side. The three-argument Execute
 * runs this once per magnification and, when both are given, once more over the two feature sets
 * together, keeping each outcome in the public result properties.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Profiles;

namespace EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport
{
    public class CLibEvaluationEngine
    {
        /// <summary>
        /// Features, zones and zone results are marshalled in and out, so values the native side
        /// writes, such as each feature's Passes, are copied back into the managed arrays; both
        /// callers size zoneResults to the zone count.
        /// </summary>
        [DllImport("EvalEngine.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
        private static extern int EvaluateZoneRules([In, Out]Feature[] features, Int32 numFeatures, [In, Out]Zone[] zones, [In, Out]ZoneResult[] zoneResults, Int32 numZones);

        /// <summary>
        /// Returns a feature count and a pointer to a native array; TestGetFeatures hands the same
        /// pointer back to ReleaseFeatures once it has read the elements.
        /// </summary>
        [DllImport("EvalEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetFeatures([Out]out IntPtr features);

        [DllImport("EvalEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void ReleaseFeatures(out IntPtr features);

        private static log4net.ILog Logger = log4net.LogManager.GetLogger("CLibEvaluationEngine");

        // for unit testing
        public static void TestGetFeatures()
        {
            IntPtr features = IntPtr.Zero;
            int count = GetFeatures(out features);
            int size = Marshal.SizeOf(typeof(Feature));
            for (int i = 0; i < count; i++)
            {
                // Element i sits i * SizeOf(Feature) bytes past the array start, so with a 40-byte
                // struct the third element is read at offset 80.
                Feature feature = (Feature)Marshal.PtrToStructure(new IntPtr(features.ToInt32() + (i*size)), typeof(Feature));
            }
            ReleaseFeatures(out features);
        }

        /// <summary>
        /// Set only by the three-argument Execute, which clears all three at the start of each
        /// call.
        /// </summary>
        public EvaluationResult LowMagEvalResult { get; private set; }
        public EvaluationResult HighMagEvalResult { get; private set; }
        public EvaluationResult CombinedEvalResult { get; private set; }

        public EvaluationResult Execute(InspectionProfile profile, RawInspectionResult rawResult)
        {
            Feature[] features = BuildFeatureList(rawResult);
            Zone[] zones = BuildZoneList(profile);
            // One result slot per zone, filled in place by the native call.
            ZoneResult[] zoneResults = new ZoneResult[zones.Length];
            EvaluateZoneRules(features, features.Length, zones, zoneResults, zones.Length);
            EvaluationResult evalResult = new EvaluationResult(zones, zoneResults);
            // Runs after the native call so the pass flags it set are carried into the rebuilt raw
            // features; this replaces the contents of rawResult.Features.
            UpdateRawFeatureList(features, rawResult);

            // A value equal to the limit passes: with a maximum of 5 and a measured 5, the check
            // is true.
            evalResult.PassesCoreSaturation = profile.Criteria.MaxCoreSaturationPercent >= rawResult.CoreSaturationPercent;
            evalResult.PassesEpoxyRingGap = profile.Criteria.MaxEpoxyRingGap >= rawResult.EpoxyRingGap;
            // The overall pass needs the zone-rule verdict from EvaluationResult and both managed
            // checks.
            evalResult.PassesAll = evalResult.PassesAll && evalResult.PassesCoreSaturation && evalResult.PassesEpoxyRingGap;

            return evalResult;
        }

        public EvaluationResult Execute(InspectionProfile profile, RawInspectionResult lowRawResults, RawInspectionResult highRawResults)
        {
            // Cleared first so results from an earlier call never survive; with both inputs null
            // the method returns null.
            LowMagEvalResult = null;
            HighMagEvalResult = null;
            CombinedEvalResult = null;

            if (lowRawResults != null)
            {
                LowMagEvalResult = Execute(profile, lowRawResults);
                CombinedEvalResult = LowMagEvalResult;
            }

            if (highRawResults != null)
            {
                HighMagEvalResult = Execute(profile, highRawResults);
                CombinedEvalResult = HighMagEvalResult;
            }

            if (lowRawResults != null && highRawResults != null)
            {
                // Features from both magnifications are evaluated together, low ones first,
                // against a fresh zone list; the raw results are not rewritten from this pass, so
                // their feature flags stay those of the separate runs.
                var featureList = new List<Feature>();
                featureList.AddRange(BuildFeatureList(lowRawResults));
                featureList.AddRange(BuildFeatureList(highRawResults));
                Zone[] zones = BuildZoneList(profile);
                var zoneResults = new ZoneResult[zones.Length];
                var features = featureList.ToArray();
                EvaluateZoneRules(features, features.Length, zones, zoneResults, zones.Length);
                CombinedEvalResult = new EvaluationResult(zones, zoneResults);
                     // Saturation and epoxy gap are not measured again for the combined view; each
                     // must have passed in both separate runs.
                     CombinedEvalResult.PassesCoreSaturation =
                        LowMagEvalResult.PassesCoreSaturation && HighMagEvalResult.PassesCoreSaturation;
                    CombinedEvalResult.PassesEpoxyRingGap =
                        LowMagEvalResult.PassesEpoxyRingGap && HighMagEvalResult.PassesEpoxyRingGap;
                    CombinedEvalResult.PassesAll = CombinedEvalResult.PassesAll && CombinedEvalResult.PassesCoreSaturation &&
                                                  CombinedEvalResult.PassesEpoxyRingGap;
            }

            return CombinedEvalResult;
        }

        /// <summary>
        /// Clears the raw list and refills it in array order, wrapping particles as Defect and
        /// scratches as Scratch, and logs at debug level each added feature whose Passes is false.
        /// </summary>
        private void UpdateRawFeatureList(Feature[] features, RawInspectionResult rawResult)
        {
            rawResult.Features.Clear();
            for (var i = 0; i < features.Length; i++)
            {
                var feature = features[i];
                switch (feature.type)
                {
                    case FeatureType.PARTICLE:
                        {
                            rawResult.Features.Add(new Defect(feature));
                        }
                        break;
                    case FeatureType.SCRATCH:
                        {
                            rawResult.Features.Add(new Scratch(feature));
                        }
                        break;
                }
                if (rawResult.Features[rawResult.Features.Count - 1].Passes == false)
                {
                    Logger.Debug("Failed");
                }
            }
        }

        /// <summary>
        /// Reads the profile's Zones by index from 0 to NumberOfZones - 1, in order, and CopyFrom
        /// marks each copied zone as active.
        /// </summary>
        private Zone[] BuildZoneList(InspectionProfile profile)
        {
            var zoneList = new List<Zone>();
            int numZones = profile.Criteria.NumberOfZones;
            for (int i = 0; i < numZones; i++)
            {
                var zone = new Zone();
                InspectionZone inspectionZone = profile.Criteria.Zones[i];
                zone.CopyFrom(inspectionZone);
                zoneList.Add(zone);
            }

            return zoneList.ToArray();
        }

        private Feature[] BuildFeatureList(string fileName)
        {
            var features = new List<Feature>();
            var dataSet = new DataSet();
            var readerSettings = new XmlReaderSettings();
            readerSettings.DtdProcessing = DtdProcessing.Ignore;
            readerSettings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(fileName, readerSettings))
            {
                dataSet.ReadXml(reader);
            }
            DataTable particleTable = dataSet.Tables["Particle"];
            foreach (DataRow row in particleTable.Rows)
            {
                var feature = new Feature();
                feature.MaxRadiusUM = (float)(Convert.ToDouble(row["MaxRadiusUM"].ToString()));
                feature.MinRadiusUM = (float)(Convert.ToDouble(row["MinRadiusUM"].ToString()));
                feature.particleData.AreaUM2 = (float)(Convert.ToDouble(row["AreaUM2"].ToString()));
                feature.particleData.DiameterUM = (float)(Convert.ToDouble(row["DiameterUM"].ToString()));
                feature.particleData.Kind = row["Kind"].ToString() == "Dirt" ? ParticleType.DIRT : ParticleType.CHIP;
                feature.particleData.MaxRadiusHoleUM = (float)(Convert.ToDouble(row["MaxRadiusHoleUM"].ToString()));
                feature.particleData.MinRadiusHoleUM = (float)(Convert.ToDouble(row["MinRadiusHoleUM"].ToString()));
                feature.particleData.XCentroidUM = (float)(Convert.ToDouble(row["XCentroidUM"].ToString()));
                feature.particleData.YCentroidUM = (float)(Convert.ToDouble(row["YCentroidUM"].ToString()));
                feature.Passes = 0;
                feature.type = FeatureType.PARTICLE;
                features.Add(feature);
            }

            return features.ToArray();
        }

        /// <summary>
        /// Only Scratch and Defect entries become native features; any other raw feature kind is
        /// left out, and because UpdateRawFeatureList clears the list it is also gone from
        /// rawResult after Execute.
        /// </summary>
        private Feature[] BuildFeatureList(RawInspectionResult rawResult)
        {
            var features = new List<Feature>();
            foreach (var rawFeature in rawResult.Features)
            {
                if (rawFeature is Scratch || rawFeature is Defect)
                {
                    var feature = new Feature();
                    feature.CopyFrom(rawFeature);
                    features.Add(feature);
                }
            }

            return features.ToArray();
        }
    }
}
