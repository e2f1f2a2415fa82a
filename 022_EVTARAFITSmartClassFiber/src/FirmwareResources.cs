/*
 * Loads firmware images, device parameter and config files, and language packs that are embedded
 * in this assembly as manifest resources, and caches each one in a static field on first request.
 * Resource bytes are read through GetResourceData, which returns null when a name is absent and
 * can inflate deflate-compressed data. Firmware properties pair the raw hex bytes with a Version
 * that ParseFirmwareVersion reads by finding a section marker in the text and then two
 * version-record markers. The device-specific getters choose Sturgeon, Tantor or Orca resources by
 * asking OrcaHandsetDevHost about the device type. The language list is cached together with the
 * device type it was built for, and GetOrcaLanguagePack rebuilds it when a different type is
 * passed.
 */
#region

using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using OrcaDeviceType = EVTARA.FIT.SmartClassFiber.SCFDeviceType;

#endregion

// ReSharper disable InconsistentNaming
// ReSharper disable UnusedMember.Global
namespace EVTARA.FIT.SmartClassFiber
{
    public static class FirmwareResources
    {
        /// <summary>
        /// Marker text searched for in the ASCII firmware image to find the section that holds the
        /// version records; the Sturgeon, Tantor and Pacu properties use this one, and the other
        /// firmware properties use the OLP82/p5000i marker below.
        /// </summary>
        private const string FVI_HEX_CODE_SECTION = "020000042000DA";
        private const string OLP82_P5000i_HEX_CODE_SECTION = "0200000470008A";
        /// <summary>
        /// The 24 hex characters right after this marker hold major, minor and build, 8 characters
        /// each; the revision is the 8 characters after the first occurrence of the next marker
        /// following the section marker.
        /// </summary>
        private const string HEX_VERSION_LINE1 = ":100000004A445355";
        private const string HEX_VERSION_LINE2 = ":10001000";

        /// <summary>
        /// Manifest resource names, which GetManifestResourceStream matches exactly; renaming an
        /// embedded file or its folder without updating these makes the loaders return null data.
        /// </summary>
        public const string BotoFWPath = "EVTARA.FIT.SmartClassFiber.p5000i_Firmware.Boto.hex";
        public const string BotoVZFWPath = "EVTARA.FIT.SmartClassFiber.p5000i_Firmware.BotoVZ.hex";

        public const string DolphinFWPath = "EVTARA.FIT.SmartClassFiber.p5000i_Firmware.Dolphin.hex";
        public const string DolphinVZFWPath = "EVTARA.FIT.SmartClassFiber.p5000i_Firmware.DolphinVZ.hex";
        public const string Dolphin141FWPath = "EVTARA.FIT.SmartClassFiber.p5000i_Firmware.Dolphin141.hex";

        public const string BufeoFWPath = "EVTARA.FIT.SmartClassFiber.p5000i_Firmware.Bufeo.hex";
        public const string BufeoVZFWPath = "EVTARA.FIT.SmartClassFiber.p5000i_Firmware.BufeoVZ.hex";

        public const string OrcaFWPath = "EVTARA.FIT.SmartClassFiber.OLP_82_Firmware.Orca.hex";
        public const string OrcaVZFWPath = "EVTARA.FIT.SmartClassFiber.OLP_82_Firmware.OrcaVZ.hex";
        public const string TinyHexPath = "EVTARA.FIT.SmartClassFiber.OLP_82_Firmware.Tiny.hex";

        public const string OrcaBootBinPath = "EVTARA.FIT.SmartClassFiber.OLP_82_Firmware.boot.bin";
        public const string OrcaEVTARAParams = "EVTARA.FIT.SmartClassFiber.OLP_82_Firmware.Config.EVTARA.TXT";
        public const string OrcaATTParams = "EVTARA.FIT.SmartClassFiber.OLP_82_Firmware.Config.ATT.TXT";

        public const string OrcaATTConfig = "EVTARA.FIT.SmartClassFiber.OLP_82_Firmware.Config_ATT.txt";
        public const string OrcaEVTARAConfig = "EVTARA.FIT.SmartClassFiber.OLP_82_Firmware.Config_EVTARA.txt";

