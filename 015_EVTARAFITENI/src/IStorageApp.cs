using System.Collections.Generic;

namespace EVTARA.FIT.ENI
{
    /// <summary>
    /// Defines message types for storage apps.
    /// </summary>
    public static class StorageAppMessageTypes
    {
        /// <summary>
        /// Project names
        /// </summary>
        public const string ProjectNames = "ProjectNames";
        /// <summary>
        /// Selected project name
        /// </summary>
        public const string SelectedProjectName = "SelectedProjectName";
        /// <summary>
        /// Current storage names
        /// </summary>
        public const string CurrentStorageNames = "CurrentStorageNames";
        /// <summary>
        /// Delete item
        /// </summary>
        public const string DeleteItem = "DeleteItem";
        /// <summary>
        /// Delete project
        /// </summary>
        public const string DeleteProject = "DeleteProject";
        /// <summary>
        /// Delete all
        /// </summary>
        public const string DeleteAll = "DeleteAll";
    }

    /// <summary>
    /// Defines a device app that stores items in projects.
    /// </summary>
    public interface IStorageApp : IDeviceApp
    {
        /// <summary>
        /// Gets the project names.
        /// </summary>
        /// <returns></returns>
        IList<string> GetProjectNames();

        /// <summary>
        /// Gets or sets the name of the selected project.
        /// </summary>
        string SelectedProjectName { get; set; }

        /// <summary>
        /// Selects the specified project and gets its storage names.
        /// </summary>
        /// <param name="projectName">Name of the project.</param>
        /// <returns></returns>
        IList<StorageName> GetStorageNames( string projectName );

        /// <summary>
        /// Gets the storage names in the selected project.
        /// </summary>
        /// <returns></returns>
        IList<StorageName> GetCurrentStorageNames();

        /// <summary>
        /// Deletes the specified item.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        bool DeleteItem( StorageName name );

        /// <summary>
        /// Deletes the specified project.
        /// </summary>
        /// <param name="projectName">Name of the project.</param>
        /// <returns></returns>
        bool DeleteProject( string projectName );

        /// <summary>
        /// Deletes all items.
        /// </summary>
        /// <returns></returns>
        bool DeleteAll();
    }
}
