using System;
using System.Collections.Generic;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.ENI
{
    /// <summary>
    /// Defines message types for the BBPow app.
    /// </summary>
    public static class BBPowAppMessageTypes
    {
        /// <summary>
        /// Wavelength range
        /// </summary>
        public const string WavelengthRange = "WavelengthRange";
        /// <summary>
        /// Power range
        /// </summary>
        public const string PowerRange = "PowerRange";
        /// <summary>
        /// Get wavelengths
        /// </summary>
        public const string GetWavelengths = "GetWavelengths";
        /// <summary>
        /// Add wavelength
        /// </summary>
        public const string AddWavelength = "AddWavelength";
        /// <summary>
        /// Remove wavelength
        /// </summary>
        public const string RemoveWavelength = "RemoveWavelength";
        /// <summary>
        /// Get wavelength references
        /// </summary>
        public const string GetWavelengthReferences = "GetWavelengthReferences";
        /// <summary>
        /// Set wavelength reference
        /// </summary>
        public const string SetWavelengthReference = "SetWavelengthReference";
        /// <summary>
        /// Get wavelength limits
        /// </summary>
        public const string GetWavelengthLimits = "GetWavelengthLimits";
        /// <summary>
        /// Set wavelength limit
        /// </summary>
        public const string SetWavelengthLimit = "SetWavelengthLimit";
        /// <summary>
        /// Get wavelength visibilities
        /// </summary>
        public const string GetWavelengthVisibilities = "GetWavelengthVisibilities";
        /// <summary>
        /// Set wavelength visibility
        /// </summary>
        public const string SetWavelengthVisibility = "SetWavelengthVisibility";
        /// <summary>
        /// Get BBPow reading
        /// </summary>
        public const string GetBBPowReading = "GetBBPowReading";
    }

    /// <summary>
    /// Defines API to communicate with the BBPow app on ENI devices.
    /// </summary>
    public interface IBBPowApp : IStorageApp, IDisposable
    {
        /// <summary>
        /// Gets the wavelength range.
        /// </summary>
        Range<int> WavelengthRange { get; }

        /// <summary>
        /// Gets the power range.
        /// </summary>
        Range<double> PowerRange { get; }

        /// <summary>
        /// Gets the wavelengths.
        /// </summary>
        /// <returns></returns>
        IList<int> GetWavelengths();

        /// <summary>
        /// Adds the wavelength.
        /// </summary>
        /// <param name="value">The wavelength.</param>
        /// <returns></returns>
        bool AddWavelength( int value );

        /// <summary>
        /// Removes the wavelength.
        /// </summary>
        /// <param name="value">The wavelength.</param>
        /// <returns></returns>
        bool RemoveWavelength( int value );

        /// <summary>
        /// Gets the wavelength references.
        /// </summary>
        /// <returns></returns>
        IDictionary<int, double> GetWavelengthReferences();

        /// <summary>
        /// Sets the wavelength reference.
        /// </summary>
        /// <param name="wavelength">The wavelength.</param>
        /// <param name="reference">The reference.</param>
        /// <returns></returns>
        bool SetWavelengthReference( int wavelength, double reference );

        /// <summary>
        /// Gets the wavelength limits.
        /// </summary>
        /// <returns></returns>
        IDictionary<int, double> GetWavelengthLimits();

        /// <summary>
        /// Sets the wavelength limit.
        /// </summary>
        /// <param name="wavelength">The wavelength.</param>
        /// <param name="limit">The limit.</param>
        /// <returns></returns>
        bool SetWavelengthLimit( int wavelength, double limit );

        /// <summary>
        /// Gets the wavelength visibilities.
        /// </summary>
        /// <returns></returns>
        IDictionary<int, bool> GetWavelengthVisibilities();

        /// <summary>
        /// Sets the wavelength visibility.
        /// </summary>
        /// <param name="wavelength">The wavelength.</param>
        /// <param name="isVisible">if set to <c>true</c> the wavelength is visible.</param>
        /// <returns></returns>
        bool SetWavelengthVisibility( int wavelength, bool isVisible );

        /// <summary>
        /// Gets the wavelength table.
        /// </summary>
        /// <returns></returns>
        OPMWavelengthTable GetWavelengthTable();

        /// <summary>
        /// Sets the wavelength table.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <returns></returns>
        bool SetWavelengthTable( OPMWavelengthTable table );

        /// <summary>
        /// Gets the reading for the specified storage name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        BBPowReading GetReading( StorageName name );

        /// <summary>
        /// Gets all readings in the specified project.
        /// </summary>
        /// <param name="projectName">Name of the project.</param>
        /// <returns></returns>
        IList<BBPowReading> GetReadings( string projectName );
    }
}
