using System.IO;

namespace EVTARA.FIT.Logging.Viewer.Properties
{
    /// <summary>
    /// The program's embedded resources.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The default Settings.json (Properties/DefaultSettings.json), written next to the
        /// executable when no settings file is there.
        /// </summary>
        internal static byte[] DefaultSettings
        {
            get
            {
                using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("EVTARA.FIT.Logging.Viewer.Properties.DefaultSettings.json"))
                using (var buffer = new MemoryStream())
                {
                    stream.CopyTo(buffer);
                    return buffer.ToArray();
                }
            }
        }
    }
}
