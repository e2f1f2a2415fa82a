/*
 * Holds the over, pass and warn values for a single wavelength, which has only a getter and so
 * cannot be changed through this model.
 */
using System.ComponentModel;
using EVTARA.FIT.ENI;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public interface IPONWavelengthThresholdsEditModel : INotifyPropertyChanged
    {
        double Over { get; set; }
        double Pass { get; set; }
        double Warn { get; set; }
        int Wavelength { get; }
    }
}
