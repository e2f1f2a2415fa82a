using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    /// <summary>
    /// Edit model of the OLT wavelength table that a device holds, see
    /// <see cref="IOLTWavelengthTablesDeviceSetup"/>.
    /// </summary>
    public interface IOLTWavelengthTableEditModel : INotifyPropertyChanged
    {
    }
}
