using System;
using System.Collections.Generic;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Application.Devices
{
    /// <summary>
    /// The FiberChek IModuleRegistry interface provides services for the FiberChek client application to
    /// be notified of removal or addition of various modules.
    /// </summary>
    public interface IModuleRegistry2
    {
        /// <summary>
        /// Event handler that is invoked when a module is added 
        /// </summary>
        event EventHandler<EventArgs<Type>> ModuleAdded;

        /// <summary>
        /// Event handler that is invoked when a module is removed 
        /// </summary>
        event EventHandler<EventArgs<Type>> ModuleRemoved;

        /// <summary>
        /// Returns module types, the same kind of value the add and remove events carry.
        /// </summary>
        IEnumerable<Type> GetAvailableModules();
    }
}
