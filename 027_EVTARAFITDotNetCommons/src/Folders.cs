/*
 * Read-only properties that ask the runtime for a standard folder path on every access, so nothing
 * is cached and each result follows the current user and platform.
 */
using System;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Well-known folders of the current user and machine.
    /// </summary>
    public static class Folders
    {
        /// <summary>
        /// Environment.GetFolderPath returns an empty string when the folder does not exist on the
        /// platform.
        /// </summary>
        public static string Desktop { get { return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory); } }
        public static string MyDocuments { get { return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); } }
        public static string CommonAppData { get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData); } }
        public static string LocalAppData { get { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData); } }
        public static string AppData { get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); } }
        public static string ProgramFiles { get { return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles); } }
        /// <summary>
        /// Path.GetTempPath returns its path with a trailing directory separator.
        /// </summary>
        public static string Temp { get { return System.IO.Path.GetTempPath(); } }
    }
}
