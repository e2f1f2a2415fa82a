/*
 * Serves PON power readings from ".pnm" key-value files for the PON and XGPON apps and groups them
 * into reading tuples. Threshold and wavelength members throw NotSupportedException. GetReadings
 * collects a project's single readings in the order GetStorageNames yields them. It then groups
 * readings with equal fiber ID and timestamp into one PONReadingTuple each.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.ENI.MockObjects
{
    public class MockPONApp : MockStorageApp<PONReading>, IPONApp
    {

        #region Life Cycle

        public MockPONApp(string appName)
            : base(appName, ".pnm")
        {
            // Checked after the base constructor has already run with the ".pnm" extension.
            if (appName != "PON" && appName != "XGPON")
            {
                throw new System.ArgumentException("AppName must be either \"PON\" or \"XGPON\"");
            }
        }

        #endregion

        protected override PONReading LoadDataItemFromFile(string filePath, StorageName storageName)
        {
            var pairs = ENIUtils.ParseKeyValuePairsFile(filePath);
            PONReading reading = new PONReading();
            reading.PopulateFrom(pairs);

            reading.ProjectName = storageName.Project;
            reading.FiberID = storageName.FiberID;
            reading.InternalID = storageName.InternalID;
            return reading;
        }

        #region Methods

        public ReadOnlyCollection<int> SupportedWavelengths
        {
            // Wavelength and threshold queries all throw, so callers of this mock must not rely on
            // them.
            get { throw new System.NotSupportedException(); }
        }

        public ReadOnlyCollection<PONWavelengthInfo> SupportedWavelengthInfos
        {
            get { throw new System.NotSupportedException(); }
        }

        public string SelectedThresholdSetName
        {
            get
            {
                throw new System.NotSupportedException();
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        public IEnumerable<string> GetThresholdSetNames()
        {
            throw new System.NotSupportedException();
        }

        public PONThresholdSet GetSelectedThresholdSet()
        {
            throw new System.NotSupportedException();
        }

        public IList<PONWavelengthThresholds> GetCurrentThresholds()
        {
            throw new System.NotSupportedException();
        }

        public IEnumerable<PONThresholdSet> GetAllThresholdSets()
        {
            throw new System.NotSupportedException();
        }

        public bool SaveThresholdSet(PONThresholdSet set)
        {
            throw new System.NotSupportedException();
        }

        public bool DeleteThresholdSet(string name)
        {
            throw new System.NotSupportedException();
        }

        public bool SetSelectedThresholdSetName(string name)
        {
            throw new System.NotSupportedException();
        }

        public bool SetCurrentThresholds(IList<PONWavelengthThresholds> thresholds)
        {
            throw new System.NotSupportedException();
        }

        public bool SaveCurThresholdsToName(string name)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Ends the list at the first storage name with no loaded reading instead of skipping it,
        /// so names after a gap contribute nothing.
        /// </summary>
        private IList<PONReading> GetSingleReadings(string projectName)
        {
            var names = GetStorageNames(projectName);
            var result = new List<PONReading>();
            foreach (var name in names)
            {
                var item = GetSingleReading(name);
                if (item == null)
                {
                    break;
                }
                result.Add(item);
            }
            return result;
        }

        public IList<PONReadingTuple> GetReadings(string projectName)
        {
            var names = GetStorageNames(projectName);
            var readings = GetSingleReadings(projectName);

            List<PONReadingTuple> tuples = new List<PONReadingTuple>();
            ListDictionary<int, PONReading> temp = new ListDictionary<int, PONReading>();
            foreach (var reading in readings)
            {
                // Readings with equal FiberID and Timestamp produce equal keys and land in one
                // group.
                int key = reading.FiberID.GetHashCode() ^ reading.Timestamp.GetHashCode();
                temp[key].Add(reading);
            }
            foreach (var readingsInGroup in temp.Values)
            {
                // Guards the tuple against an empty group, since it reads the fiber and time from
                // the first element.
                if (readingsInGroup.Count > 0)
                {
                    PONReadingTuple tuple = new PONReadingTuple();
                    tuple.ProjectName = projectName;
                    // The group's fiber ID and timestamp come from its first reading.
                    tuple.FiberID = readingsInGroup[0].FiberID;
                    tuple.Timestamp = readingsInGroup[0].Timestamp;
                    // ReadOnlyCollection wraps the group's list rather than copying it.
                    tuple.Readings = new ReadOnlyCollection<PONReading>(readingsInGroup);
                    tuples.Add(tuple);
                }
            }
            return tuples;
        }

        public PONReading GetSingleReading(StorageName name)
        {
            if (_loadedData.ContainsKey(name.Project))
            {
                var projectDict = _loadedData[name.Project];
                if (projectDict.ContainsKey(name))
                {
                    return projectDict[name];
                }
            }
            // Returns null when the project or the name within it is not loaded.
            return null;
        }

        #endregion

    }
}
