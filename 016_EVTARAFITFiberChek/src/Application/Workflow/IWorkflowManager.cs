using System.Collections.ObjectModel;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    /// <summary>
    /// A manager of workflows, whatever their type; see <see cref="IWorkflowManager{T}"/>.
    /// </summary>
    public interface IWorkflowManager
    {
    }

    /// <summary>
    /// Provides services for managing a set of workflows.
    /// </summary>
    public interface IWorkflowManager<T> : IWorkflowManager where T : IWorkflow
    {
        /// <summary>
        /// Workflows available in this instance.
        /// </summary>
        ReadOnlyObservableCollection<T> AvailableWorkflows { get; }

        /// <summary>
        /// Get the selected workflow.
        /// </summary>
        T SelectedWorkflow { get; }
    }
}
