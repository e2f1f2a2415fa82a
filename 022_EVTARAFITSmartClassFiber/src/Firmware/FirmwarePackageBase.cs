using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using EVTARA.FIT.Devices.Firmware;
using EVTARA.FIT.SST;

namespace EVTARA.FIT.SmartClassFiber.Firmware
{
    /// <summary>
    /// A firmware package file (.fwp, or .frp for a factory reset package): a zip archive whose entry
    /// "PackageInfo.json" holds the package description (the property map that the package infos read:
    /// Family, DisplayVersion, Revision, Version, ...) and whose other entries are the components
    /// (firmware hex files, boot, configuration and language files), named as the updaters ask for them.
    /// </summary>
    public abstract class FirmwarePackageBase : IFirmwarePackage, IDisposable
    {
        public const string PackageInfoEntryName = "PackageInfo.json";

        private ZipArchive _archive;

        protected FirmwarePackageBase(string packageFile)
        {
            _archive = ZipFile.OpenRead(packageFile);
            Info = ReadPackageInfo(_archive);
            if (Info.CanGetString("Family"))
                Family = (FirmwareFamily)Enum.Parse(typeof(FirmwareFamily), Info.GetString("Family"));
            Version = ParseVersion(Info, "Version");
        }

        /// <summary>
        /// The description of the package file (an empty map when the file holds none).
        /// </summary>
        public static IPropertyMap GetPackageInfo(string packageFile)
        {
            using (ZipArchive archive = ZipFile.OpenRead(packageFile))
            {
                return ReadPackageInfo(archive);
            }
        }

        /// <summary>
        /// The revision of the package file; 0 when the file is missing or names none.
        /// </summary>
        public static int GetPackageRevision(string packageFile)
        {
            if (!File.Exists(packageFile))
                return 0;
            IPropertyMap info = GetPackageInfo(packageFile);
            return info.CanGetInt("Revision") ? info.GetInt("Revision") : 0;
        }

        private static IPropertyMap ReadPackageInfo(ZipArchive archive)
        {
            var info = new PropertyMap();
            ZipArchiveEntry entry = archive.GetEntry(PackageInfoEntryName);
            if (entry != null)
            {
                using (var reader = new StreamReader(entry.Open()))
                {
                    SSTUtils.ReadJSONString(reader.ReadToEnd(), info);
                }
            }
            return info;
        }

        internal static Version ParseVersion(IPropertyMap info, string name)
        {
            Version version;
            if (info.CanGetString(name) && Version.TryParse(info.GetString(name), out version))
                return version;
            return null;
        }

        public FirmwareFamily Family { get; private set; }

        /// <summary>
        /// The firmware version the package installs (null when the description names none).
        /// </summary>
        public Version Version { get; private set; }

        public IPropertyMap Info { get; private set; }

        protected IEnumerable<string> ComponentNames
        {
            get { return _archive.Entries.Select(e => e.FullName); }
        }

        public bool HasComponent(string name)
        {
            return _archive.GetEntry(name) != null;
        }

        /// <summary>
        /// The bytes of a component, or null when the package has no such component.
        /// </summary>
        public byte[] GetComponent(string name)
        {
            ZipArchiveEntry entry = _archive.GetEntry(name);
            if (entry == null)
                return null;
            using (Stream stream = entry.Open())
            using (var data = new MemoryStream())
            {
                stream.CopyTo(data);
                return data.ToArray();
            }
        }

        public void Dispose()
        {
            if (_archive != null)
            {
                _archive.Dispose();
                _archive = null;
            }
        }
    }

    /// <summary>
    /// The description of an SCF firmware package, as a catalog or a package file holds it. "Version" is
    /// the firmware version; for the P5000i families "ModelVersions" maps each model (and "MODEL_141",
    /// the image older units take, see <see cref="P5000iFirmwarePackage"/>) to its version; "Languages"
    /// lists the cultures of the language packs; "V2OpmFirmwareVersion" the version of the V2 OPM image.
    /// </summary>
    public class SCFFirmwarePackageInfo : FirmwarePackageInfoBase, ISCFFirmwarePackageInfo, IP5000iFirmwarePackageInfo, IOrcaFrimwarePackageInfo
    {
        private readonly Dictionary<string, Version> _modelVersions = new Dictionary<string, Version>(StringComparer.OrdinalIgnoreCase);
        private readonly List<System.Globalization.CultureInfo> _languages = new List<System.Globalization.CultureInfo>();

