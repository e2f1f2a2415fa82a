using System.Collections.Generic;

namespace EVTARA.FIT.ENI
{
    /// <summary>
    /// Defines message types for the Loss app.
    /// </summary>
    public static class LossAppMessageTypes
    {
        /// <summary>
        /// Get loss reading
        /// </summary>
        public const string GetLossReading = "GetLossReading";
    }

    /// <summary>
    /// Defines API to communicate with the Loss app on ENI devices.
    /// </summary>
    public interface ILossApp : IStorageApp
    {
        /// <summary>
        /// Gets the reading for the specified storage name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        LossReading GetReading( StorageName name );

        /// <summary>
        /// Gets all readings in the specified project.
        /// </summary>
        /// <param name="projectName">Name of the project.</param>
        /// <returns></returns>
        IList<LossReading> GetReadings( string projectName );
    }
}
