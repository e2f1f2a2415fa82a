/*
 * Edits an OPMWavelengthTable as a named, bindable list of wavelength rows. CopyFrom loads an
 * existing table into the model, AddWavelength and RemoveWavelength change the rows, and
 * ToWavelengthTable builds a table from the edited state. HasChanges and ShouldValidateHasName are
 * exposed for the editor.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using EVTARA.FIT.ENI;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public interface IOPMWavelengthTableEditModel : INotifyPropertyChanged
    {
        string Name { get; set; }
        ReadOnlyObservableCollection<IOPMWavelengthSettingsEditModel> Wavelengths { get; }

        void AddWavelength();
        void RemoveWavelength(IOPMWavelengthSettingsEditModel wavelength);

        void CopyFrom(OPMWavelengthTable source);
        OPMWavelengthTable ToWavelengthTable();

        bool HasChanges { get; }

        bool ShouldValidateHasName { get; set; }
    }
}
