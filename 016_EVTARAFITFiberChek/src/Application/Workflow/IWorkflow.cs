using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    public interface IWorkflow : INotifyPropertyChanged
    {
        /// <summary>
        /// Indicates whether this workflow is currently the main active workflow.
        /// </summary>
        bool IsActive { get; set; }

        /// <summary>
        /// Indicates whether this workflow is currently selected in user interface.
        /// </summary>
        bool IsSelected { get; }

        /// <summary>
        /// Get the workflow manager instance.
        /// </summary>
        IWorkflowManager WorkflowManager { get; }
    }
}
