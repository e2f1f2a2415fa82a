using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    /// <summary>
    /// Edit model of the ORL wavelength table that a device holds, see
    /// <see cref="IORLWavelengthTablesDeviceSetup"/>.
    /// </summary>
    public interface IORLWavelengthTableEditModel : INotifyPropertyChanged
    {
    }
}
