/*
 * Defines an import workflow. It lists the available data-storage devices, sets one as selected
 * through a command, holds a destination path, and runs an Import command. Refresh and
 * NeedsRefresh let the owner reload state, and ImportCompletedSuccessfully notifies listeners when
 * an import succeeds. SpecificDeviceTypeKey ties the workflow to the wrapped device type it
 * handles.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Application.FCMobile;
using EVTARA.FIT.FiberChek.Application.Workflow;

namespace EVTARA.FIT.FiberChek.Application.Import
{
    public interface IImportWorkflow : IWorkflow, INotifyPropertyChanged, ILoadable
    {
        Type SpecificDeviceTypeKey { get; }
        ReadOnlyObservableCollection<IDataStorageDevice> AvailableDevices { get; }
        ICATCommand<IDataStorageDevice> SetSelectedDevice { get; }
        IDataStorageDevice SelectedDevice { get; }

        IImportWorkflowManager WorkflowManager { get; }

        string ImportDestinationPath { get; set; }

        ICATCommand Import { get; }

        void Refresh();

        bool NeedsRefresh { get; }

        event Action ImportCompletedSuccessfully;
    }
}
