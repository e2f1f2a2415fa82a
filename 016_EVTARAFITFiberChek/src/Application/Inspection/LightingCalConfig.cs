using System;
using EVTARA.FIT.FiberChek.Microscopes;
using System.Linq;
using System.Collections.Generic;
using EVTARA.FIT.Zalronex;
using Newtonsoft.Json;
using System.IO;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    /// <summary>
    /// Contains lighting calibration settings that are configurable at run time without needing to rebuild the app.
    /// You can change settings in a JSON file.
    /// Note: This class's member config classes have default values for every property, that is why this entire class can 
    /// be deserialized from a JSON file that just has a subset of the config values that you want to change.
    /// Ultimately, if a JSON file has no content, this class will remain at its default values.
    /// </summary>
    public class LightingCalConfig
    {
        /// <summary>
        /// Every section is created here so that each one exists even when the JSON file leaves it
        /// out, because the deserializer fills these existing objects rather than replacing them.
        /// </summary>
        public LightingCalConfig()
        {
            CircleFinder = new CircleFinderConfig();
            HistogramCalculator = new HistogramCalculatorConfig();
            HistogramProcessor = new HistogramProcessorConfig();
            ExposureFinder = new ExposureFinderConfig();
        }

        /// <summary>
        /// Canny Edge Detector, Hough Circle Finder and Canny Edge Finder parameters
        /// </summary>
        public CircleFinderConfig CircleFinder { get; private set; }

        /// <summary>
        /// Histogram Calculator parameters
        /// </summary>
        public HistogramCalculatorConfig HistogramCalculator { get; private set; }

        /// <summary>
        /// Histogram Processor parameters
        /// </summary>
        public HistogramProcessorConfig HistogramProcessor { get; private set; }

        /// <summary>
        /// Exposure Finder parameters
        /// </summary>
        public ExposureFinderConfig ExposureFinder { get; private set; }

        /// <summary>
        /// Overwrites the parameters in the given lighting calibrator instance with the values in this config object.
        /// Note, if you want to use the default values for any of the properties, then call the ILightingCalibrator.Reset() method on
        /// the instance before calling this one.
        /// </summary>
        public void CopyTo(ILightingCalibrator lightingCal)
        {
            CircleFinder.CopyTo(lightingCal.CircleFinder);
            HistogramCalculator.CopyTo(lightingCal.HistogramCalculator);
            // HistogramProcessor is skipped when the calibrator has none, so the other three
            // sections are still copied and its value here stays as it was.
            if (lightingCal.HistogramProcessor != null)
                HistogramProcessor.CopyTo(lightingCal.HistogramProcessor);
            ExposureFinder.CopyTo(lightingCal.ExposureFinder);
        }

        /// <summary>
        /// Reads the calibrator's current parameters into this config, the reverse of CopyTo. The
        /// skipDefaultValues flag is passed to every section unchanged, and the flag's effect is
        /// decided inside each section's CopyFrom.
        /// </summary>
        public void CopyFrom(ILightingCalibrator lightingCal, bool skipDefaultValues = true)
        {
            CircleFinder.CopyFrom(lightingCal.CircleFinder, skipDefaultValues);
            HistogramCalculator.CopyFrom(lightingCal.HistogramCalculator, skipDefaultValues);
            // With no HistogramProcessor on the calibrator, this config keeps its own
            // HistogramProcessor values, which are then written out by SaveToFile as they are.
            if (lightingCal.HistogramProcessor != null)
                HistogramProcessor.CopyFrom(lightingCal.HistogramProcessor, skipDefaultValues);
            ExposureFinder.CopyFrom(lightingCal.ExposureFinder, skipDefaultValues);
        }

        /// <summary>
        /// Reads in config settings from a JSON file.
        /// If the file has any Json errors, a JsonReaderException will be thrown.
        /// </summary>
        public static LightingCalConfig LoadFromFile(string filePath)
        {
            var str = File.ReadAllText(filePath);
            // The same JsonSettings.NewDefault(false) is used here and in SaveToFile so that a
            // file written by this class is read back with matching settings.
            return JsonConvert.DeserializeObject<LightingCalConfig>(str, JsonSettings.NewDefault(false));
        }

        /// <summary>
        /// JSON files do not support comments, so make sure your JSON file is clean!
        /// </summary>
        public void SaveToFile(string filePath)
        {
            // Indented output keeps the saved file easy to edit by hand, so a subset of values can
            // be copied into a new file.
            var str = JsonConvert.SerializeObject(this, Formatting.Indented, JsonSettings.NewDefault(false));
            File.WriteAllText(filePath, str);
        }
    }
}
