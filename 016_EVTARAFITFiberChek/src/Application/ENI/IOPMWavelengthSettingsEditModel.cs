/*
 * Holds one editable wavelength row (wavelength, reference, limit and a visibility flag), with
 * change notification for binding.
 */
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public interface IOPMWavelengthSettingsEditModel : INotifyPropertyChanged
    {
        int Wavelength { get; set; }
        double Reference { get; set; }
        double Limit { get; set; }
        bool IsVisible { get; set; }
    }
}
