/*
 * Serves microscope inspection data from files. Each ".mscope" or ".pcm" file holds image info as
 * key-value pairs. Sibling files with the same base name supply high and low magnification JPEGs
 * and, for tested images, inspection XML and a gzipped feature map. Loaded items live in
 * _loadedData by project and then storage name; the getters read from it and, where coded, sleep
 * for the configured delays first. Profiles are ".pro" files in a Profiles folder under the
 * settings folder given to LoadSettingsFolder, and they are listed, read, written and deleted
 * directly on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.SST;


namespace EVTARA.FIT.ENI.MockObjects
{
    public class MockMscopeApp : MockStorageApp<MScopeImageData>, IMScopeApp
    {
        #region Fields
        
        /// <summary>
        /// Null until LoadSettingsFolder runs; until then the profile methods return an empty list,
        /// null or false.
        /// </summary>
        private string _profilesFolder;

        #endregion

        #region Life Cycle

        private static string GetExtension(string appName)
        {
            return (appName == "MSCOPE") ? ".mscope" : ".pcm";
        }

        public MockMscopeApp(string appName)
            : base(appName, GetExtension(appName))
        {
            if (appName != "MSCOPE" && appName != "PCM")
            {
                throw new ArgumentException("AppName must be either \"MSCOPE\" or \"PCM\"");
            }
        }

        #endregion

        public override void LoadAppConfig(IPropertyMap config)
        {
            // Values are used as Thread.Sleep milliseconds; zero or negative values skip the
            // sleep.
            Delay_GetImageData = config.GetInt("Delay_GetImageData");
            Delay_GetImageInfo = config.GetInt("Delay_GetImageInfo");
        }

        public int Delay_GetImageData { get; set; }

        public int Delay_GetImageInfo { get; set; }

        protected override MScopeImageData LoadDataItemFromFile(string filePath, StorageName storageName)
        {
            return LoadImageData(filePath, storageName);
        }
        
        /// <summary>
        /// MScopeImageInfo.FromFields decides the subtype. Captured info gets captured data with
        /// two images, and any other info is handled as tested data and cast to
        /// MScopeTestedImageInfo.
        /// </summary>
        private static MScopeImageData LoadImageData(string filePath, StorageName storageName)
        {
            var pairs = ENIUtils.ParseKeyValuePairsFile(filePath);
            var data = MScopeImageInfo.FromFields(pairs);
            data.ProjectName = storageName.Project;
            data.FiberID = storageName.FiberID;
            data.InternalID = storageName.InternalID;

            //get images and inspection XML data
            string folder = Path.GetDirectoryName(filePath);
            // Sibling names keep the full base name. For example, C:\s\P1\F1.2.mscope looks for
            // F1.2.hm.jpg, F1.2.lm.jpg, F1.2.pfr.xml and F1.2.fmap.pgm.gz in C:\s\P1.
            string fileNameWithoutExt = Path.GetFileNameWithoutExtension(filePath);
            if (data is MScopeCapturedImageInfo)
            {
                var capData = new MScopeCapturedImageData();
                capData.ImageInfo = data;
                string capImagePath = null;
                capImagePath = Path.Combine(folder, fileNameWithoutExt + ".hm.jpg");
                // A missing sibling file leaves its property unset rather than failing the load.
                if (File.Exists(capImagePath))
                {
                    capData.HighMagImage = File.ReadAllBytes(capImagePath);
                }
                capImagePath = Path.Combine(folder, fileNameWithoutExt + ".lm.jpg");
                if (File.Exists(capImagePath))
                {
                    capData.LowMagImage = File.ReadAllBytes(capImagePath);
                }
                return capData;
            }
            else
            {
                //testedData
                var testedData = new MScopeTestedImageData();
                testedData.ImageInfo = data;
                string testedFilePath = null;
                testedFilePath = Path.Combine(folder, fileNameWithoutExt + ".hm.jpg");
                if (File.Exists(testedFilePath))
                {
                    testedData.HighMagImage = File.ReadAllBytes(testedFilePath);
                }
                testedFilePath = Path.Combine(folder, fileNameWithoutExt + ".lm.jpg");
                if (File.Exists(testedFilePath))
                {
                    testedData.LowMagImage = File.ReadAllBytes(testedFilePath);
                }
                testedFilePath = Path.Combine(folder, fileNameWithoutExt + ".pfr.xml");
                if (File.Exists(testedFilePath))
                {
                    testedData.InspectionXml = File.ReadAllText(testedFilePath);
                }
                // Runs whether or not the XML file existed, passing InspectionXml as it stands.
                data.Cast<MScopeTestedImageInfo>().PopulateFromXml(testedData.InspectionXml);
                testedFilePath = Path.Combine(folder, fileNameWithoutExt + ".fmap.pgm.gz");
                if (File.Exists(testedFilePath))
                {
                    testedData.FeatureMap = new PGMFile(File.ReadAllBytes(testedFilePath), true);
                }
                return testedData;
            }
             
        }

        #region IMockStorageApp Members

        public override void LoadSettingsFolder(string folderPath)
        {
            _profilesFolder = Path.Combine(folderPath, "Profiles");
        }

        #endregion

        #region IMscopeApp Members

        public static MScopeImageData LoadImageData(string filePath)
        {
            // Derives the storage name from the path. The parent folder is the project, and the
            // base name is split on a single dot. For example, ...\ProjA\F12.3.mscope gives fiber
            // F12 and internal ID 3, while F12.mscope gives fiber F12 and an empty internal ID. A
            // name like F.1.2 has three tokens and stays whole as the fiber ID.
            string projectName = new FileInfo(filePath).Directory.Name;
            string fiberID = Path.GetFileNameWithoutExtension(filePath);
            string internalID = "";
            string[] tokes = fiberID.Split('.');
            if (tokes.Length == 2)
            {
                fiberID = tokes[0];
                internalID = tokes[1];
            }
            return LoadImageData(filePath, new StorageName(projectName, fiberID, internalID));
        }

        public MScopeImageInfo GetImageInfo(StorageName name)
        {
            if (Delay_GetImageInfo > 0)
            {
                // Sleeps once per lookup, before the dictionary is checked, so misses are delayed
                // too.
                Thread.Sleep(Delay_GetImageInfo);
            }

            if (_loadedData.ContainsKey(name.Project))
            {
                var projectDict = _loadedData[name.Project];
                if (projectDict.ContainsKey(name))
                {
                    return projectDict[name].ImageInfo;
                }
            }
            return null;
        }

        public IList<MScopeImageInfo> GetImageInfos(string projectName)
        {
            if (_loadedData.ContainsKey(projectName))
            {
                var projectDict = _loadedData[projectName];
                if (Delay_GetImageInfo > 0)
                {
                    // The delay scales with item count: for example, 50 ms with 20 items sleeps
                    // 1000 ms.
                    Thread.Sleep(Delay_GetImageInfo*projectDict.Count);
                }
                return projectDict.Values.Select(i => i.ImageInfo).ToList();
            }
            else
            {
                return new MScopeImageInfo[0];
            }
        }

        /// <summary>
        /// This goes through the private StorageName overload, so Delay_GetImageData does not
        /// apply. Image types other than High and Low return null.
        /// </summary>
        public byte[] GetImageBytes(StorageName name, MScopeImageType imageType)
        {
            var data = GetImageData(name);
            if (data is MScopeCapturedImageData)
            {
                var capData = (MScopeCapturedImageData)data;
                switch (imageType)
                {
                    case MScopeImageType.High:
                        return capData.HighMagImage;
                    case MScopeImageType.Low:
                        return capData.LowMagImage;
                    default:
                        return null;

                }
            }
            else if (data is MScopeTestedImageData)
            {
                var testedData = (MScopeTestedImageData)data;
                switch (imageType)
                {
                    case MScopeImageType.High:
                        return testedData.HighMagImage;
                    case MScopeImageType.Low:
                        return testedData.LowMagImage;
                    default:
                        return null;
                }
            }
            else
            {
                return null;
            }
        }

        public PGMFile GetFeatureMap(MScopeImageInfo imageInfo)
        {
            // Uses the public overload, so Delay_GetImageData applies here.
            var data = GetImageData(imageInfo);
            if (data is MScopeTestedImageData)
            {
                return ((MScopeTestedImageData)data).FeatureMap;
            }
            else
            {
                return null;
            }
        }

        public string GetInspectionXml(MScopeImageInfo imageInfo)
        {
            var data = GetImageData(imageInfo);
            if (data is MScopeTestedImageData)
            {
                return ((MScopeTestedImageData)data).InspectionXml;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Private lookup with no delay; overload resolution on the argument type chooses it over
        /// the public one.
        /// </summary>
        private MScopeImageData GetImageData(StorageName name)
        {
            if (_loadedData.ContainsKey(name.Project))
            {
                var projectDict = _loadedData[name.Project];
                if (projectDict.ContainsKey(name))
                {
                    return projectDict[name];
                }
            }
            return null;
        }

        public MScopeImageData GetImageData(MScopeImageInfo imageInfo)
        {
            if (Delay_GetImageData > 0)
            {
                Thread.Sleep(Delay_GetImageData);
            }
            // The storage name is rebuilt from the info's fields, so they must match the values
            // set at load time for the lookup to hit.
            return GetImageData(new StorageName(imageInfo.ProjectName, imageInfo.FiberID, imageInfo.InternalID));
        }

        public IList<MScopeImageData> GetImageDatas(string projectName)
        {
            if (_loadedData.ContainsKey(projectName))
            {
                var projectDict = _loadedData[projectName];
                // No delay applies here, unlike GetImageInfos.
                return projectDict.Values.ToList();
            }
            else
            {
                return new MScopeImageData[0];
            }
        }

        public IList<string> GetProfileNames()
        {
            var list = new List<string>();
            if (_profilesFolder != null && Directory.Exists(_profilesFolder))
            {
                foreach (var filePath in Directory.GetFiles(_profilesFolder, "*.pro"))
                {
                    // Returns bare file names, which are the form GetProfileBytes and
                    // DeleteProfile take.
                    list.Add(Path.GetFileName(filePath));
                }
            }
            return list;
        }

        public byte[] GetProfileBytes(string name)
        {
            if (_profilesFolder != null)
            {
                var profilePath = Path.Combine(_profilesFolder, name);
                if (File.Exists(profilePath))
                {
                    return File.ReadAllBytes(profilePath);
                }
            }
            return null;
        }

        public bool WriteProfile(string fileName, byte[] data)
        {
            if (_profilesFolder != null)
            {
                // Overwrites any existing file of that name. File.WriteAllBytes throws if the
                // Profiles folder does not exist, so true means the write completed.
                File.WriteAllBytes(Path.Combine(_profilesFolder, fileName), data);
                return true;
            }
            return false;
        }

        public bool DeleteProfile(string fileName)
        {
            if (_profilesFolder != null)
            {
                string profilePath = Path.Combine(_profilesFolder, fileName);
                if (File.Exists(profilePath))
                {
                    File.Delete(profilePath);
                    return true;
                }
            }
            // Returns false both when no settings folder is set and when the file is absent.
            return false;
        }

        #endregion
    }
}
