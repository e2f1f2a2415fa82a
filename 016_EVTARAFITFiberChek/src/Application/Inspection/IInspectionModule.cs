using EVTARA.FIT.Applications;
using System;
using EVTARA.FIT.Applications.Setup;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    /// <summary>
    /// The microscope inspection module: loaded when a microscope arrives, provides the inspection setup pages.
    /// </summary>
    public interface IInspectionModule : IModule, ISetupProvider, IDisposable
    {
    }
}
