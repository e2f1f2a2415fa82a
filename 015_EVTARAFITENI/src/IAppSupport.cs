namespace EVTARA.FIT.ENI
{
    /// <summary>
    /// Defines the device's supported test applications
    /// </summary>
    public interface IAppSupport
    {
        /// <summary>
        /// Gets a value indicating whether MScope app is supported.
        /// </summary>
        /// <value>
        /// <c>true</c> if MScope app is supported; otherwise, <c>false</c>.
        /// </value>
        bool MScope { get; }

        /// <summary>
        /// Gets a value indicating whether PCM app is supported.
        /// </summary>
        /// <value>
        /// <c>true</c> if PCM app is supported; otherwise, <c>false</c>.
        /// </value>
        bool PCM { get; }

        /// <summary>
        /// Gets a value indicating whether BBPow app is supported.
        /// </summary>
        /// <value>
        /// <c>true</c> if BBPow app is supported; otherwise, <c>false</c>.
        /// </value>
        bool BBPow { get; }

        /// <summary>
        /// Gets a value indicating whether PON app is supported.
        /// </summary>
        /// <value>
        /// <c>true</c> if PON app is supported; otherwise, <c>false</c>.
        /// </value>
        bool PON { get; }

        /// <summary>
        /// Gets a value indicating whether Loss app is supported.
        /// </summary>
        /// <value>
        /// <c>true</c> if Loss app is supported; otherwise, <c>false</c>.
        /// </value>
        bool Loss { get; }

        /// <summary>
        /// Gets a value indicating whether ReturnLoss app is supported.
        /// </summary>
        /// <value>
        /// <c>true</c> if Return Loss app is supported; otherwise, <c>false</c>.
        /// </value>
        bool ReturnLoss { get; }

        /// <summary>
        /// Gets a value indicating whether Tier 1 app is supported.
        /// </summary>
        /// <value>
        /// <c>true</c> if Tier 1 app is supported; otherwise, <c>false</c>.
        /// </value>
        bool Tier1 { get; }

        /// <summary>
        /// Gets a value indicating whether MFR app is supported.
        /// </summary>
        /// <value>
        /// <c>true</c> if MFR app is supported; otherwise, <c>false</c>.
        /// </value>
        bool Tier1MFR { get; }
    }
}
