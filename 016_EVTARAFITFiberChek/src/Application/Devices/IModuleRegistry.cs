using EVTARA.FIT.DotNetCommons;
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.FiberChek.Application.Devices
{
    /// <summary>
    /// An interface to allow modules to self-register with the Context and be notified
    /// about other potential modules. This can be utilized for applications and services.
    /// </summary>
    public interface IModuleRegistry
    {
        /// <summary>
        /// Raised for every device module that registers after startup; the argument is the
        /// module's Type.
        /// </summary>
        event EventHandler<EventArgs<Type>> NewDeviceModule;

        /// <summary>
        /// Modules that have registered so far.
        /// </summary>
        IEnumerable<Type> AvailableModules { get; }
    }
}
