/*
 * Serves loss readings from storage files: ".olt" files for the LOSS app and ".orl" files for
 * RETURNLOSS. Each file is parsed as key-value pairs into a LossReading. The reading's project,
 * fiber ID and internal ID come from its storage name. Lookups go through _loadedData, first by
 * project name and then by storage name.
 */
using System.Collections.Generic;
using System.Linq;


namespace EVTARA.FIT.ENI.MockObjects
{

    public class MockLossApp : MockStorageApp<LossReading>, ILossApp
    {
        private static string GetExtension(string appName)
        {
            // Runs before the name check, because the base constructor comes first; any name other
            // than "LOSS" gets ".orl" and is then rejected.
            return appName == "LOSS" ? ".olt" : ".orl";
        }

        public MockLossApp(string appName)
            : base(appName, GetExtension(appName))
        {
            if (appName != "LOSS" && appName != "RETURNLOSS")
            {
                throw new System.ArgumentException("AppName must be either \"LOSS\" or \"RETURNLOSS\"");
            }
        }

        protected override LossReading LoadDataItemFromFile(string filePath, StorageName storageName)
        {
            var pairs = ENIUtils.ParseKeyValuePairsFile(filePath);
            LossReading reading = new LossReading();
            reading.PopulateFrom(pairs);

            reading.ProjectName = storageName.Project;
            reading.FiberID = storageName.FiberID;
            reading.InternalID = storageName.InternalID;

            return reading;
        }


        public LossReading GetReading(StorageName name)
        {
            if (_loadedData.ContainsKey(name.Project))
            {
                var query = _loadedData[name.Project];
                if (query.ContainsKey(name))
                {
                    return query[name];
                }
            }
            // Returns null if either the project or the name within it is not loaded.
            return null;
        }

        public IList<LossReading> GetReadings(string projectName)
        {
            if (_loadedData.ContainsKey(projectName))
            {
                return _loadedData[projectName].Values.ToList();
            }
            else
            {
                // An unknown project yields an empty fixed-size array rather than null, so callers
                // must not Add to it.
                return new LossReading[0];
            }
        }
    }
}
