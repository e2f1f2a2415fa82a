using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    /// <summary>
    /// A quick test workflow provides a basic set of commands and views that provide Scope-esque functionality.
    /// </summary>
    /// <remarks>
    /// Use this interface to implement all UI elements for this kind of workflow rather than using LiveTestWorkflowPanel.
    /// </remarks>
    public interface IQuickTestWorkflow : IInspectionWorkflow
    {
        /// <summary>
        /// Quick test state flags and mode.
        /// </summary>
        bool IsFrozen { get; }
        bool IsArchived { get; }
        QuickTestMode Mode { get; set; }
        ICATCommand Capture { get; }

        IEvent<FCProImage> ImageCapturedEvent { get; }

        ICATCommand<string> SaveImage { get; }

        void OpenFile(string filePath);

        ICATCommand ViewReport { get; }

        bool IsOpenedFileState { get; }
    }

    /// <summary>
    /// Test is 0, so it is the default mode.
    /// </summary>
    public enum QuickTestMode
    {
        Test,
        Freeze
    }
}
