using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Win32;

namespace EVTARA.FIT.FiberChek.Diagnostics
{
    public class FCProAppInfo
    {
        public string AppDataDirectory { get; private set; }
        public string InstallDirectory { get; private set; }
        public string EditionCode { get; private set; }
        public Version AppVersion { get; private set; }
        public ReadOnlyCollection<string> InstalledFeaturePacks { get; private set; }
        public IDictionary<string, string> BuildProperties { get; private set; }
        public BuildType BuildType { get; private set; }
        public string BuildVersionName { get; private set; }

        private FCProAppInfo()
        {
        }

        public static FCProAppInfo Get(string installDirectory, string editionCode, bool isDebugBuild = false)
        {
            var result = new FCProAppInfo();
            result.InstallDirectory = installDirectory;
            result.AppVersion = GetLatestAssyVersion(installDirectory);

            if (string.IsNullOrWhiteSpace(editionCode))
                editionCode = "STD";
            result.EditionCode = editionCode;

            result.InstalledFeaturePacks = new ReadOnlyCollection<string>(GetInstalledFeaturePacks(installDirectory));
            
            result.AppDataDirectory = GetAppDataDir(result.AppVersion, result.EditionCode, isDebugBuild, installDirectory);

            result.BuildProperties = GetBuildProperties(installDirectory);
            result.BuildType = GetBuildType(result.BuildProperties);
            result.BuildVersionName = GetBuildVersionName(result.BuildProperties, result.AppVersion);
            if (isDebugBuild)
                result.BuildVersionName += " DEBUG";
            return result;
        }

        public static FCProAppInfo GetMyInfo()
        {
#if DEBUG
            var isDebugBuild = true;
#else
            var isDebugBuild = false;
#endif
            var currentAssembly = Assembly.GetEntryAssembly();
            if (currentAssembly == null)
                currentAssembly = typeof (FCProAppInfo).Assembly;
            var appExeDir = Path.GetDirectoryName(currentAssembly.Location);
            var editionCode = Environment.GetEnvironmentVariable("Edition", EnvironmentVariableTarget.Process) ?? "STD";

            return Get(appExeDir, editionCode, isDebugBuild);
        }

        public static Version GetLatestAssyVersion(string installDirectory)
        {
            var result = new Version();
            if (!Directory.Exists(installDirectory))
                return result;
            foreach (var dll in Directory.GetFiles(installDirectory, "*.dll").Concat(Directory.GetFiles(installDirectory, "*.exe")))
            {
                var dllVerInfo = FileVersionInfo.GetVersionInfo(dll);
                // Check CompanyName and Comments to be sure this is an assembly we want to count for version purposes.
                // Also make sure we don't get the ancient version of EVTARA.FIT.FiberChek.Diagnostics.dll in the app install directory.
                string company = dllVerInfo.CompanyName ?? "";
                string comments = dllVerInfo.Comments ?? "";
                if ((company.ToUpperInvariant().Contains("EVTARA") || company.ToUpperInvariant().Contains("ZALRONEX"))
                    && !comments.EqualsIgnoreCase("internal"))
                {
                    Version ver;
                    if (Version.TryParse(dllVerInfo.FileVersion, out ver))
                    {
                        if (ver > result)
                            result = ver;
                    }
                }
            }
            return result;
        }

        public static string GetEditionCode(string installDirectory)
        {
            var result = "STD";
            var environmentFile = Path.Combine(installDirectory, "Environment.xml");
            if (File.Exists(environmentFile))
            {
                XDocument xdoc = null;
                try { xdoc = XDocument.Load(environmentFile); }
                catch (Exception) { }
                if(xdoc != null)
                    result = GetEditionCode(xdoc);
            }
            return result;
        }

        public static string[] GetInstalledFeaturePacks(string installDirectory)
        {
            var environmentFile = Path.Combine(installDirectory, "Environment.xml");
            if (File.Exists(environmentFile))
            {
                XDocument xdoc = null;
                try { xdoc = XDocument.Load(environmentFile); }
                catch (Exception) { }
                if(xdoc != null)
                    return GetInstalledFeaturePacks(xdoc);
            }
            return new string[0];
        }

