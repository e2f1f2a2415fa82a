using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using EVTARA.FIT.Devices.Firmware;
using EVTARA.FIT.SST;

namespace EVTARA.FIT.SmartClassFiber.Firmware
{
    /// <summary>
    /// The description of an SCF firmware package: the firmware version and the language packs it holds.
    /// </summary>
    public interface ISCFFirmwarePackageInfo : IFirmwarePackageInfo
    {
        Version Version { get; }
        IEnumerable<CultureInfo> AvailableLanguagePacks { get; }
    }

    /// <summary>
    /// The description of an Orca package, which may also carry the image of the V2 OPM.
    /// </summary>
    public interface IOrcaFrimwarePackageInfo : ISCFFirmwarePackageInfo
    {
        Version V2OpmFirmwareVersion { get; }
    }

    /// <summary>
    /// The description of a P5000i package, whose version depends on the unit's model and firmware.
    /// </summary>
    public interface IP5000iFirmwarePackageInfo : IFirmwarePackageInfo
    {
        Version GetVersion(string model, Version currentFirmware);
    }

    public interface ISCFFactoryResetPackageInfo : IFactoryResetPackageInfo
    {
        Version Version { get; }
    }

    public interface IP5000iFactoryResetPackageInfo : IFactoryResetPackageInfo
    {
        Version GetVersion(string model, Version currentFirmware);
    }

    /// <summary>
    /// An SCF firmware package opened for an update (handhelds and the FBPP hub).
    /// </summary>
    public interface ISCFFirmwarePackage : IFirmwarePackage, IDisposable
    {
        Version Version { get; }
        byte[] GetHex();
        bool HasComponent(string name);
        byte[] GetComponent(string name);
        CultureInfo[] GetLanguages();
        OrcaLanguagePack GetLanguagePack(CultureInfo language);
    }

    /// <summary>
    /// A P5000i firmware package: one image per model.
    /// </summary>
    public interface IP5000iFirmwarePackage : IFirmwarePackage, IDisposable
    {
        byte[] GetHex(string model, Version currentFirmware);
    }

    /// <summary>
    /// An SCF factory reset package: the images written to the unit, in order.
    /// </summary>
    public interface ISCFFactoryResetPackage : IFirmwarePackage, IDisposable
    {
        IList<FactoryResetImageInfo> ImageInfos { get; }
        byte[] GetComponent(string name);
    }

    public interface IP5000iFactoryResetPackage : IFirmwarePackage, IDisposable
    {
        byte[] GetHex(string model, Version currentFirmware);
    }

    /// <summary>
    /// One image of a factory reset package: the package component and the path it is saved to on the
    /// unit (a ".hex" image is flashed instead).
    /// </summary>
    public class FactoryResetImageInfo
    {
        public FactoryResetImageInfo(string component, string devicePath)
        {
            Component = component;
            DevicePath = devicePath;
        }

        public string Component { get; private set; }
        public string DevicePath { get; private set; }

