using System;
using System.ComponentModel;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Database;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    /// <summary>
    /// Allows performing inspection within the context of an inspection job.
    /// </summary>
    public interface IJobWorkflow : INotifyPropertyChanged, IInspectionWorkflow
    {
        /// <summary>
        /// Indicates whether a job has been initialized for this workflow.
        /// </summary>
        bool IsStarted { get; }

        /// <summary>
        /// Name of the started job; meaningful once IsStarted is true.
        /// </summary>
        string JobName { get; }

        string DataDirectory { get; }

        ITestLabelProvider LabelProvider { get; }

        JobInfo JobInfo { get; }

        /// <summary>
        /// The index of the fiber that the workflow is currently pointing to.
        /// </summary>
        ICATCommand<int> GoToFiberIndex { get; }

        /// <summary>
        /// The int parameter is the fiber index whose result is cleared.
        /// </summary>
        ICATCommand<int> ClearInspectionResult { get; }
        
        ICATCommand ViewCurrentInspection { get; }

        /// <summary>
        /// startIndex is the zero-based fiber position at which the job begins.
        /// </summary>
        void StartJob(JobInfo jobInfo, ITestLabelProvider labelProvider, int startIndex);

        /// <summary>
        /// Same as the other overload, and also takes the user info.
        /// </summary>
        void StartJob(JobInfo jobInfo, ITestLabelProvider labelProvider, int startIndex, IUserInfo userInfo);

        /// <summary>
        /// Check this before invoking GoToFiberIndex with the same index.
        /// </summary>
        bool CanGoToFiberIndex(int index);

        ICATCommand RejectFiber { get; }

        /// <summary>
        /// Advance to the next fiber of the sequence.
        /// </summary>
        ICATCommand NextFiber { get; }

        int CurrentFiberIndex { get; }

        int TestedFiberCount { get; }
                
        /// <summary>
        /// Indicates whether the most recently tested fiber has passed its inspection.
        /// </summary>
        bool? CurrentTestResult { get; }

        string CurrentTestName { get; }

        string CurrentTestComments { get; set; }

        ICATCommand FinishJob { get; }

        ICATCommand DiscardJob { get; }

        ICATCommand SaveAndCloseJob { get; }

        /// <summary>
        /// True while the workflow is restarting; StartedOver fires after it.
        /// </summary>
        bool IsStartingOver { get; }

        event EventHandler StartedOver;
    }
}
