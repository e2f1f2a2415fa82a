using System.Collections.Generic;

namespace EVTARA.FIT.ENI
{
    /// <summary>
    /// Defines message types for the Tier 1 app.
    /// </summary>
    public static class Tier1AppMessageTypes
    {
        /// <summary>
        /// Get wavelength result
        /// </summary>
        public const string GetWavelengthResult = "GetWavelengthResult";
    }

    /// <summary>
    /// Defines API to communicate with the Tier 1 app on Tier 2 ENI devices.
    /// </summary>    
    public interface ITier1App : IStorageApp
    {
        /// <summary>
        /// Gets the measurement for the specified storage name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        TIER1.WavelengthResult GetWavelengthResult( StorageName name );

        /// <summary>
        /// Gets all the measurement results in the specified project.
        /// </summary>
        /// <param name="projectName">Name of the project.</param>
        /// <returns></returns>
        IList<Tier1Measurement> GetMeasurements( string projectName );
    }
}