        public const string SturgeonFWPath = "EVTARA.FIT.SmartClassFiber.FVi.Sturgeon.hex";
        public const string SturgeonEVTARAParams = "EVTARA.FIT.SmartClassFiber.FVi.Config.EVTARA.TXT";
        public const string SturgeonATTParams = "EVTARA.FIT.SmartClassFiber.FVi.Config.ATT.TXT";

        public const string SturgeonATTConfig = "EVTARA.FIT.SmartClassFiber.FVi.Config_ATT.txt";
        public const string SturgeonEVTARAConfig = "EVTARA.FIT.SmartClassFiber.FVi.Config_EVTARA.txt";

        public const string TantorFWPath = "EVTARA.FIT.SmartClassFiber.FiberChek.FiberChek.hex";
        public const string TantorEVTARAParams = "EVTARA.FIT.SmartClassFiber.FiberChek.Config.EVTARA.TXT";
        public const string TantorATTParams = "EVTARA.FIT.SmartClassFiber.FiberChek.Config.ATT.TXT";

        public const string TantorATTConfig = "EVTARA.FIT.SmartClassFiber.FiberChek.Config_ATT.txt";
        public const string TantorEVTARAConfig = "EVTARA.FIT.SmartClassFiber.FiberChek.Config_EVTARA.txt";

        public const string PacuFWPath = "EVTARA.FIT.SmartClassFiber.FBPP_WiFi.Pacu.hex";

        static FirmwareResources()
        {
            // Caches the assembly that embeds every resource named above, so each lookup runs
            // against this assembly and not the caller's.
            _MyAssembly = typeof (FirmwareResources).Assembly;
        }

        /// <summary>
        /// Gets the specified resource's data.
        /// </summary>
        public static byte[] GetResourceData(string resourcePath)
        {
            // Reads the resource as stored, with no decompression.
            return GetResourceData(resourcePath, false);
        }

