/*
 * Serves stored items from an in-memory copy of a folder tree instead of a device, for any app
 * whose item type is TData. LoadStorageFolder reads each subfolder as a project and hands every
 * matching file to the subclass's LoadDataItemFromFile. The query and delete methods then read and
 * change only the _loadedData dictionary, never the files. The selected project is shared state:
 * GetStorageNames sets it, GetCurrentStorageNames reads it, and the delete methods reset it to
 * "default".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;

using EVTARA.FIT.SST;

namespace EVTARA.FIT.ENI.MockObjects
{
    public interface IMockStorageApp : IStorageApp
    {
        void LoadStorageFolder( string folderPath );
        void LoadAppConfig( IPropertyMap config );

        void LoadSettingsFolder( string folderPath );
    }

    public abstract class MockStorageApp<TData> : IMockStorageApp
    {
        private string _appName;
        private string _dataFileExtension;
        /// <summary>
        /// Maps each project name to that project's items, keyed by the StorageName built from each
        /// file name.
        /// </summary>
        protected IDictionary<string, IDictionary<StorageName, TData>> _loadedData; 

        protected MockStorageApp(string appName, string dataFileExtension)
        {
            _appName = appName;
            _dataFileExtension = dataFileExtension;
            _loadedData = new Dictionary<string, IDictionary<StorageName, TData>>();
            // Starts on "default", which GetProjectNames always lists even when no folder has that
            // name.
            SelectedProjectName = "default";
        }

        public virtual void LoadAppConfig( IPropertyMap config )
        {
            //Nothing here by default
        }

        public virtual void LoadStorageFolder( string folderPath )
        {
            // Each load replaces all earlier data, so items deleted in memory come back on the
            // next load.
            _loadedData.Clear();

            foreach ( string projectFolder in Directory.GetDirectories( folderPath ) )
            {
                // The project name is the subfolder's own name; files directly in folderPath
                // belong to no project and are not read.
                string projectName = Path.GetFileName( projectFolder );
                IDictionary<StorageName, TData> projectData = new Dictionary<StorageName, TData>();
                _loadedData.Add( projectName, projectData );

                LoadProjectFolder( projectFolder, projectName, projectData );
            }
        }

        private void LoadProjectFolder( string folderPath, string projectName, IDictionary<StorageName, TData> projectData )
        {
            foreach ( string filePath in Directory.GetFiles( folderPath, "*" + _dataFileExtension ) )
            {
                // Only the last extension is removed: "F1.7.t1olt" gives "F1.7", which splits into
                // two parts and is kept, while "a.b.c.t1olt" gives three parts and is skipped.
                string[] fileNameParts = Path.GetFileNameWithoutExtension( filePath ).Split( new[] { '.' } );
                if ( fileNameParts.Length == 2 )
                {
                    StorageName name = new StorageName( projectName, fileNameParts[0], fileNameParts[1] );
                    TData dataItem = LoadDataItemFromFile( filePath, name );
                    projectData.Add( name, dataItem );
                }
            }
        }

        virtual public void LoadSettingsFolder( string folderPath )
        {
            //Nothing to do here by default
        }

        protected abstract TData LoadDataItemFromFile( string filePath, StorageName storageName );

        public IList<string> GetProjectNames()
        {
            List<string> names = new List<string>( _loadedData.Keys );
            if ( !_loadedData.ContainsKey( "default" ) )
                names.Add( "default" );
            return names;
        }

        public string SelectedProjectName { get; set; }

        public IList<StorageName> GetStorageNames( string projectName )
        {
            SelectedProjectName = projectName;
            return GetCurrentStorageNames();
        }

        public IList<StorageName> GetCurrentStorageNames()
        {
            if ( _loadedData.ContainsKey( SelectedProjectName ) )
                return new List<StorageName>( _loadedData[ SelectedProjectName ].Keys );
            return new StorageName[0];
        }

        public bool DeleteItem( StorageName name )
        {
            // The item's own Project field chooses the dictionary, not SelectedProjectName.
            if ( _loadedData.ContainsKey( name.Project ) )
            {
                IDictionary<StorageName, TData> project = _loadedData[ name.Project ];
                if ( project.ContainsKey( name ) )
                {
                    project.Remove( name );
                    return true;
                }
            }
            return false;
        }

        public bool DeleteProject( string projectName )
        {
            bool deleted = _loadedData.Remove( projectName );
            // The selection is reset to "default" whenever a project is removed, even if that
            // project was not the selected one.
            if ( deleted )
                SelectedProjectName = "default";
            return deleted;
        }

        public bool DeleteAll()
        {
            _loadedData.Clear();
            SelectedProjectName = "default";
            return true;
        }

        public string Name
        {
            get { return _appName; }
        }

        public bool IsSupported
        {
            get { return true; }
        }

        /// <summary>
        /// Always false, whatever SelectedProjectName or calls on this instance have done.
        /// </summary>
        public bool IsSelected
        {
            get { return false; }
        }

        public bool IsKnown
        {
            get { return true; }
        }
    }
}
