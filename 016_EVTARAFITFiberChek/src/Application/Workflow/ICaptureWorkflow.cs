/*
 * Describes a workflow that can go live or capture a frame and exposes the last captured image. It
 * raises events for captures and for going live, and reports property changes.
 */
using System.ComponentModel;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    public interface ICaptureWorkflow : IInspectionWorkflow, INotifyPropertyChanged, ILoadable
    {
        ICATCommand Capture { get; }
        ICATCommand GoLive { get; }
        ICATCommand<string> SaveImage { get; }
        bool IsLive { get; }
        FCProImage LastCapturedImage { get; }
        IEvent<FCProImage> ImageCapturedEvent { get; }
        IEvent GoLiveEvent { get; }
    }
}
