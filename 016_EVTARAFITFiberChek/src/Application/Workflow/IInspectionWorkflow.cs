using System.ComponentModel;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.Measurement;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    using System;

    /// <summary>
    /// An inspection workflow defines the state and actions for inspecting fiber(s).
    /// </summary>
    public interface IInspectionWorkflow : IWorkflow, INotifyPropertyChanged, ILoadable
    {
        /// <summary>
        /// Selects among MPC fibers for multi-fiber inspection.
        /// </summary>
        IMPCSelector MPCSelector { get; }

        bool IsInHomeState { get; }

        void GoToHomeState();

        /// <summary>
        /// Fired after the workflow transitions to its home state.
        /// </summary>
        event EventHandler EnteredHomeState;

        bool IsLive { get; }

        bool IsInspected { get; }

        /// <summary>
        /// Measurement from the latest inspection.
        /// </summary>
        IEndfaceMeasurement CurrentResult { get; }

        IEndfaceDocumentModel EndfaceDocumentModel { get; }

        ICATCommand GoLive { get; }

        ICATCommand TestFiber { get; }

        /// <summary>
        /// Parameterized command taking two strings.
        /// </summary>
        IParameterizedCATCommand<string, string> SaveReport { get; }

        ICATCommand ViewReportDetails { get; }

        // Events:

        IEvent GoLiveEvent { get; }

        IEvent InspectionStartedEvent { get; }

        /// <summary>
        /// This event fires when the image capture has completed. This event is not for delivering the results
        /// of the inspection.
        /// </summary>
        IEvent InspectionImageCaptureCompletedEvent { get; }

        /// <summary>
        /// Carries the combined inspection result. Image capture completion has its own event.
        /// </summary>
        IEvent<CombinedInspectionResult> InspectionCompletedEvent { get; }
        
        /// <summary>
        /// Reports on the progress of the underlying PDF and XML report generation.
        /// </summary>
        event EventHandler<ConsolidatedReportEventArgs> ReportProgressUpdated;

        IEvent ReportArchiveStartedEvent { get; }

        /// <summary>
        /// The string payload reports the archived report.
        /// </summary>
        IEvent<string> ReportArchivedEvent { get; }
    }
}