        private static string[] GetInstalledFeaturePacks(XDocument xdoc)
        {
            return GetProperty(xdoc, "InstalledFeaturePacks").Split(',').Select(s => s.Trim()).ToArray();
        }

        public static IDictionary<string, string> GetBuildProperties(string installDirectory)
        {
            IDictionary<string, string> result = null;
            var configFile = Path.Combine(installDirectory, "BuildProperties.ini");
            if (File.Exists(configFile))
            {
                result = ReadIniFile(configFile).Get("");
            }
            return result ?? new Dictionary<string, string>();
        }

        /// <summary>Returns a Section name -> Dictionary of key -> value mapping.</summary>
        private static IDictionary<string, IDictionary<string, string>> ReadIniFile(string iniFile)
        {
            var result = new Dictionary<string, IDictionary<string, string>>();
            string section = "";
            var sectionPattern = new Regex(@"^\s*\[(?<name>.*)\]\s*$");
            var commentPattern = new Regex(@"^\s*[#;]");
            var lines = File.ReadAllLines(iniFile);
            for (int i = 0; i < lines.Length; ++i)
            {
                lines[i] = lines[i].Trim();
                // skip blanks and comments
                if (lines[i].Length == 0 || commentPattern.IsMatch(lines[i]))
                    continue;
                var match = sectionPattern.Match(lines[i]);
                if (match.Success)
                {
                    section = match.Groups["name"].Value;
                }
                else
                {
                    var tokens = lines[i].Split(new char[] { '=' }, 2);
                    string key = null, value = null;
                    if (tokens.Length > 0)
                        key = tokens[0].Trim();
                    if (tokens.Length > 1)
                        value = tokens[1].Trim();
                    if (key != null)
                    {
                        if (!result.ContainsKey(section))
                            result.Add(section, new Dictionary<string, string>());
                        result[section][key] = value;
                    }
                }
            }
            return result;
        }

        public static BuildType GetBuildType(IDictionary<string, string> buildProperties)
        {
            BuildType result;
            if (Enum.TryParse(buildProperties.Get("BuildType"), out result))
                return result;
            return BuildType.Release;
        }

        public static string GetBuildVersionName(IDictionary<string, string> buildProperties, Version appVersion)
        {
            // VersionName property takes precedence over everything
            var result = buildProperties.Get("VersionName");
            if (result == null)
            {
                result = appVersion.ToString();
                var versionSuffix = buildProperties.Get("VersionSuffix");
                if (versionSuffix != null)
                    result = result + " " + versionSuffix;
                else
                {
                    var buildType = buildProperties.Get("BuildType");
                    if (!string.IsNullOrWhiteSpace(buildType) && buildType != "Release")
                        result = result + " " + buildType;
                }
            }
            return result;
        }

        // Expecting all these canned legacy edition flag properties and legacy corresponding edition codes, in order or priority.
        private static string GetEditionCode(XDocument xdoc)
        {
            var editionCode = "STD";
            if (LegacyGetPropertyBool(xdoc, "IsBTEdition"))
                editionCode = "BT";
            else if (LegacyGetPropertyBool(xdoc, "IsDalradexEdition"))
                editionCode = "VZ";
            else if (LegacyGetPropertyBool(xdoc, "IsATTEdition"))
                editionCode = "ATT";
            else if (LegacyGetPropertyBool(xdoc, "IsMfgEdition"))
                editionCode = "MFG";
            else if (LegacyGetPropertyBool(xdoc, "IsScratchArtifactEdition"))
                editionCode = "ScrArt";
            else
            {
                var standAloneEditionCode = GetProperty(xdoc, "Edition");
                if (!string.IsNullOrWhiteSpace(standAloneEditionCode))
                    editionCode = standAloneEditionCode;
            }
            return editionCode;
        }

        private static string GetProperty(XDocument xdoc, string key)
        {
            XElement p = xdoc.Root.Element(key);
            if (p != null)
                return p.Value ?? "";
            return "";
        }