        public bool IsFirmwareImage
        {
            get { return Component.EndsWith(".hex", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// The "Images" list of a package description: maps with "Component" and "DevicePath".
        /// </summary>
        internal static IList<FactoryResetImageInfo> Read(IPropertyMap info)
        {
            var images = new List<FactoryResetImageInfo>();
            if (info.CanGetPropertyList("Images"))
            {
                IPropertyList list = info.GetPropertyList("Images");
                for (int i = 0; i < list.Count; i++)
                {
                    IPropertyMap image = list.GetPropertyMap(i);
                    images.Add(new FactoryResetImageInfo(image.GetString("Component"),
                        image.CanGetString("DevicePath") ? image.GetString("DevicePath") : image.GetString("Component")));
                }
            }
            return images;
        }
    }

    /// <summary>
    /// An SCF firmware package file. Components: "Firmware.hex", "BOOT.BIN", the parameter files
    /// "Config.ATT.TXT"/"Config.EVTARA.TXT", the configuration files "Config_ATT.txt"/"Config_EVTARA.txt",
    /// "V2Opm.hex", and per language (xx_YY) "xx_YY.fonts.dat", "xx_YY.Strings.txt" and the deflated
    /// "xx_YY.bitmaps.dat.gz" (the names and forms of the embedded firmware resources).
    /// </summary>
    public class SCFFirmwarePackage : FirmwarePackageBase, ISCFFirmwarePackage
    {
        public const string FirmwareComponent = "Firmware.hex";
        public const string BootBinComponent = "BOOT.BIN";
        public const string ATTParamsComponent = "Config.ATT.TXT";
        public const string EVTARAParamsComponent = "Config.EVTARA.TXT";
        public const string ATTConfigComponent = "Config_ATT.txt";
        public const string EVTARAConfigComponent = "Config_EVTARA.txt";
        public const string V2OpmComponent = "V2Opm.hex";

        public SCFFirmwarePackage(string packageFile)
            : base(packageFile)
        {
        }

        public byte[] GetHex()
        {
            return GetComponent(FirmwareComponent);
        }

        /// <summary>
        /// en-US first, then every language whose strings the package holds.
        /// </summary>
        public CultureInfo[] GetLanguages()
        {
            var languages = new List<CultureInfo> { new CultureInfo("en-US") };
            foreach (string name in ComponentNames)
            {
                Match match = Regex.Match(name, "^([a-z]{2}_[A-Z]{2,3})\\.Strings\\.txt$");
                if (match.Success && match.Groups[1].Value != "en_US")
                    languages.Add(new CultureInfo(match.Groups[1].Value.Replace('_', '-')));
            }
            return languages.ToArray();
        }

        public OrcaLanguagePack GetLanguagePack(CultureInfo language)
        {
            string baseName = language.Name.Replace('-', '_');
            byte[] bitmaps = GetComponent(baseName + ".bitmaps.dat.gz");
            if (bitmaps != null)
            {
                using (var output = new MemoryStream())
                using (var deflate = new DeflateStream(new MemoryStream(bitmaps), CompressionMode.Decompress))
                {
                    deflate.CopyTo(output);
                    bitmaps = output.ToArray();
                }
            }
            return new OrcaLanguagePack(language, bitmaps, GetComponent(baseName + ".fonts.dat"), GetComponent(baseName + ".Strings.txt"));
        }
    }

    /// <summary>
    /// A P5000i firmware package file: the image of each model is the component "MODEL.hex" (upper
    /// case, e.g. "P5000I-V.hex"); units on firmware 1.4 and older with revision 860 or below take
    /// "MODEL_141.hex" when the package has it (as the embedded images are chosen).
    /// </summary>
    public class P5000iFirmwarePackage : FirmwarePackageBase, IP5000iFirmwarePackage
    {
        public P5000iFirmwarePackage(string packageFile)
            : base(packageFile)
        {
        }

        public byte[] GetHex(string model, Version currentFirmware)
        {
            return GetComponent(GetImageName(model, currentFirmware) + ".hex") ?? GetComponent(model.Trim().ToUpperInvariant() + ".hex");
        }

        internal static string GetImageName(string model, Version currentFirmware)
        {
            string name = model.Trim().ToUpperInvariant();
            if (currentFirmware != null && currentFirmware.Major == 1 && currentFirmware.Minor < 5 && currentFirmware.Revision <= 860)
                name += "_141";
            return name;
        }
    }

    /// <summary>
    /// An SCF factory reset package file: its description lists the images ("Images").
    /// </summary>
    public class SCFFactoryResetPackage : FirmwarePackageBase, ISCFFactoryResetPackage
    {
        public SCFFactoryResetPackage(string packageFile)
            : base(packageFile)
        {
            ImageInfos = FactoryResetImageInfo.Read(Info);
        }

        public IList<FactoryResetImageInfo> ImageInfos { get; private set; }
    }

    /// <summary>
    /// A P5000i factory reset package file (images named as in <see cref="P5000iFirmwarePackage"/>).
    /// </summary>
    public class P5000iFactoryResetPackage : FirmwarePackageBase, IP5000iFactoryResetPackage
    {
        public P5000iFactoryResetPackage(string packageFile)
            : base(packageFile)
        {
        }

        public byte[] GetHex(string model, Version currentFirmware)
        {
            return GetComponent(P5000iFirmwarePackage.GetImageName(model, currentFirmware) + ".hex") ?? GetComponent(model.Trim().ToUpperInvariant() + ".hex");
        }
    }

    /// <summary>
    /// The firmware families the catalog keeps packages for, with the package file names ("NAME.fwp",
    /// factory reset "NAME.frp") and the names shown for them.
    /// </summary>
    public static class FirmwareFamilyUtils
    {
        public static readonly FirmwareFamily[] FirmwareFamilies =
        {
            FirmwareFamily.IP5000i, FirmwareFamily.ORCA, FirmwareFamily.FiberChek, FirmwareFamily.FBPPWiFi,
            FirmwareFamily.All_IP5000i, FirmwareFamily.FTM5, FirmwareFamily.SCF_P5000i
        };

        public static readonly string[] PackageDisplayNames =
        {
            "P5000i", "ORCA", "FiberChek", "FBPP-WiFi", "P5000i (all)", "FTM5", "SCF P5000i"
        };

        public static IEnumerable<string> PackageNames
        {
            get { return FirmwareFamilies.Select(f => f.ToString()); }
        }
    }
}
