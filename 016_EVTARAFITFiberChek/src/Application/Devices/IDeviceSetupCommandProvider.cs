using EVTARA.FIT.Applications.Commanding;
using System.Collections.Generic;

namespace EVTARA.FIT.FiberChek.Application.Devices
{
    /// <summary>
    /// Provides commands that should appear in the
    /// FiberChek Pro "Device Setup" section.
    /// </summary>
    public interface IDeviceSetupCommandProvider
    {
        /// <summary>
        /// Each provider adds its own commands to the Device Setup section.
        /// </summary>
        IEnumerable<ICATCommand> GetSetupCommands();
    }
}
