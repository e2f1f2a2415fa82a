/*
 * Manages import workflows, which are added through AddWorkflow. It holds a device list, a
 * selection command and a selected device at manager level, and these members share their names
 * with those on each workflow.
 */
using System.Collections.ObjectModel;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;

using EVTARA.FIT.FiberChek.Application.Workflow;

namespace EVTARA.FIT.FiberChek.Application.Import
{
    public interface IImportWorkflowManager : IWorkflowManager<IImportWorkflow>
    {
        ReadOnlyObservableCollection<IDataStorageDevice> AvailableDevices { get; }
        ICATCommand<IDataStorageDevice> SetSelectedDevice { get; }
        IDataStorageDevice SelectedDevice { get; }

        void AddWorkflow(IImportWorkflow workflow);
    }
}
