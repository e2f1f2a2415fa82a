/*
 * Exposes a microscope storage app over a device interface. Each read method sends a named request
 * through a DeviceFunction or device property and waits up to a timeout for the reply. On failure
 * it returns null, or an empty list for profile names. Request names carry the app name as a
 * prefix. The constructor registers an MScopeMessageProcessor for that same name, which turns
 * requests into device command strings and replies into typed results. Higher-level calls are
 * built from lower ones: GetImageDatas walks GetImageInfos, and GetImageData combines image bytes,
 * feature map and inspection XML per image.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.ENI
{
    public class MScopeApp : StorageApp, IMScopeApp
    {
        /// <summary>
        /// Each request name is appName plus a suffix, and it must match a case in
        /// MScopeMessageProcessor for the request to be translated into a device command.
        /// </summary>
        private DeviceFunction<MScopeImageInfo, StorageName> _getImageInfoFunc;
        private DeviceFunction<byte[], Tuple<StorageName, MScopeImageType>> _getImageDataFunc;
        private DeviceFunction<PGMFile, StorageName> _getFeatureMapFunc;
        private DeviceFunction<string, StorageName> _getInspectionXmlFunc;

        /// <summary>
        /// The profile members are named with a fixed "MSCOPE." prefix rather than appName, so only
        /// a processor whose AppName is MSCOPE translates them.
        /// </summary>
        private ReadOnlyDeviceProperty<IList<string>> _profileNames;
        private DeviceFunction<byte[], string> _getProfileBytesFunc;
        private DeviceCommand<Tuple<string, byte[]>> _writeProfileCmd;
        private DeviceCommand<string> _deleteProfileCmd;

        /// <summary>
        /// Uses the app name MSCOPE and marks it supported, so the processor and the registrations
        /// are set up.
        /// </summary>
        public MScopeApp(ENIDeviceHost parentDevice, ENIDeviceInterface deviceInterface)
            : this(parentDevice, deviceInterface, "MSCOPE", true)
        {
            // Nothing else to do here.
        }

        /// <summary>
        /// appName prefixes the request names and names the processor. When isSupported is false,
        /// the request objects are still built, but no processor, callback or error registration is
        /// set up.
        /// </summary>
        public MScopeApp(ENIDeviceHost parentDevice, ENIDeviceInterface deviceInterface, string appName, bool isSupported)
            : base(parentDevice, deviceInterface, appName, isSupported)
        {
            _getImageInfoFunc = new DeviceFunction<MScopeImageInfo, StorageName>(appName + ".GetImageInfo", _deviceInterface);
            _getImageDataFunc = new DeviceFunction<byte[], Tuple<StorageName, MScopeImageType>>(appName + ".GetImageBytes", _deviceInterface);
            _getFeatureMapFunc = new DeviceFunction<PGMFile, StorageName>(appName + ".GetFeatureMap", _deviceInterface);
            _getInspectionXmlFunc = new DeviceFunction<string, StorageName>(appName + ".GetInspectionXml", _deviceInterface);

            _profileNames = new ReadOnlyDeviceProperty<IList<string>>("ProfileNames", "MSCOPE.GetProfileNames", _deviceInterface);
            _getProfileBytesFunc = new DeviceFunction<byte[], string>("MSCOPE.GetProfileBytes", _deviceInterface);
            _writeProfileCmd = new DeviceCommand<Tuple<string, byte[]>>("MSCOPE.WriteProfile", _deviceInterface);
            _deleteProfileCmd = new DeviceCommand<string>("MSCOPE.DeleteProfile", _deviceInterface);

            if (isSupported)
            {
                // The processor must share appName, since it ignores any message whose prefix
                // differs.
                var processor = new MScopeMessageProcessor(appName);
                deviceInterface.AddMessageProcessor(processor);

                // Register for callbacks and event notifications.
                RegisterAllMembers(typeof(MScopeApp));

                // Register for error notifications.
                if (parentDevice != null)
                {
                    // Error info is registered only when a parent device is present.
                    parentDevice.RegisterForErrorInfo(this, typeof(MScopeApp));
                }
            }
        }

        #region Logging

        /// <summary>
        /// Maps the two known app names to their own logger names, so an app named PCM logs as
        /// PCMApp. Any other name falls back to the base logger name.
        /// </summary>
        protected override string GetLoggerName()
        {
            if (Name == "MSCOPE") return "MScopeApp";
            if (Name == "PCM") return "PCMApp";
            return base.GetLoggerName();
        }

        #endregion

        #region General Image Info Methods

        /// <summary>
        /// Fills a missing project with SelectedProjectName, then requests the info. On success it
        /// stamps the request's project, fiber ID and internal ID onto the result, so the result
        /// carries the names used for the request. It returns null and logs a warning when the wait
        /// fails or the reply is null.
        /// </summary>
        public MScopeImageInfo GetImageInfo(StorageName name)
        {
            if (name.Project == null)
                name.Project = SelectedProjectName;

            MScopeImageInfo imageInfo;

            bool gotInfo = _getImageInfoFunc.ExecuteAndWait(STORAGE_REQUEST_TIMEOUT, out imageInfo, name);
            if (gotInfo && imageInfo != null)
            {
                imageInfo.ProjectName = name.Project;
                imageInfo.FiberID = name.FiberID;
                imageInfo.InternalID = name.InternalID;
                return imageInfo;
            }

            string msg = String.Format("Timed out getting image info for storage name \"{0}\"", name.ToString());
            Logger.Warn(msg);

            return null;
        }

        /// <summary>
        /// Fetches info for each storage name of the project in order and stops at the first null.
        /// If the third lookup fails, only the first two infos are returned.
        /// </summary>
        public IList<MScopeImageInfo> GetImageInfos(string projectName)
        {
            IList<StorageName> storageNames = GetStorageNames(projectName);
            List<MScopeImageInfo> infos = new List<MScopeImageInfo>();

            foreach (var name in storageNames)
            {
                MScopeImageInfo info = GetImageInfo(name);
                if (info == null)
                    // No need to try more of them since they're sequential.
                    break;

                infos.Add(info);
            }

            return infos;
        }

        /// <summary>
        /// Requests one image variant and returns null with a warning when the wait fails or yields
        /// no bytes.
        /// </summary>
        public byte[] GetImageBytes(StorageName name, MScopeImageType imageType)
        {
            byte[] bytes;

            bool gotImage = _getImageDataFunc.ExecuteAndWait(TIMEOUT_DEFAULT, out bytes, new Tuple<StorageName, MScopeImageType>(name, imageType));
            if (gotImage && bytes != null)
            {
                return bytes;
            }

            string msg = String.Format("Timed out getting image data for storage name \"{0}\"", name.ToString());
            Logger.Warn(msg);

            return null;
        }

        #endregion

        #region Tested Measurement Methods

        /// <summary>
        /// Captured (snapshot) infos return null without sending a request. For any other info, the
        /// storage name is rebuilt from the info and the feature map is requested.
        /// </summary>
        public PGMFile GetFeatureMap(MScopeImageInfo imageInfo)
        {
            if (imageInfo is MScopeCapturedImageInfo)
                // Can't get these from captured image.
                return null;

            PGMFile map;

            StorageName name = ENIUtils.GetStorageName(imageInfo);
            bool gotMap = _getFeatureMapFunc.ExecuteAndWait(TIMEOUT_DEFAULT, out map, name);
            if (gotMap && map != null)
            {
                return map;
            }

            string msg = String.Format("Timed out getting feature map for storage name \"{0}\"", name.ToString());
            Logger.Warn(msg);

            return null;
        }

        /// <summary>
        /// Same shape as GetFeatureMap, returning the inspection XML text, or null for captured
        /// infos and failed waits.
        /// </summary>
        public string GetInspectionXml(MScopeImageInfo imageInfo)
        {
            if (imageInfo is MScopeCapturedImageInfo)
                // Can't get these from captured image.
                return null;

            string xml;

            StorageName name = ENIUtils.GetStorageName(imageInfo);
            bool gotXml = _getInspectionXmlFunc.ExecuteAndWait(TIMEOUT_DEFAULT, out xml, name);
            if (gotXml && xml != null)
            {
                return xml;
            }

            string msg = String.Format("Timed out getting inspection xml for storage name \"{0}\"", name.ToString());
            Logger.Warn(msg);

            return null;
        }

        #endregion

        #region Image Data Methods

        /// <summary>
        /// Picks the data type from the info's runtime type. Captured infos get high and low
        /// images; tested infos also get the feature map and inspection XML; any other subtype
        /// yields null. Each part is fetched separately, so a failed part is left null without
        /// failing the whole result.
        /// </summary>
        public MScopeImageData GetImageData(MScopeImageInfo imageInfo)
        {
            MScopeImageData data = null;

            StorageName name = ENIUtils.GetStorageName(imageInfo);

            if (imageInfo is MScopeCapturedImageInfo)
            {
                data = new MScopeCapturedImageData
                {
                    ImageInfo = imageInfo,
                    HighMagImage = GetImageBytes(name, MScopeImageType.High),
                    LowMagImage = GetImageBytes(name, MScopeImageType.Low)
                };
            }
            else if (imageInfo is MScopeTestedImageInfo)
            {
                var fullData = new MScopeTestedImageData
                {
                    ImageInfo = imageInfo,
                    HighMagImage = GetImageBytes(name, MScopeImageType.High),
                    LowMagImage = GetImageBytes(name, MScopeImageType.Low),
                    FeatureMap = GetFeatureMap(imageInfo),
                    InspectionXml = GetInspectionXml(imageInfo)
                };

                // Populate remaining info so consumers can use it.
                var testInfo = imageInfo.Cast<MScopeTestedImageInfo>();
                // Mutates the caller's info object, the same instance held in ImageInfo, adding
                // camera fields and the test timestamp from the XML. A null or blank XML leaves it
                // unchanged.
                testInfo.PopulateFromXml(fullData.InspectionXml);

                data = fullData;
            }

            return data;
        }

        /// <summary>
        /// Makes one info request per name, then up to four requests per tested image. Images whose
        /// data comes back null are skipped.
        /// </summary>
        public IList<MScopeImageData> GetImageDatas(string projectName)
        {
            IList<MScopeImageInfo> infos = GetImageInfos(projectName);
            List<MScopeImageData> results = new List<MScopeImageData>();

            foreach (var info in infos)
            {
                MScopeImageData data = GetImageData(info);
                if (data != null)
                    results.Add(data);
            }

            return results;
        }

        #endregion

        #region Profile Methods

        /// <summary>
        /// On timeout it returns an empty array rather than null, so callers can enumerate the
        /// result.
        /// </summary>
        public IList<string> GetProfileNames()
        {
            IList<string> names;

            // Synchronous read of profile names property.
            bool gotNames = _profileNames.GetValue(TIMEOUT_DEFAULT, out names);
            if (!gotNames)
            {
                Logger.Warn("Timed out getting profile names.");
                names = new string[0];
            }

            return names;
        }

        /// <summary>
        /// Returns the profile file bytes, or null with a warning when the wait fails.
        /// </summary>
        public byte[] GetProfileBytes(string name)
        {
            byte[] bytes;

            bool gotBytes = _getProfileBytesFunc.ExecuteAndWait(TIMEOUT_DEFAULT, out bytes, name);
            if (gotBytes && bytes != null)
            {
                return bytes;
            }

            string msg = String.Format("Timed out getting profile bytes for name \"{0}\"", name.ToString());
            Logger.Warn(msg);

            return null;
        }

        /// <summary>
        /// Reports success only by whether LastErrorCached equals ErrorInfo.NoError right after
        /// Execute returns.
        /// </summary>
        public bool WriteProfile(string fileName, byte[] data)
        {
            _writeProfileCmd.Execute(new Tuple<string, byte[]>(fileName, data));
            return LastErrorCached == ErrorInfo.NoError;
        }

        /// <summary>
        /// Same success rule as WriteProfile.
        /// </summary>
        public bool DeleteProfile(string fileName)
        {
            _deleteProfileCmd.Execute(fileName);
            return LastErrorCached == ErrorInfo.NoError;
        }

        #endregion
    }
}
