/*
 * Reads a paths.txt of key=value lines from the sync-agent folder under Program Files into a
 * SyncAgentPaths instance, and shares two of its folders through static properties. The static
 * constructor runs once, before the class is first used, and calls LoadFrom. LoadFrom passes each
 * line to ParseLine. It then expands the customer work-order and XML folders into WOFDir and
 * AlmeTraXmlDir and gives the expanded user-properties path to WOFData.ParseStaticUserXml. Without
 * the sync-agent folder, AlmeTraXmlDir falls back to a desktop folder and WOFDir stays null; if
 * the folder exists but has no paths.txt, both stay null.
 */
using System;
using System.IO;
using System.Linq;
using EVTARA.FIT.FiberChek.BT;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.BT
{
    /// <summary>
    /// Holds the settings read from a paths.txt of key=value lines. The static constructor loads
    /// the installed sync-agent folder once and fills the static WOFDir and AlmeTraXmlDir.
    /// </summary>
    public class SyncAgentPaths
    {
        #region XML Constants

        /// <summary>
        /// Keys are matched exactly, case-sensitively and without trimming, against the text before
        /// '=' in each line, so a line "locLogDir = x" matches nothing because of the spaces.
        /// </summary>
        public const String tagbtLocUserProperties = "btLocUserProperties";
        public const String taglocCustomerWoDir = "locCustomerWoDir";
        public const String taglocConfigsDir = "locConfigsDir";
        public const String taglocLogDir = "locLogDir";
        public const String taglocTxtDir = "locTxtDir";
        public const String taglocWoCopyDir = "locWoCopyDir";
        public const String taglocWoDir = "locWoDir";
        public const String taglocXmlDir = "locXmlDir";
        public const String taglocTmpDir = "locTmpDir";
        public const String taglocAgentProps = "locAgentProps";
        public const String taglocCustomerTxtDir = "locCustomerTxtDir";
        public const String taglocCustomerXmlDir = "locCustomerXmlDir";
        public const String taglocTestSetLicenseDir = "locTestSetLicenseDir";
        public const String taglocFirmwareTxt = "locFirmwareTxt";
        public const String taglocScriptsTxt = "locScriptsTxt";
        public const String taglocScriptsDir = "locScriptsDir";
        public const String tagoverrideParams = "overrideParams";

        #endregion


        #region Properties
        /// <summary>
        /// Holds the raw text from the file; it is expanded only where LoadFrom passes it to
        /// WOFData.
        /// </summary>
        public String btLocUserProperties { get; private set; }

        /// <summary>
        /// Both getters expand a leading placeholder on every read, so the backing fields keep the
        /// text exactly as written in paths.txt. A key absent from the file leaves its field null,
        /// and the getter then throws.
        /// </summary>
        public String LocCustomerWoDir { get { return locCustomerWoDir.ExpandPathConstant(); } private set { this.locCustomerWoDir = value; } }
        public String LocCustomerXmlDir { get { return locCustomerXmlDir.ExpandPathConstant(); } private set { this.locCustomerXmlDir = value; } }
        private String locCustomerWoDir;
        #endregion

        /// <summary>
        /// These are filled by ParseLine from the matching key and hold the values unexpanded.
        /// </summary>
        private String locConfigsDir { get; set; }

        private String locLogDir { get; set; }

        private String locTxtDir { get; set; }

        private String locWoCopyDir { get; set; }

        private String locWoDir { get; set; }

        private String locXmlDir { get; set; }

        private String locTmpDir { get; set; }

        private String locAgentProps { get; set; }

        private String locCustomerTxtDir { get; set; }

        private String locCustomerXmlDir;

        private String locTestSetLicenseDir { get; set; }

        private String locFirmwareTxt { get; set; }

        private String locScriptsTxt { get; set; }

        private String locScriptsDir { get; set; }

        private String overrideParams { get; set; }

        /// <summary>
        /// Runs once, before the first static or instance use. Any exception is logged and
        /// swallowed, including one from a missing key or from WOFData parsing, so the statics may
        /// be left null or only partly set.
        /// </summary>
        static SyncAgentPaths()
        {
            try
            {
                var syncAgentFolder = Path.Combine(Folders.ProgramFiles, FCProEnvironment.SyncAgentPath);

                if (Directory.Exists(syncAgentFolder))
                {
                    LoadFrom(syncAgentFolder);
                }
                else
                {
                    AlmeTraXmlDir = Path.Combine(Folders.Desktop, "FCPro AlmeTra Xml Output");
                }
            }
            catch (Exception ex)
            {
                FCProCore.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Loads a SyncAgentPaths from the provided folder
        /// </summary>
        /// <param name="folder">The folder where the file is expected to reside.</param>
        /// <returns>Loaded SyncAgentPaths or null if no file is found.</returns>
        public static SyncAgentPaths LoadFrom(String folder)
        {
            // Stays null when the folder or paths.txt is absent, and in that case the static
            // properties keep whatever values they already had.
            SyncAgentPaths retVal = null;

            if (Directory.Exists(folder))
            {
                var syncAgent = Path.Combine(folder, "paths.txt");
                if (File.Exists(syncAgent))
                {
                    // Lines are read until ReadLine returns null at end of file; blank or
                    // malformed lines still go to ParseLine, which ignores them.
                    retVal = new SyncAgentPaths();
                    using (var inputFile = File.OpenText(syncAgent))
                    {
                        String input = inputFile.ReadLine();
                        while (input != null)
                        {
                            ParseLine(retVal, input);
                            input = inputFile.ReadLine();
                        }
                    }

                    // Every successful load overwrites the shared statics, so a later call with
                    // another folder changes WOFDir and AlmeTraXmlDir for the whole program. These
                    // three expansions throw if paths.txt lacks locCustomerWoDir,
                    // locCustomerXmlDir or btLocUserProperties.
                    WOFDir = retVal.LocCustomerWoDir;
                    AlmeTraXmlDir = retVal.LocCustomerXmlDir;
                    WOFData.ParseStaticUserXml(retVal.btLocUserProperties.ExpandPathConstant());
                }
            }

            return retVal;
        }

        #region Static Members

        /// <summary>
        /// Set only by LoadFrom and, for AlmeTraXmlDir, also by the static constructor's desktop
        /// fallback.
        /// </summary>
        public static String WOFDir { get; private set; }
        public static String AlmeTraXmlDir { get; private set; }
        #endregion

        /// <summary>
        /// Accepts only lines with exactly one '='. The line is split on every '=', so a value that
        /// itself contains '=' gives three parts and the line is dropped. Example:
        /// "locTmpDir={appdata}/tmp" sets locTmpDir to "{appdata}/tmp", unexpanded. Unknown keys
        /// fall through the switch, and a repeated key keeps the last value read.
        /// </summary>
        private static void ParseLine(SyncAgentPaths retVal, String lineToParse)
        {
            if (lineToParse.Contains('='))
            {
                var splitLine = lineToParse.Split('=');
                if (splitLine.Length == 2)
                {
                    String data = splitLine[0];
                    switch (data)
                    {
                        case SyncAgentPaths.tagbtLocUserProperties:
                            {
                                retVal.btLocUserProperties = splitLine[1];
                                break;
                            }
                        case SyncAgentPaths.taglocCustomerWoDir:
                            {
                                retVal.locCustomerWoDir = splitLine[1];
                                break;
                            }
                        case SyncAgentPaths.taglocConfigsDir:
                            {
                                retVal.locConfigsDir = splitLine[1];
                                break;
                            }
                        case SyncAgentPaths.taglocLogDir:
                            {
                                retVal.locLogDir = splitLine[1];
                                break;
                            }
                        case SyncAgentPaths.taglocTxtDir:
                            {
                                retVal.locTxtDir = splitLine[1];
                                break;
                            }
                        case SyncAgentPaths.taglocWoCopyDir:
                            {
                                retVal.locWoCopyDir = splitLine[1];
                                break;
                            }
                        case SyncAgentPaths.taglocWoDir:
                            {
                                retVal.locWoDir = splitLine[1];
                                break;
                            }
                        case SyncAgentPaths.taglocXmlDir:
                            {
                                retVal.locXmlDir = splitLine[1];
                                break;
                            }
                        case SyncAgentPaths.taglocTmpDir:
                            {
                                retVal.locTmpDir = splitLine[1];
                                break;
                            }
                        case SyncAgentPaths.taglocAgentProps:
                            {
                                retVal.locAgentProps = splitLine[1];
                                break;
                            }
                        case SyncAgentPaths.taglocCustomerTxtDir:
                            {
                                retVal.locCustomerTxtDir = splitLine[1];
                                break;
                            }
                        case SyncAgentPaths.taglocCustomerXmlDir:
                            {
                                retVal.locCustomerXmlDir = splitLine[1];
                                break;
                            }
                        case SyncAgentPaths.taglocTestSetLicenseDir:
                            {
                                retVal.locTestSetLicenseDir = splitLine[1];
                                break;
                            }
                        case SyncAgentPaths.taglocFirmwareTxt:
                            {
                                retVal.locFirmwareTxt = splitLine[1];
                                break;
                            }
                        case SyncAgentPaths.taglocScriptsTxt:
                            {
                                retVal.locScriptsTxt = splitLine[1];
                                break;
                            }
                        case SyncAgentPaths.taglocScriptsDir:
                            {
                                retVal.locScriptsDir = splitLine[1];
                                break;
                            }
                        case SyncAgentPaths.tagoverrideParams:
                            {
                                retVal.overrideParams = splitLine[1];
                                break;
                            }
                    }
                }
            }
        }
    }
}
