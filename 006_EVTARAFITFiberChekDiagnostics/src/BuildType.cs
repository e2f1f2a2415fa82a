namespace EVTARA.FIT.FiberChek.Diagnostics {
    
    /// <summary>
    /// Represents various types of software builds.
    /// </summary>
    public enum BuildType {
        /// <summary>
        /// Represents a release build.
        /// </summary>
        Release,

        /// <summary>
        /// Represents a release candidate build
        /// </summary>
        RC,

        /// <summary>
        /// Represents a prerelease build, also known as a Beta build.
        /// </summary>
        Beta,

        /// <summary>
        /// Represents an internal-use build, also known as an Alpha build.
        /// </summary>
        Alpha,

        /// <summary>
        /// Represents a development build that only software developers use.
        /// </summary>
        Custom
    }
}