        /// <summary>
        /// Gets the specified resource's data.
        /// </summary>
        public static byte[] GetResourceData(string resourcePath, bool isCompressed)
        {
            // Stays null when the resource name is not found, so callers get null instead of an
            // exception.
            byte[] data = null;
            using (var stream = _MyAssembly.GetManifestResourceStream(resourcePath))
            {
                if (stream != null)
                {
                    // Compressed resources are inflated with DeflateStream, so they must hold raw
                    // deflate data; the uncompressed branch instead sizes its buffer from
                    // stream.Length.
                    if (isCompressed)
                    {
                        data = DecompressStream(stream);
                    }
                    else
                    {
                        // The buffer is sized to the whole resource and filled with a single Read
                        // call.
                        data = new byte[stream.Length];
                        stream.Read(data, 0, data.Length);
                        stream.Close();
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Decompress all the data from the stream into a byte array.
        /// </summary>
        private static byte[] DecompressStream(Stream stream)
        {
            // Inflates into a growable MemoryStream because the output size is not known in
            // advance, then copies it into an exactly sized array; disposing the DeflateStream
            // also disposes the resource stream passed in.
            using (var output = new MemoryStream())
            {
                using (var deflateStream = new DeflateStream(stream, CompressionMode.Decompress))
                {
                    deflateStream.CopyTo(output);
                    var bytes = new byte[output.Length];
                    // Rewinds because CopyTo left the position at the end of the written data.
                    output.Seek(0, SeekOrigin.Begin);
                    output.Read(bytes, 0, bytes.Length);
                    return bytes;
                }
            }
        }

        /// <summary>
        /// Parses the specified firmware data, assuming that the firmware was built for the OLP-82 or p5000i, and returns a Version object.
        /// </summary>
        public static Version ParseFirmwareVersion(byte[] firmwareData)
        {
            // Uses the OLP82/p5000i section marker; FVi-family firmware has to call the overload
            // with FVI_HEX_CODE_SECTION instead.
            return ParseFirmwareVersion(firmwareData, OLP82_P5000i_HEX_CODE_SECTION);
        }

        /// <summary>
        /// Parses the specified firmware data against the specific hex code section (FVI_HEX_CODE_SECTION, OLP82_P5000i_HEX_CODE_SECTION),
        /// returns a Version object. 
        /// </summary>
        public static Version ParseFirmwareVersion(byte[] firmwareData, string hexCodeSection)
        {
            if (firmwareData == null)
            {
                return new Version(0, 0, 0, 0);
            }

            // ASCII maps each byte to one character, so string indexes equal byte offsets in the
            // hex text.
            var hexData = Encoding.ASCII.GetString(firmwareData, 0, firmwareData.Length);
            // The section marker must be present, with both version markers somewhere after it; a
            // missing one makes IndexOf return -1, and Substring then throws
            // ArgumentOutOfRangeException.
            var hexCodeData = hexData.Substring(hexData.IndexOf(hexCodeSection));
            var versionData1 = hexCodeData.Substring(hexCodeData.IndexOf(HEX_VERSION_LINE1));
            // Searches from the section start, not from the first version marker, so it takes the
            // first occurrence of this marker anywhere after the section marker.
            var versionData2 = hexCodeData.Substring(hexCodeData.IndexOf(HEX_VERSION_LINE2));

            // For example, if the 24 characters after the marker are 01000000, 02000000 and
            // 03000000 run together, major, minor and build become 1, 2 and 3 on a little-endian
            // machine.
            var major = HexStringToInt(versionData1.Substring(HEX_VERSION_LINE1.Length, 8));
            var minor = HexStringToInt(versionData1.Substring(HEX_VERSION_LINE1.Length + 8, 8));
            var build = HexStringToInt(versionData1.Substring(HEX_VERSION_LINE1.Length + 16, 8));
            var revision = HexStringToInt(versionData2.Substring(HEX_VERSION_LINE2.Length, 8));

            return new Version(major, minor, build, revision);
        }

        /// <summary>
        /// Converts a hex string into an integer using byte.Parse() with NumberStyles.HexNumber for each byte in the string.
        /// </summary>
        private static int HexStringToInt(string hexString)
        {
            // Any length other than 8 returns 0 without parsing, and a pair that is not hex makes
            // byte.Parse throw FormatException.
            var intVal = 0;

            if (hexString.Length == 8)
            {
                int nIndex = 0;
                byte[] hexNumber = new byte[4];

                // Each two-character pair becomes one byte, kept in the order it appears in the
                // text.
                for (int idx = 0; idx < hexString.Length; idx += 2)
                {
                    hexNumber[nIndex++] = byte.Parse(hexString.Substring(idx, 2), NumberStyles.HexNumber);
                }

                // BitConverter follows the machine's byte order; on a little-endian machine the
                // first pair is the least significant byte, so "0A000000" gives 10 and "000000FF"
                // gives -16777216.
                intVal = BitConverter.ToInt32(hexNumber, 0);
            }

            return intVal;
        }

        /// <summary>
        /// Each firmware property loads and parses its resource on the first get and returns the
        /// same object afterwards; that object is built even when the resource is missing, so a
        /// missing resource is not looked up again.
        /// </summary>
        public static FirmwareData Dolphin
        {
            get
            {
                if (_DolphinFWData == null)
                {
                    var fwData = GetResourceData(DolphinFWPath);
                    var version = ParseFirmwareVersion(fwData);
                    _DolphinFWData = new FirmwareData(fwData, version);
                }
                return _DolphinFWData;
            }
        }

        public static FirmwareData Dolphin141
        {
            get
            {
                if (_Dolphin141FWData == null)
                {
                    var fwData = GetResourceData(Dolphin141FWPath);
                    var version = ParseFirmwareVersion(fwData);
                    _Dolphin141FWData = new FirmwareData(fwData, version);
                }
                return _Dolphin141FWData;
            }
        }

        public static FirmwareData DolphinVZ
        {
            get
            {
                if (_DolphinVZFWData == null)
                {
                    var fwData = GetResourceData(DolphinVZFWPath);
                    var version = ParseFirmwareVersion(fwData);
                    _DolphinVZFWData = new FirmwareData(fwData, version);
                }
                return _DolphinVZFWData;
            }
        }

        public static FirmwareData Boto
        {
            get
            {
                if (_BotoFWData == null)
                {
                    var fwData = GetResourceData(BotoFWPath);
                    var version = ParseFirmwareVersion(fwData);
                    _BotoFWData = new FirmwareData(fwData, version);
                }
                return _BotoFWData;
            }
        }

        public static FirmwareData BotoVZ
        {
            get
            {
                if (_BotoVZFWData == null)
                {
                    var fwData = GetResourceData(BotoVZFWPath);
                    var version = ParseFirmwareVersion(fwData);
                    _BotoVZFWData = new FirmwareData(fwData, version);
                }
                return _BotoVZFWData;
            }
        }

        public static FirmwareData Bufeo
        {
            get
            {
                if (_BufeoFWData == null)
                {
                    var fwData = GetResourceData(BufeoFWPath);
                    var version = ParseFirmwareVersion(fwData);
                    _BufeoFWData = new FirmwareData(fwData, version);
                }
                return _BufeoFWData;
            }
        }

        public static FirmwareData BufeoVZ
        {
            get
            {
                if (_BufeoVZFWData == null)
                {
                    var fwData = GetResourceData(BufeoVZFWPath);
                    var version = ParseFirmwareVersion(fwData);
                    _BufeoVZFWData = new FirmwareData(fwData, version);
                }
                return _BufeoVZFWData;
            }
        }

        public static FirmwareData Orca
        {
            get
            {
                if (_OrcaFWData == null)
                {
                    var fwData = GetResourceData(OrcaFWPath);
                    var version = ParseFirmwareVersion(fwData);
                    _OrcaFWData = new FirmwareData(fwData, version);
                }
                return _OrcaFWData;
            }
        }

        public static FirmwareData OrcaVZ
        {
            get
            {
                if (_OrcaVZFWData == null)
                {
                    var fwData = GetResourceData(OrcaVZFWPath);
                    var version = ParseFirmwareVersion(fwData);
                    _OrcaVZFWData = new FirmwareData(fwData, version);
                }
                return _OrcaVZFWData;
            }
        }

        public static FirmwareData Sturgeon
        {
            get
            {
                if (_SturgeonFWData == null)
                {
                    var fwData = GetResourceData(SturgeonFWPath);
                    // Sturgeon, Tantor and Pacu images are parsed against the FVi section marker;
                    // the properties above use the default OLP82/p5000i marker.
                    var version = ParseFirmwareVersion(fwData, FVI_HEX_CODE_SECTION);
                    _SturgeonFWData = new FirmwareData(fwData, version);
                }
                return _SturgeonFWData;
            }
        }

        public static FirmwareData Tantor
        {
            get
            {
                if (_TantorFWData == null)
                {
                    var fwData = GetResourceData(TantorFWPath);
                    var version = ParseFirmwareVersion(fwData, FVI_HEX_CODE_SECTION);
                    _TantorFWData = new FirmwareData(fwData, version);
                }
                return _TantorFWData;
            }
        }

        public static FirmwareData Pacu
        {
            get
            {
                if (_PacuFWData == null)
                {
                    var fwData = GetResourceData(PacuFWPath);
                    var version = ParseFirmwareVersion(fwData, FVI_HEX_CODE_SECTION);
                    _PacuFWData = new FirmwareData(fwData, version);
                }
                return _PacuFWData;
            }
        }

        /// <summary>
        /// Unlike the FirmwareData caches, a null result from a missing resource leaves this field
        /// null, so the lookup repeats on every get.
        /// </summary>
        public static byte[] TinyHexData
        {
            get
            {
                if (_TinyHexData == null)
                {
                    _TinyHexData = GetResourceData(TinyHexPath);
                }

                return _TinyHexData;
            }
        }

        /// <summary>
        /// Sturgeon types get null; every other type shares one cached boot image.
        /// </summary>
        public static byte[] GetBootBinData(OrcaDeviceType deviceType)
        {
            // Not used for Sturgeon.
            if (!OrcaHandsetDevHost.IsSturgeon(deviceType))
            {
                if (_OrcaBootBinData == null)
                {
                    _OrcaBootBinData = GetResourceData(OrcaBootBinPath);
                }
                return _OrcaBootBinData;
            }
            return null;
        }

        /// <summary>
        /// Sturgeon is checked before Tantor, and any type for which both checks are false gets the
        /// Orca file; the EVTARA params and both config getters below follow the same order and
        /// caching.
        /// </summary>
        public static byte[] GetOrcaATTParamsFile(OrcaDeviceType deviceType)
        {
            if (OrcaHandsetDevHost.IsSturgeon(deviceType))
            {
                if (_SturgeonATTParams == null)
                {
                    _SturgeonATTParams = GetResourceData(SturgeonATTParams);
                }
                return _SturgeonATTParams;
            }
            if (OrcaHandsetDevHost.IsTantor(deviceType))
            {
                if (_TantorATTParams == null)
                {
                    _TantorATTParams = GetResourceData(TantorATTParams);
                }
                return _TantorATTParams;
            }
            if (_OrcaATTParams == null)
            {
                _OrcaATTParams = GetResourceData(OrcaATTParams);
            }
            return _OrcaATTParams;
        }

        public static byte[] GetOrcaEVTARAParamsFile(OrcaDeviceType deviceType)
        {
            if (OrcaHandsetDevHost.IsSturgeon(deviceType))
            {
                if (_SturgeonEVTARAParams == null)
                {
                    _SturgeonEVTARAParams = GetResourceData(SturgeonEVTARAParams);
                }
                return _SturgeonEVTARAParams;
            }
            if (OrcaHandsetDevHost.IsTantor(deviceType))
            {
                if (_TantorEVTARAParams == null)
                {
                    _TantorEVTARAParams = GetResourceData(TantorEVTARAParams);
                }
                return _TantorEVTARAParams;
            }
            if (_OrcaEVTARAParams == null)
            {
                _OrcaEVTARAParams = GetResourceData(OrcaEVTARAParams);
            }
            return _OrcaEVTARAParams;
        }

        public static byte[] GetOrcaATTConfigFile(OrcaDeviceType deviceType)
        {
            if (OrcaHandsetDevHost.IsSturgeon(deviceType))
            {
                if (_SturgeonATTConfig == null)
                {
                    _SturgeonATTConfig = GetResourceData(SturgeonATTConfig);
                }
                return _SturgeonATTConfig;
            }
            if (OrcaHandsetDevHost.IsTantor(deviceType))
            {
                if (_TantorATTConfig == null)
                {
                    _TantorATTConfig = GetResourceData(TantorATTConfig);
                }
                return _TantorATTConfig;
            }
            if (_OrcaATTConfig == null)
            {
                _OrcaATTConfig = GetResourceData(OrcaATTConfig);
            }
            return _OrcaATTConfig;
        }

        public static byte[] GetOrcaEVTARAConfigFile(OrcaDeviceType deviceType)
        {
            if (OrcaHandsetDevHost.IsSturgeon(deviceType))
            {
                if (_SturgeonEVTARAConfig == null)
                {
                    _SturgeonEVTARAConfig = GetResourceData(SturgeonEVTARAConfig);
                }
                return _SturgeonEVTARAConfig;
            }
            if (OrcaHandsetDevHost.IsTantor(deviceType))
            {
                if (_TantorEVTARAConfig == null)
                {
                    _TantorEVTARAConfig = GetResourceData(TantorEVTARAConfig);
                }
                return _TantorEVTARAConfig;
            }
            if (_OrcaEVTARAConfig == null)
            {
                _OrcaEVTARAConfig = GetResourceData(OrcaEVTARAConfig);
            }
            return _OrcaEVTARAConfig;
        }

        public static CultureInfo[] GetAvailableOrcaLanguages(OrcaDeviceType deviceType)
        {
            // The list is built once and reused until a different deviceType is passed in.
            if (_OrcaLanuages == null || _OrcaLanuagesDeviceType != deviceType)
            {
                // en-US is always added first, so the list is never empty and the default language
                // needs no matching resource.
                var languages = new System.Collections.Generic.List<CultureInfo>();
                languages.Add(new CultureInfo("en-US"));

                // Only manifest resource names are inspected here; no resource is opened while the
                // list is built.
                var names = _MyAssembly.GetManifestResourceNames();
                string deviceFilter;
                // Only the HD4i and OLP-82 variants use the OLP-82 packs. Sturgeon types are
                // filtered on the FVi resource folder, and every other type on the FiberChek folder.
                if (deviceType == OrcaDeviceType.HD4i || deviceType == OrcaDeviceType.HD4iP || deviceType == OrcaDeviceType.OLP_82 || deviceType == OrcaDeviceType.OLP_82P)
                {
                    deviceFilter = "OLP_82_Firmware";
                }
                else if (OrcaHandsetDevHost.IsSturgeon(deviceType)) // FVi
                {
                    deviceFilter = "FVi";
                }
                else // Tantor (FiberChek) and Pacu (OLP-81)
                {
                    deviceFilter = "FiberChek";
                }
                // Both tests are substring matches, so a name such as
                // "EVTARA.FIT.SmartClassFiber.FVi.fr_FR.Strings.txt" qualifies under the FVi
                // filter.
                foreach (var resource in from name in names where name.Contains("Strings.txt") && name.Contains(deviceFilter) select name)
                {
                    // Takes the first run of two lowercase letters, an underscore and two or three
                    // uppercase letters; in the example above fr_FR becomes the culture fr-FR, and
                    // names with no such run are skipped.
                    var match = Regex.Match(resource, "[a-z]{2}_[A-Z]{2,3}");
                    if (match.Success)
                    {
                        var culture = new CultureInfo(match.Value.Replace('_', '-'));
                        // Skipping the name keeps an en_US resource from adding a second en-US
                        // entry.
                        if (culture.Name != "en-US")
                        {
                            languages.Add(culture);
                        }
                    }
                }
                // The list and its device type are stored together, so the next call with the same
                // type reuses the list.
                _OrcaLanuages = languages;
                _OrcaLanuagesDeviceType = deviceType;
            }

            // A new array is returned on each call, so callers cannot change the cached list.
            return _OrcaLanuages.ToArray();
        }

        /// <summary>
        /// language must not be null, because its Name is read in the lookup below; the culture
        /// must also be in the list built for deviceType, or an ArgumentException is thrown.
        /// </summary>
        public static OrcaLanguagePack GetOrcaLanguagePack(CultureInfo language, OrcaDeviceType deviceType)
        {
            // Populate list
            if (_OrcaLanuages == null || _OrcaLanuagesDeviceType != deviceType)
            {
                GetAvailableOrcaLanguages(deviceType);
            }

            // Names are compared exactly, so "fr-FR" matches but "fr" does not.
            var languageFound = _OrcaLanuages.FirstOrDefault(c => c.Name == language.Name);
            if (languageFound == null)
            {
                throw new ArgumentException("Orca language pack not found: " + language.Name);
            }

            // Load strings and bitmaps data
            var safeLang = (language != null ? language.Name.Replace('-', '_').Replace('‑', '_') : string.Empty);
            // The folder here is chosen with IsOrca, while GetAvailableOrcaLanguages checks four
            // explicit types; both must lead to the same folder for a listed language to load.
            string deviceLang;
            // ReSharper disable ConditionIsAlwaysTrueOrFalse
            if (OrcaHandsetDevHost.IsOrca(deviceType))
            {
                deviceLang = "OLP_82_Firmware";
            }
            else if (OrcaHandsetDevHost.IsSturgeon(deviceType))
            {
                deviceLang = "FVi";
            }
            // ReSharper restore ConditionIsAlwaysTrueOrFalse
            else // Tantor (FiberChek) and Pacu (OLP-81)
            {
                deviceLang = "FiberChek";
            }
            // safeLang puts the culture name back into resource form by replacing '-' and a second
            // hyphen character with '_'; for example fr-FR with a Sturgeon type gives
            // EVTARA.FIT.SmartClassFiber.FVi.fr_FR, and en-US reads the en_US files.
            var resourceBase = string.Format("EVTARA.FIT.SmartClassFiber.{0}.{1}", deviceLang, string.IsNullOrEmpty(safeLang) ? "en_US" : safeLang);
            // Results are not checked, so the pack holds null for any of the three files that is
            // not found.
            var fontsDataSet = GetResourceData(string.Format("{0}.fonts.dat", resourceBase));
            // Only the bitmaps resource is inflated; fonts and strings are read as stored.
            var imagesDataSet = GetResourceData(string.Format("{0}.bitmaps.dat.gz", resourceBase), true);
            var stringsData = GetResourceData(string.Format("{0}.Strings.txt", resourceBase));
            return new OrcaLanguagePack(language, imagesDataSet, fontsDataSet, stringsData);
        }

        #region Private Members

        /// <summary>
        /// Set by the static constructor before any other member runs.
        /// </summary>
        private static Assembly _MyAssembly = null;

        /// <summary>
        /// Firmware caches stay null until the matching property is first read.
        /// </summary>
        private static FirmwareData _BotoFWData;
        private static FirmwareData _BotoVZFWData;

        private static FirmwareData _DolphinFWData;
        private static FirmwareData _Dolphin141FWData;
        private static FirmwareData _DolphinVZFWData;

        private static FirmwareData _BufeoFWData;
        private static FirmwareData _BufeoVZFWData;

        private static FirmwareData _OrcaFWData;
        private static FirmwareData _OrcaVZFWData;

        private static FirmwareData _SturgeonFWData;
        private static FirmwareData _TantorFWData;
        private static FirmwareData _PacuFWData;

        /// <summary>
        /// Raw byte caches stay null until first loaded, and remain null while the resource is
        /// missing.
        /// </summary>
        private static byte[] _TinyHexData = null;
        private static byte[] _OrcaBootBinData = null;
        private static byte[] _OrcaATTParams = null;
        private static byte[] _OrcaEVTARAParams = null;
        private static byte[] _OrcaATTConfig = null;
        private static byte[] _OrcaEVTARAConfig = null;

        private static byte[] _SturgeonATTParams = null;
        private static byte[] _SturgeonEVTARAParams = null;
        private static byte[] _SturgeonATTConfig = null;
        private static byte[] _SturgeonEVTARAConfig = null;

        private static byte[] _TantorATTParams = null;
        private static byte[] _TantorEVTARAParams = null;
        private static byte[] _TantorATTConfig = null;
        private static byte[] _TantorEVTARAConfig = null;

        /// <summary>
        /// The language list and the device type it was built for; both are null until the first
        /// build, so the first call always builds the list.
        /// </summary>
        private static System.Collections.Generic.List<CultureInfo> _OrcaLanuages = null;
        private static OrcaDeviceType? _OrcaLanuagesDeviceType = null;

        #endregion
    }

    /// <summary>
    /// Pairs raw firmware bytes with their parsed version; both are set once in the constructor,
    /// and the array reference is stored as given, so later changes to that array show through.
    /// </summary>
    public class FirmwareData
    {
        public FirmwareData(byte[] data, Version version)
        {
            Data = data;
            Version = version;
        }

        public byte[] Data { get; private set; }

        public Version Version { get; private set; }
    }

    /// <summary>
    /// Holds one language pack's culture and its three data arrays exactly as passed in; any array
    /// may be null when its resource was not found.
    /// </summary>
    public class OrcaLanguagePack
    {
        public OrcaLanguagePack(CultureInfo language, byte[] bitmapsData, byte[] fontsData, byte[] stringsData)
        {
            Language = language;
            BitmapsData = bitmapsData;
            FontsData = fontsData;
            StringsData = stringsData;
        }

        public CultureInfo Language
        {
            get;
            private set;
        }

        public byte[] BitmapsData
        {
            get;
            private set;
        }

        public byte[] FontsData
        {
            get;
            private set;
        }

        public byte[] StringsData
        {
            get;
            private set;
        }
    }
}