        private static bool LegacyGetPropertyBool(XDocument xdoc, string key)
        {
            // Legacy support: attribute or element. Prefer elements, both to default to false and
            // if both attrib and element types exist with different values (unlikely scenario).
            string stringValue = "false";
            var attrib = xdoc.Root.Attribute(key);    // Default to false
            if (attrib != null) stringValue = attrib.Value ?? "false";
            var element = xdoc.Root.Element(key);
            if (element != null) stringValue = element.Value ?? "false";
            bool value;
            if (bool.TryParse(stringValue, out value))
                return value;
            return false;
        }

        private static string GetAppDataDirName(Version version, string editionCode, bool isDebugBuild, string installDir)
        {
            var editionPart = "";
            if (editionCode != "STD" && !string.IsNullOrWhiteSpace(editionCode))
                editionPart = " " + editionCode.Trim();
            var debugPart = isDebugBuild ? " Debug" : "";
            var versionstr = version.ToString(2);
            if (version >= new Version("2.0"))
                return Path.GetFileName(installDir) + editionPart + debugPart;  //e.g. "FiberChek PRO 3 VZ Debug"
            if (version >= new Version("1.6"))
                return "FiberChekPRO " + versionstr + editionPart + debugPart;  //e.g. "FiberChekPRO 1.9 VZ Debug"
            if (version >= new Version("1.3"))
                return "FiberChekPRO " + versionstr + debugPart;                //e.g. "FiberChekPRO 1.6 Debug"
            if (editionPart == " BT")
                return "FiberChekPRO-BT" + debugPart;
            return "FiberChekPRO" + debugPart;                                  //e.g. "FiberChekPRO Debug"
        }

        private static string GetAppDataDir(Version version, string editionCode, bool isDebugBuild, string installDir)
        {
            var appDataDirName = GetAppDataDirName(version, editionCode, isDebugBuild, installDir);
            var vendorName = "Zalronex";
            if (version < new Version("2.0"))
                vendorName = "EVTARA";
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), vendorName, appDataDirName);
        }
        
        public static bool IsInternalMachine
        {
            get
            {
                if (!_IsInternalMachine.HasValue)
                {
                    try
                    {
                        var soft = Registry.LocalMachine.OpenSubKey("Software\\EVTARA\\FiberChekPRO");
                        var val = soft.GetValue("IsInternalMachine");
                        if (val != null && val is int)
                            _IsInternalMachine = (int)val > 0;
                        else
                            _IsInternalMachine = false;
                    }
                    catch
                    {
                        _IsInternalMachine = false;
                    }
                }
                return _IsInternalMachine.Value;
            }
        }
        private static bool? _IsInternalMachine = null;

        public static Guid MachineID
        {
            get
            {
                if (!_MachineID.HasValue)
                {
                    try
                    {
                        var soft = Registry.LocalMachine.OpenSubKey("Software\\EVTARA\\FiberChekPRO");
                        Guid id;
                        if (Guid.TryParse(soft.GetValue("MachineID") as string, out id))
                            _MachineID = id;
                        else
                            _MachineID = Guid.Empty;
                    }
                    catch
                    {
                        _MachineID = Guid.Empty;
                    }
                }
                return _MachineID.Value;
            }
        }
        private static Guid? _MachineID = null;

        public static bool AcceptPreReleaseUpdates
        {
            get
            {
                if (!_AcceptPreReleaseUpdates.HasValue)
                {
                    try
                    {
                        var soft = Registry.LocalMachine.OpenSubKey("Software\\EVTARA\\FiberChekPRO");
                        var val = soft.GetValue("AcceptPreReleaseUpdates");
                        if (val != null && val is int)
                            _AcceptPreReleaseUpdates = (int)val > 0;
                        else
                            _AcceptPreReleaseUpdates = false;
                    }
                    catch
                    {
                        _AcceptPreReleaseUpdates = false;
                    }
                }
                return _AcceptPreReleaseUpdates.Value;
            }
        }
        private static bool? _AcceptPreReleaseUpdates = null;

        /// <summary>Returns "FiberChekPRO"</summary>
        public static string AppName { get { return "FiberChekPRO"; } }
    }
}
