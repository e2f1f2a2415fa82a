using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EVTARA.FIT.ENI
{
    /// <summary>
    /// Defines message types for the PON app.
    /// </summary>
    public static class PONAppMessageTypes
    {
        /// <summary>
        /// Supported wavelengths count
        /// </summary>
        public const string SupportedWavelengthsCount = "SupportedWavelengthsCount";
        /// <summary>
        /// Supported wavelengths
        /// </summary>
        public const string SupportedWavelengths = "SupportedWavelengths";
        /// <summary>
        /// Wavelength power range
        /// </summary>
        public const string WavelengthPowerRange = "WavelengthPowerRange";
        /// <summary>
        /// Threshold set names
        /// </summary>
        public const string ThresholdSetNames = "ThresholdSetNames";
        /// <summary>
        /// Selected threshold set name
        /// </summary>
        public const string SelectedThresholdSetName = "SelectedThresholdSetName";
        /// <summary>
        /// Current thresholds
        /// </summary>
        public const string CurrentThresholds = "CurrentThresholds";
        /// <summary>
        /// Save threshold set
        /// </summary>
        public const string SaveThresholdSet = "SaveThresholdSet";
        /// <summary>
        /// Delete threshold set
        /// </summary>
        public const string DeleteThresholdSet = "DeleteThresholdSet";
        /// <summary>
        /// Get single reading
        /// </summary>
        public const string GetSingleReading = "GetSingleReading";
    }

    /// <summary>
    /// Defines PON threshold evaluation results.
    /// </summary>
    public enum PONThresholdEval
    {
        /// <summary>
        /// Over threshold
        /// </summary>
        Over = 0,
        /// <summary>
        /// Pass
        /// </summary>
        Pass = 1,
        /// <summary>
        /// Warning
        /// </summary>
        Warn = 2,
        /// <summary>
        /// Fail
        /// </summary>
        Fail = 3
    }

    /// <summary>
    /// Defines API to communicate with the PON app on ENI devices.
    /// </summary>
    public interface IPONApp : IStorageApp
    {
        /// <summary>
        /// Gets the supported wavelengths.
        /// </summary>
        ReadOnlyCollection<int> SupportedWavelengths { get; }

        /// <summary>
        /// Gets the supported wavelength infos.
        /// </summary>
        ReadOnlyCollection<PONWavelengthInfo> SupportedWavelengthInfos { get; }

        /// <summary>
        /// Gets or sets the name of the selected threshold set.
        /// </summary>
        string SelectedThresholdSetName { get; set; }

        /// <summary>
        /// Gets the threshold set names.
        /// </summary>
        /// <returns></returns>
        IEnumerable<string> GetThresholdSetNames();

        /// <summary>
        /// Gets the selected threshold set.
        /// </summary>
        /// <returns></returns>
        PONThresholdSet GetSelectedThresholdSet();

        /// <summary>
        /// Gets the current thresholds.
        /// </summary>
        /// <returns></returns>
        IList<PONWavelengthThresholds> GetCurrentThresholds();

        /// <summary>
        /// Gets all threshold sets.
        /// </summary>
        /// <returns></returns>
        IEnumerable<PONThresholdSet> GetAllThresholdSets();

        /// <summary>
        /// Saves the threshold set.
        /// </summary>
        /// <param name="set">The threshold set.</param>
        /// <returns></returns>
        bool SaveThresholdSet( PONThresholdSet set );

        /// <summary>
        /// Deletes the threshold set.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        bool DeleteThresholdSet( string name );

        /// <summary>
        /// Gets all readings in the specified project.
        /// </summary>
        /// <param name="projectName">Name of the project.</param>
        /// <returns></returns>
        IList<PONReadingTuple> GetReadings( string projectName );

        /// <summary>
        /// Gets the single reading for the specified storage name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        PONReading GetSingleReading( StorageName name );
    }
}
