/*
 * Keeps application settings as process environment variables, with a side table of value types so
 * that reads can return typed values. Load is the entry point. It reads an XML settings file,
 * build properties and a user INI file, applies env: command-line options, and then settles the
 * Edition variable from the installed feature packs. The XML loaders and the command-line path
 * store values through PrivateSetValue, which records each name's type in _varTypeMap. The getters
 * convert the stored text back using that type or the known-type map, and names already in
 * _varTypeMap cannot be set again through SetString or SetBool.
 */
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Diagnostics;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;


namespace EVTARA.FIT.FiberChek
{
    public static class FCProEnvironment
    {
        /// <summary>
        /// Holds the type of every name stored through PrivateSetValue. PrivateGetValue consults it
        /// first, and SetString and SetBool refuse any name already present here.
        /// </summary>
        private static IDictionary<string, TypeCode> _varTypeMap;
        /// <summary>
        /// Holds the default type for names, used when a name has no entry in _varTypeMap. LoadFrom
        /// also adds types here for XML variables that the process environment already defines.
        /// </summary>
        private static IDictionary<string, TypeCode> _knownTypeMap;
        static FCProEnvironment()
        {
            // Both maps use CaseInsensitiveStringComparer for their keys, so lookups go through
            // that comparer rather than the default string equality.
            _varTypeMap = new Dictionary<string, TypeCode>(new CaseInsensitiveStringComparer());
            _knownTypeMap = new Dictionary<string, TypeCode>(new CaseInsensitiveStringComparer());
            // Only these ten names get a non-string default type, all Boolean. Any other name
            // reads back as a string unless the XML or a setter records a type for it.
            _knownTypeMap.Add(KnownVariables.DisablePlugins, TypeCode.Boolean);
            _knownTypeMap.Add(KnownVariables.IsBTEdition, TypeCode.Boolean);
            _knownTypeMap.Add(KnownVariables.IsDemoMode, TypeCode.Boolean);
            _knownTypeMap.Add(KnownVariables.IsMfgEdition, TypeCode.Boolean);
            _knownTypeMap.Add(KnownVariables.IsScratchArtifactEdition, TypeCode.Boolean);
            _knownTypeMap.Add(KnownVariables.IsAutomationHosted, TypeCode.Boolean);
            _knownTypeMap.Add(KnownVariables.IsLegacyAutomationHosted, TypeCode.Boolean);
            _knownTypeMap.Add(KnownVariables.IsInDevEnvironment, TypeCode.Boolean);
            _knownTypeMap.Add(KnownVariables.IsFirstTimeRunning, TypeCode.Boolean);
            _knownTypeMap.Add(KnownVariables.IsATTEdition, TypeCode.Boolean);
        }
        public static bool Load()
        {
            // A second call returns at once, so files and command-line options are read only once
            // per process.
            if (FCProEnvironment.IsLoaded)
            {
                return true;
            }
            try
            {
                string xmlFile = "Environment.xml";
                // The command line is parsed once here. The same result supplies the -env file
                // override below and the env: options later on.
                CommandLineParser.CommandLineArgs cla = CommandLineParser.CommandLineArgs.Parse(Environment.CommandLine, true);
                if (cla.HasOption("env"))
                {
                    xmlFile = cla.GetOptionArg("env");
                }
                // If the settings file is missing, no XML variables are stored, but the rest of
                // Load still runs.
                if (File.Exists(xmlFile))
                {
                    LoadFrom(XDocument.Load(xmlFile));
                    // IsLoaded is set as soon as the XML is applied. A failure later in the method
                    // therefore still makes Load return true.
                    IsLoaded = true;
                }

                // When InstalledFeaturePacks is unset, splitting "" gives a single empty entry. A
                // value of "BT, CC" gives ["BT", "CC"] after trimming.
                string[] featurePacks = (from s in (GetString("InstalledFeaturePacks") ?? "").Split(',') select s.Trim()).ToArray();
                FCProEnvironment.InstalledFeaturePacks = new System.Collections.ObjectModel.ReadOnlyCollection<string>(featurePacks);

                IDictionary<string, string> props;
                // The relative path resolves against the current directory. When the file is
                // absent, BuildProperties is an empty dictionary rather than null.
                if (File.Exists("BuildProperties.ini"))
                {
                    props = MiscUtils.ReadKVPFile("BuildProperties.ini");
                }
                else
                {
                    props = new Dictionary<string, string>();
                }
                FCProEnvironment.BuildProperties = new ReadOnlyDictionary<string, string>(props);
                BuildType = FCProAppInfo.GetBuildType(BuildProperties);
                AppVersion = FCProAppInfo.GetLatestAssyVersion(Environment.CurrentDirectory);
                BuildVersionName = FCProAppInfo.GetBuildVersionName(BuildProperties, AppVersion);
                // Build data is also published to the environment, with each property prefixed
                // "BuildProperties.", so anything reading environment variables can see it.
                Environment.SetEnvironmentVariable("BuildVersionName", BuildVersionName);
                foreach (var kvp in BuildProperties)
                {
                    Environment.SetEnvironmentVariable("BuildProperties." + kvp.Key, kvp.Value);
                }
                if (File.Exists("UserConfig.ini"))
                {
                    // This snapshot is taken before the loop. Only names that were absent at that
                    // point are filled from UserConfig.ini, so values already in the environment
                    // take precedence over the file.
                    IDictionary envVariables = Environment.GetEnvironmentVariables();
                    foreach (var kvp in MiscUtils.ReadKVPFile("UserConfig.ini"))
                    {
                        if (!envVariables.Contains(kvp.Key))
                        {
                            // These writes go straight to the environment and skip _varTypeMap. A
                            // later SetString or SetBool on the same name is therefore still
                            // allowed.
                            Environment.SetEnvironmentVariable(kvp.Key, kvp.Value);
                        }
                    }
                }

                // Setting a variable to an empty string removes it from the environment. Edition
                // is cleared here, so only an env:Edition option or the feature-pack checks below
                // can give it a value.
                Environment.SetEnvironmentVariable("Edition", "");
                foreach (string envArg in (from s in cla.Options where s.ToLower().StartsWith("env:") select s))
                {
                    // Splitting at most once on ':' turns "env:Edition" into ["env", "Edition"]. A
                    // bare "env:" leaves a single entry and is skipped.
                    string[] splitArg = envArg.Split(new char[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries);
                    if (splitArg.Length > 1)
                    {
                        string key = splitArg[1];
                        string val = cla.GetOptionArg(envArg);
                        TypeCode type;
                        // Names with a known type are recorded in _varTypeMap together with that
                        // type. The value is stored as given, without checking that it converts.
                        if (_knownTypeMap.TryGetValue(key, out type))
                        {
                            PrivateSetValue(key, val, type);
                        }
                        else
                        {
                            Environment.SetEnvironmentVariable(key, val);
                        }
                    }
                }
                // This reads the Edition that env: options may have set. Edition "ATT" without an
                // "ATT" feature pack falls back to "STD".
                if (!InstalledFeaturePacks.Contains("ATT") && IsATTEdition)
                {
                    Environment.SetEnvironmentVariable("Edition", "STD");
                }                
                // The checks run in order and each one overwrites Edition, so with both the BT and
                // CC packs installed, Edition ends up as "CC".
                if (InstalledFeaturePacks.Contains("BT"))
                {
                    Environment.SetEnvironmentVariable("Edition", "BT");
                }
                if (InstalledFeaturePacks.Contains("CC"))
                {
                    Environment.SetEnvironmentVariable("Edition", "CC");
                }
                FCProEnvironment.IsLoaded = true;
            }
            catch (Exception e)
            {
                // Exceptions are only written to the console. The return value then reports
                // whether the XML step had already completed.
                Console.WriteLine(e);
            }
            return FCProEnvironment.IsLoaded;
        }

        /// <summary>
        /// Attributes on the root element become variables typed from the known-type map, or string
        /// otherwise. Child elements come afterwards, so an element overrides a root attribute with
        /// the same name.
        /// </summary>
        private static void LoadFrom(XDocument xdoc)
        {
            Dictionary<string, Pair<string, TypeCode>> vars = new Dictionary<string, Pair<string, TypeCode>>();
            foreach (XAttribute xattr in xdoc.Root.Attributes())
            {
                TypeCode t = TypeCode.String;
                if (_knownTypeMap.ContainsKey(xattr.Name.LocalName))
                {
                    t = _knownTypeMap[xattr.Name.LocalName];
                }
                vars[xattr.Name.LocalName] = new Pair<string, TypeCode>(xattr.Value, t);
            }
            foreach (XElement xelem in xdoc.Root.Elements())
            {
                TypeCode t = TypeCode.String;
                // "Type" is checked before "type". An unparsable value such as "Bool" silently
                // keeps String, because TypeCode has no member by that name.
                XAttribute typeAttr = xelem.Attribute("Type");
                if (typeAttr == null)
                {
                    typeAttr = xelem.Attribute("type");
                }
                if (typeAttr != null)
                {
                    try
                    {
                        t = (TypeCode)Enum.Parse(typeof(TypeCode), typeAttr.Value, true);
                    }
                    catch { }
                }
                else if (_knownTypeMap.ContainsKey(xelem.Name.LocalName))
                {
                    t = _knownTypeMap[xelem.Name.LocalName];
                }

                vars[xelem.Name.LocalName] = new Pair<string, TypeCode>(xelem.Value, t);
            }
            LoadFrom(vars);
        }
        private static void LoadFrom(IDictionary<string, Pair<string, TypeCode>> dict)
        {
            IDictionary envVariables = Environment.GetEnvironmentVariables();
            foreach (string strName in dict.Keys)
            {
                // A variable that the process already defines keeps its outside value. Only its
                // type is recorded, in _knownTypeMap, so that later reads convert that value.
                if (envVariables.Contains(strName))
                {
                    _knownTypeMap[strName] = dict[strName].Item2;
                }
                else
                {
                    var pair = dict[strName];
                    string strVal = pair.Item1;
                    TypeCode type = pair.Item2;
                    try
                    {
                        // Conversion uses the invariant culture, so "True" with Boolean becomes
                        // true and is stored back as "True". A value that fails to convert is
                        // dropped, and the variable stays unset.
                        object value = Convert.ChangeType(strVal, type, CultureInfo.InvariantCulture);
                        PrivateSetValue(strName, value, type);
                    }
                    catch { }
                }
            }
        }
        /// <summary>
        /// The value is stored as invariant-culture text. Its type lives only in _varTypeMap, so
        /// reads depend on that entry to rebuild the typed value.
        /// </summary>
        private static void PrivateSetValue(string name, object value, TypeCode type)
        {
            _varTypeMap[name] = type;
            string valueString = Convert.ToString(value, CultureInfo.InvariantCulture);
            Environment.SetEnvironmentVariable(name, valueString);
        }
        private static object PrivateGetValue(string name)
        {
            object value = null;
            TypeCode type = TypeCode.String;
            // _varTypeMap takes priority over _knownTypeMap. Names found in neither read back as
            // strings.
            if (_varTypeMap.ContainsKey(name))
            {
                type = _varTypeMap[name];
            }
            else if (_knownTypeMap.ContainsKey(name))
            {
                type = _knownTypeMap[name];
            }
            string valueString = Environment.GetEnvironmentVariable(name);
            // Unset or empty values are returned as the raw string (null or empty) whatever their
            // type. A non-string value that fails to convert returns null.
            if (type != TypeCode.String && !String.IsNullOrEmpty(valueString))
            {
                try
                {
                    value = Convert.ChangeType(valueString, type, CultureInfo.InvariantCulture);
                }
                catch { }
            }
            else
            {
                value = valueString;
            }
            return value;
        }
        public static string GetString(string name)
        {
            // The cast succeeds only when PrivateGetValue returned a string or null. That happens
            // for String-typed names and for unset or empty values.
            return (string)PrivateGetValue(name);
        }
        public static bool GetBool(string name)
        {
            object value = PrivateGetValue(name);
            if (value == null)
            {
                return false;
            }
            else if (value is bool)
            {
                return (bool)value;
            }
            else if (value is string)
            {
                return MiscUtils.TryParseBool(MiscUtils.Cast<string>(value), false);
            }
            return false;
        }
        public static void SetString(string name, string value)
        {
            // Each name can be set only once through SetString or SetBool. This includes names
            // loaded from XML or from typed env: options, because those also land in _varTypeMap.
            if (_varTypeMap.ContainsKey(name))
            {
                throw new InvalidOperationException(string.Format("Cannot set the variable named {0} becuase it already has a value.", name));
            }
            PrivateSetValue(name, value, TypeCode.String);
        }
        public static void SetBool(string name, bool value)
        {
            if (_varTypeMap.ContainsKey(name))
            {
                throw new InvalidOperationException(string.Format("Cannot set the variable named {0} becuase it already has a value.", name));
            }
            PrivateSetValue(name, value, TypeCode.Boolean);
        }
        public static bool IsVariableSet(string variableName)
        {
            // This checks only the process environment, so it is also true for names that came
            // from outside, from UserConfig.ini or from build properties.
            return Environment.GetEnvironmentVariables().Contains(variableName);
        }

        public static bool IsLoaded { get; private set; }

        public static bool IsBTEdition
        {
            // This reads the Edition variable, not the IsBTEdition variable that the known-type
            // map lists.
            get { return string.Equals(GetString("Edition"), "BT", StringComparison.InvariantCultureIgnoreCase); }
        }
        public static bool IsComcastEdition
        {
            get { return string.Equals(GetString("Edition"), "Comcast", StringComparison.InvariantCultureIgnoreCase); }
        }
        public static bool IsIXNOTIAEdition
        {
            get { return string.Equals(GetString("Edition"), "IXNOTIA", StringComparison.InvariantCultureIgnoreCase); }
        }
        public static bool IsIxvoVik
        {
            get { return string.Equals(GetString("Edition"), "IxvoVik", StringComparison.InvariantCultureIgnoreCase); }
        }
        public static bool IsScratchArtifactEdition
        {
            get { return GetBool(KnownVariables.IsScratchArtifactEdition); }
        }
        public static string SyncAgentPath
        {
            get { return GetString(KnownVariables.SyncAgentPath); }
        }
        public static bool IsMfgEdition
        {
            get { return GetBool(KnownVariables.IsMfgEdition); }
        }
        public static bool IsDemoMode
        {
            get { return GetBool(KnownVariables.IsDemoMode); }
        }
        public static bool DisablePlugins
        {
            get { return GetBool(KnownVariables.DisablePlugins); }
        }
        public static bool IsInDevEnvironment
        {
            get { return GetBool(KnownVariables.IsInDevEnvironment); }
            set { SetBool(KnownVariables.IsInDevEnvironment, value); }
        }
        public static string InstallDirectory
        {
            get { return GetString(KnownVariables.InstallDirectory); }
            set { SetString(KnownVariables.InstallDirectory, value); }
        }
        public static string AppDataDirectory
        {
            get { return GetString(KnownVariables.AppDataDirectory); }
            set { SetString(KnownVariables.AppDataDirectory, value); }
        }
        public static string TempDir 
        {
            get
            {
                if (!IsVariableSet("TempDir"))
                {
                    // When TempDir is unset, it falls back to FiberChekPRO\Temp under the system
                    // temp path. Nothing is written to the environment in that case.
                    return Path.Combine(Path.GetTempPath(), "FiberChekPRO", "Temp");
                }
                return GetString("TempDir");
            }
            set
            {
                SetString("TempDir", value);
            }
        }
        public static bool IsFirstTimeRunning
        {
            get { return GetBool(KnownVariables.IsFirstTimeRunning); }
            set { SetBool(KnownVariables.IsFirstTimeRunning, value); }
        }
        public static System.Version AppVersion
        {
            get { return _appVersion; }
            private set
            {
                SetString(KnownVariables.AppVersion, value.ToString(4));
                _appVersion = value;
            }
        }
        public static string PluginDirectory
        {
            get { return GetString(KnownVariables.PluginDirectory); }
            set { SetString(KnownVariables.PluginDirectory, value); }
        }
        public static bool IsAutomationHosted
        {
            get { return GetBool(KnownVariables.IsAutomationHosted); }
            set { SetBool(KnownVariables.IsAutomationHosted, value); }
        }
        public static bool IsLegacyAutomationHosted
        {
            get { return GetBool(KnownVariables.IsLegacyAutomationHosted); }
            set { SetBool(KnownVariables.IsLegacyAutomationHosted, value); }
        }
        public static string JobDefinitionsDirectory
        {
            get { return GetString(KnownVariables.JobDefinitionsDirectory); }
            set { SetString(KnownVariables.JobDefinitionsDirectory, value); }
        }
        public static string JobsWIPDirectory
        {
            get { return GetString(KnownVariables.JobsWIPDirectory); }
            set { SetString(KnownVariables.JobsWIPDirectory, value); }
        }
        public static bool IsATTEdition
        {
            // This compares Edition with "ATT" and ignores the IsATTEdition variable. Load resets
            // Edition to "STD" when the ATT feature pack is missing.
            get { return string.Equals(GetString("Edition"), "ATT", StringComparison.InvariantCultureIgnoreCase); }
        }
        public static bool IsDalradexEdition
        {
            get { return string.Equals(GetString("Edition"), "VZ", StringComparison.InvariantCultureIgnoreCase); }
        }
        public static bool IsDralevoEdition
        {
            get { return string.Equals(GetString("Edition"), "CC", StringComparison.InvariantCultureIgnoreCase); }
        }
        public static string EditionCode
        {
            get { 
                var edition = GetString("Edition");
                // An unset, empty or whitespace Edition is reported as "STD".
                if (MiscUtils.IsNullOrWhiteSpace(edition))
                {
                    edition = "STD";
                }
                return edition;
            }
        }

        public static ReadOnlyDictionary<string, string> BuildProperties { get; private set; }
        public static EVTARA.FIT.FiberChek.Diagnostics.BuildType BuildType { get; private set; }
        public static string BuildVersionName { get; private set; }
        public static System.Collections.ObjectModel.ReadOnlyCollection<string> InstalledFeaturePacks { get; private set; }

        private static System.Version _appVersion;
        
        /// <summary>
        /// Defines all of the known environment variables within FiberChekPRO.
        /// </summary>
        public static class KnownVariables
        {
            public const string IsBTEdition = "IsBTEdition";
            public const string IsScratchArtifactEdition = "IsScratchArtifactEdition";
            public const string SyncAgentPath = "SyncAgentPath";
            public const string IsMfgEdition = "IsMfgEdition";
            public const string IsDemoMode = "IsDemoMode";
            public const string DisablePlugins = "DisablePlugins";
            public const string IsInDevEnvironment = "IsInDevEnvironment";
            public const string InstallDirectory = "InstallDirectory";
            public const string AppDataDirectory = "AppDataDirectory";
            public const string IsFirstTimeRunning = "IsFirstTimeRunning";
            public const string AppVersion = "AppVersion";
            public const string PluginDirectory = "PluginDirectory";
            public const string IsAutomationHosted = "IsAutomationHosted";
            public const string IsLegacyAutomationHosted = "IsLegacyAutomationHosted";
            public const string JobDefinitionsDirectory = "JobDefinitionsDirectory";
            public const string JobsWIPDirectory = "JobsWIPDirectory";
            public const string IsATTEdition = "IsATTEdition";


            private static readonly string[] _All;
            static KnownVariables()
            {
                // GetFields returns only public fields. The constants are collected here, but the
                // private _All field is not, and the order of the returned fields is not
                // guaranteed.
                FieldInfo[] fields = typeof(KnownVariables).GetFields();
                var list = new List<string>();
                foreach (FieldInfo field in fields)
                {
                    list.Add(field.GetValue(null) as string);
                }
                _All = list.ToArray();
            }
            public static string[] GetAll()
            {
                // A copy is returned so that callers cannot change the shared _All array.
                string[] array = new string[_All.Length];
                Array.Copy(_All, array, array.Length);
                return array;
            }
        }
    }
}
