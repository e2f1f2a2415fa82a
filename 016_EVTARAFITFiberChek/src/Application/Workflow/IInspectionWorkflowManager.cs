using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    /// <summary>
    /// Keeps the inspection workflows of a window and the one that is selected.
    /// </summary>
    public interface IInspectionWorkflowManager : IWorkflowManager<IInspectionWorkflow>, INotifyPropertyChanged
    {
        /// <summary>
        /// Selects the workflow that matches the current microscope and settings.
        /// </summary>
        void UpdateSelectedWorkflow();
    }
}
