using EVTARA.FIT.Applications.Commanding;
using System.Collections.ObjectModel;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    /// <summary>
    /// Tracks the connected ENI devices and which one is selected.
    /// </summary>
    public interface IENIDeviceManager2
    {
        /// <summary>
        /// The selected ENI Device
        /// </summary>
        IENIDevice2 SelectedDevice { get; }

        /// <summary>
        /// Sets the selected ENI Device
        /// </summary>
        ICATCommand<IENIDevice2> SetSelectedDevice { get; }

        /// <summary>
        /// Gets the available ENI Devices list.
        /// </summary>
        /// <value>The available ENI Devices</value>
        ReadOnlyObservableCollection<IENIDevice2> AvailableDevices { get; }

        /// <summary>
        /// Sets the selected ENI Device up.
        /// </summary>
        ICATCommand<IENIDevice2> SetupDevice { get; }
    }
}
