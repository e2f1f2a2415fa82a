using System;
using System.Linq;
using EVTARA.FIT.FiberChek.Application.FCMobile;

namespace EVTARA.FIT.FiberChek.Application.Import
{
    /// <summary>
    /// A field device wrapped so all import workflows can treat it the same way.
    /// </summary>
    public interface IDataStorageDevice
    {
        /// <summary>
        /// This is the type of the IDevice that is being wrapped
        /// For the SmartFiberImportWorkflow, this would be `FCMDevice`, for example.
        /// Because the wrapped devices don't expose interfaces, this is the next best for casting/comparing/type-safety.
        /// </summary>
        Type SpecificDeviceTypeKey { get; }

        /// <summary>
        /// This is the actual wrapped device that must be casted before being used.
        /// ALTERNATIVE: Although not yet used, we could heavily refactor both the
        /// low level (IFCMDevice, IDevHubDevice, IENIDeviceHost) and high level
        /// (IDataStorageDevice, IENIDevice2), and centralize these high level devices
        /// in each of the specific workflows (i.e. FieldScopeImportWorkflow, and SmartFiberImportWorkflow)
        /// So instead, for FieldScope, you would have to reference a `Source` inside the
        /// FCM device, for example.
        /// </summary>
        object ActualDevice { get; }

        /// <summary>
        /// This is the user-facing display name (usually from the device).
        /// </summary>
        string DisplayName { get; }
    }
}
