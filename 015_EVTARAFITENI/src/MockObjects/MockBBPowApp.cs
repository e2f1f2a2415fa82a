/*
 * Serves BBPOW readings from files rather than from a device. The MockStorageApp base is given the
 * ".pmf" extension. This class turns one file into a BBPowReading and answers lookups from the
 * base's _loadedData, which maps a project name to that project's readings keyed by StorageName.
 * LoadDataItemFromFile parses the file's key/value pairs, fills a reading and stamps it with the
 * identity of its storage name. GetReading and GetReadings then only read from that map and never
 * change it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.ENI.MockObjects
{
    /// <summary>
    /// Mock Implementation of BBPOW App
    /// </summary>
    public class MockBBPowApp : MockStorageApp<BBPowReading>, IBBPowApp
    {
        public MockBBPowApp(string appName)
            : base(appName, ".pmf")
        {
            // The base constructor has already run with this name by the time the check throws.
            // Any name other than the two exact, case-sensitive strings is rejected with
            // ArgumentException.
            if (appName != "BBPOW" && appName != "BBPOWFULL")
            {
                throw new ArgumentException("AppName must be either \"BBPOW\" or \"BBPOWFULL\"");
            }
        }

        protected override BBPowReading LoadDataItemFromFile(string filePath, StorageName storageName)
        {
            var dict = ENIUtils.ParseKeyValuePairsFile(filePath);
            var reading = new BBPowReading();
            reading.PopulateFrom(dict);
            // The three identity fields are set after PopulateFrom, so the storage name's project,
            // fiber ID and internal ID replace anything PopulateFrom put in them.
            reading.ProjectName = storageName.Project;
            reading.FiberID = storageName.FiberID;
            reading.InternalID = storageName.InternalID;
            return reading;
        }
        #region IBBPOWApp

        public Range<int> WavelengthRange
        {
            get { throw new NotImplementedException(); }
        }

        public Range<double> PowerRange
        {
            get { throw new NotImplementedException(); }
        }

        public IList<int> GetWavelengths()
        {
            throw new NotImplementedException();
        }

        public bool AddWavelength(int value)
        {
            throw new NotImplementedException();
        }

        public bool RemoveWavelength(int value)
        {
            throw new NotImplementedException();
        }

        public IDictionary<int, double> GetWavelengthReferences()
        {
            throw new NotImplementedException();
        }

        public bool SetWavelengthReference(int wavelength, double reference)
        {
            throw new NotImplementedException();
        }

        public IDictionary<int, double> GetWavelengthLimits()
        {
            throw new NotImplementedException();
        }

        public bool SetWavelengthLimit(int wavelength, double limit)
        {
            throw new NotImplementedException();
        }

        public IDictionary<int, bool> GetWavelengthVisibilities()
        {
            throw new NotImplementedException();
        }

        public bool SetWavelengthVisibility(int wavelength, bool isVisible)
        {
            throw new NotImplementedException();
        }

        public OPMWavelengthTable GetWavelengthTable()
        {
            throw new NotImplementedException();
        }

        public bool SetWavelengthTable(OPMWavelengthTable table)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IBBPowApp methods

        public BBPowReading GetReading(StorageName name)
        {
            // The lookup has two steps. The project name picks the per-project map, and then the
            // whole StorageName must match a key. By StorageName.Equals, a match needs the
            // project, fiber ID and internal ID to be equal.
            if (_loadedData.ContainsKey(name.Project))
            {
                var dict = _loadedData[name.Project];
                if (dict.ContainsKey(name))
                {
                    return dict[name];
                }
            }
            // An unknown project or name gives null, not an exception, so callers must check the
            // result.
            return null;
        }

        public IList<BBPowReading> GetReadings(string projectName)
        {
            if (_loadedData.ContainsKey(projectName))
            {
                // ToList builds a new list on each call, so changing it does not touch the stored
                // map. An unknown project instead gets a zero-length array, which is a fixed-size
                // IList: Add on it throws NotSupportedException.
                return _loadedData[projectName].Values.ToList();
            }
            else
                return new BBPowReading[0];
        }

        #endregion


        public void Dispose()
        {
        }
    }
}
