/*
 * Mock Tier 1 app that loads each ".t1olt" file as a WavelengthResult and answers queries from the
 * folders loaded through the base class. Lookups return null or an empty array rather than
 * throwing when the project or item is absent.
 */
using System.Collections.Generic;
using System.Linq;

using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.ENI.TIER1;

namespace EVTARA.FIT.ENI.MockObjects
{
    public class MockTier1App : MockStorageApp<WavelengthResult>, ITier1App
    {
        public MockTier1App() : base("TIER1", ".t1olt")
        {
        }

        protected override WavelengthResult LoadDataItemFromFile( string filePath, StorageName storageName )
        {
            IDictionary<string, string> keyValuePairs = ENIUtils.ParseKeyValuePairsFile( filePath );
            WavelengthResult loadedResult = new WavelengthResult();
            loadedResult.PopulateFrom( keyValuePairs );

            // These three are set after PopulateFrom, so the folder and file name override any
            // matching values parsed from the file's contents.
            loadedResult.ProjectName = storageName.Project;
            loadedResult.FiberID = storageName.FiberID;
            loadedResult.InternalID = storageName.InternalID;

            return loadedResult;
        }

        public WavelengthResult GetWavelengthResult( StorageName name )
        {
            if ( _loadedData.ContainsKey( name.Project ) )
            {
                IDictionary<StorageName, WavelengthResult> project = _loadedData[ name.Project ];
                if ( project.ContainsKey( name ) )
                    return project[ name ];
            }
            return null;
        }

        public IList<Tier1Measurement> GetMeasurements( string projectName )
        {
            if ( _loadedData.ContainsKey( projectName ) )
                return Tier1App.Collate( _loadedData[ projectName ].Values.ToList() );
            return new Tier1Measurement[0];
        }
    }
}
