using EVTARA.FIT.Applications;
using EVTARA.FIT.FiberChek.Application.Import;
using System;
using System.Collections.ObjectModel;
using EVTARA.FIT.FiberChek.Application.StrataSync;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    /// <summary>
    /// Imports whole projects from the selected ENI device.
    /// </summary>
    public interface IENIProjectImportWorkflow : IImportWorkflow
    {
        IENIDevice2 SelectedDevice { get; }
        ReadOnlyObservableCollection<ProjectInfo> Projects { get; }

        /// <summary>
        /// Imports the project with this name from the device.
        /// </summary>
        void ImportProject(string projectName);

        /// <summary>
        /// When true, data that has already been imported is skipped.
        /// </summary>
        bool ImportOnlyNewData { get; set; }

        /// <summary>
        /// If true, Fieldscope import will be configured to import
        /// the FiberChek Pro user info into the project
        /// </summary>
        bool IncludeFCProUserInfo { get; set; }

        /// <summary>
        /// Raised when an imported file has the same name as an existing one; the handler chooses
        /// how to resolve it.
        /// </summary>
        event EventHandler<NameConflictEventArgs> ImportFileConflict;

        /// <summary>
        /// Raised repeatedly while an import is running.
        /// </summary>
        event EventHandler<ProjectImportEventArgs> ImportProgressUpdated;

        /// <summary>
        /// Deletes the project with this name from the device.
        /// </summary>
        void DeleteProject(string projectName);

        IStrataSyncDevice GetStrataSyncDevice();
    }
}
