using EVTARA.FIT.FiberChek.Application.StrataSync;

namespace EVTARA.FIT.Zalronex
{
    /// <summary>
    /// Settings of the StrataSync REST client. BaseUrl is the server address without the API
    /// path; call <see cref="StrataSyncAPI.Configure"/> after changing it.
    /// </summary>
    public static class StrataSyncConfig
    {
        static StrataSyncConfig()
        {
            BaseUrl = Constants.BaseUrl_Production;
            ClientID = Constants.ClientID_Production;
            ClientSecret = Constants.ClientSecret_Production;
            CheckConnectionTimeout = 5000;
        }

        public static string BaseUrl { get; set; }

        public static string ClientID { get; set; }

        public static string ClientSecret { get; set; }

        /// <summary>
        /// Time allowed for the connectivity probe, in milliseconds.
        /// </summary>
        public static int CheckConnectionTimeout { get; set; }

        /// <summary>
        /// Local folder that artifact file URIs are given relative to; null or empty sends full paths.
        /// </summary>
        public static string FileSystemRootDir { get; set; }
    }
}