        public SCFFirmwarePackageInfo(IPropertyMap info)
            : base(info)
        {
            Version = FirmwarePackageBase.ParseVersion(info, "Version");
            V2OpmFirmwareVersion = FirmwarePackageBase.ParseVersion(info, "V2OpmFirmwareVersion");
            PackageInfoMaps.ReadModelVersions(info, _modelVersions);
            if (info.CanGetPropertyList("Languages"))
            {
                foreach (string name in info.GetPropertyList("Languages").AsStringList())
                    _languages.Add(new System.Globalization.CultureInfo(name));
            }
        }

        public Version Version { get; private set; }

        public Version V2OpmFirmwareVersion { get; private set; }

        public IEnumerable<System.Globalization.CultureInfo> AvailableLanguagePacks
        {
            get { return _languages; }
        }

        /// <summary>
        /// The version the package installs on a unit of the given model and current firmware.
        /// </summary>
        public Version GetVersion(string model, Version currentFirmware)
        {
            return PackageInfoMaps.GetModelVersion(_modelVersions, model, currentFirmware) ?? Version;
        }

        public override void CopyTo(IPropertyMap info)
        {
            base.CopyTo(info);
            if (Version != null)
                info.SetString("Version", Version.ToString());
            if (V2OpmFirmwareVersion != null)
                info.SetString("V2OpmFirmwareVersion", V2OpmFirmwareVersion.ToString());
            PackageInfoMaps.WriteModelVersions(info, _modelVersions);
            if (_languages.Count > 0)
            {
                IPropertyList list = info.SetNewPropertyList("Languages");
                foreach (var language in _languages)
                    list.AddString(language.Name);
            }
        }
    }

    /// <summary>
    /// The description of an SCF factory reset package (entries as <see cref="SCFFirmwarePackageInfo"/>).
    /// </summary>
    public class SCFFactoryResetPackageInfo : FirmwarePackageInfoBase, ISCFFactoryResetPackageInfo, IP5000iFactoryResetPackageInfo
    {
        private readonly Dictionary<string, Version> _modelVersions = new Dictionary<string, Version>(StringComparer.OrdinalIgnoreCase);

        public SCFFactoryResetPackageInfo(IPropertyMap info)
            : base(info)
        {
            Version = FirmwarePackageBase.ParseVersion(info, "Version");
            PackageInfoMaps.ReadModelVersions(info, _modelVersions);
        }

        public Version Version { get; private set; }

        public Version GetVersion(string model, Version currentFirmware)
        {
            return PackageInfoMaps.GetModelVersion(_modelVersions, model, currentFirmware) ?? Version;
        }

        public override void CopyTo(IPropertyMap info)
        {
            base.CopyTo(info);
            if (Version != null)
                info.SetString("Version", Version.ToString());
            PackageInfoMaps.WriteModelVersions(info, _modelVersions);
        }
    }

    /// <summary>
    /// The per-model entries of P5000i package descriptions.
    /// </summary>
    internal static class PackageInfoMaps
    {
        public static void ReadModelVersions(IPropertyMap info, IDictionary<string, Version> versions)
        {
            if (!info.CanGetPropertyMap("ModelVersions"))
                return;
            IPropertyMap map = info.GetPropertyMap("ModelVersions");
            foreach (string model in map.PropertyNames)
            {
                Version version = FirmwarePackageBase.ParseVersion(map, model);
                if (version != null)
                    versions[model] = version;
            }
        }

        public static void WriteModelVersions(IPropertyMap info, IDictionary<string, Version> versions)
        {
            if (versions.Count == 0)
                return;
            IPropertyMap map = info.SetNewPropertyMap("ModelVersions");
            foreach (var pair in versions)
                map.SetString(pair.Key, pair.Value.ToString());
        }

        public static Version GetModelVersion(IDictionary<string, Version> versions, string model, Version currentFirmware)
        {
            if (model == null)
                return null;
            Version version;
            string key = P5000iFirmwarePackage.GetImageName(model, currentFirmware);
            if (versions.TryGetValue(key, out version) || versions.TryGetValue(model.Trim(), out version))
                return version;
            return null;
        }
    }
}
