/*
 * Supplies a fixed IDeviceApp description and a Tier 1 MFR app that reads MPOOpmResult items from
 * ".t1mfr" files through the MockStorageApp base. Each file's key/value pairs fill a result
 * stamped with its storage name. Lookups go first by project and then by the full StorageName.
 * GetMeasurements hands one project's stored results to Tier1MFRApp.Collate.
 */
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.ENI.MockObjects
{
    /// <summary>
    /// Reports the app as supported and known but never selected, whatever name it is given.
    /// </summary>
    internal class MockApp : IDeviceApp
    {
        public MockApp(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public bool IsSupported
        {
            get { return true; }
        }

        public bool IsSelected
        {
            get { return false; }
        }

        public bool IsKnown
        {
            get { return true; }
        }
    }

    public class MockTier1MFRApp : MockStorageApp<MPOOpmResult>, ITier1MFRApp
    {
        public MockTier1MFRApp()
            : base("TIER1MFR", ".t1mfr")
        {
        }

        protected override MPOOpmResult LoadDataItemFromFile(string filePath, StorageName storageName)
        {
            var dict = ENIUtils.ParseKeyValuePairsFile(filePath);
            var reading = new MPOOpmResult();
            reading.PopulateFrom(dict);
            reading.ProjectName = storageName.Project;
            reading.FiberID = storageName.FiberID;
            reading.InternalID = storageName.InternalID;
            return reading;
        }

        /// <summary>
        /// Returns null when either the project or the exact name (project, fiber ID and internal
        /// ID) is absent.
        /// </summary>
        public MPOOpmResult GetWavelengthResult(StorageName name)
        {
            if (_loadedData.ContainsKey(name.Project))
            {
                var dict = _loadedData[name.Project];
                if (dict.ContainsKey(name))
                {
                    return dict[name];
                }
            }
            return null;
        }

        public IList<Tier1MFRMeasurement> GetMeasurements(string projectName)
        {
            if (_loadedData.ContainsKey(projectName))
            {
                // Collate receives a new list of the project's values; an unknown project gets a
                // fixed-size empty array instead.
                return Tier1MFRApp.Collate(_loadedData[projectName].Values.ToList());
            }
            else
                return new Tier1MFRMeasurement[0];
        }
    }
}
