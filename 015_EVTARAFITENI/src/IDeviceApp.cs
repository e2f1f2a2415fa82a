namespace EVTARA.FIT.ENI
{
    /// <summary>
    /// Defines device app
    /// </summary>
    public interface IDeviceApp
    {
        /// <summary>
        /// Name of the test application on the device
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is supported.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is supported; otherwise, <c>false</c>.
        /// </value>
        bool IsSupported { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is selected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        bool IsSelected { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is known.
        /// Known indicates that the device is known to the client (may be old firmware).
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is known; otherwise, <c>false</c>.
        /// </value>
        bool IsKnown { get; }
    }
}
