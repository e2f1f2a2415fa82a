/*
 * Exposes the PC-side OPMWavelengthTable items for a setup screen: a bindable read-only observable
 * collection, a settable selection, and commands to create, duplicate, edit and delete items.
 * Property-change notification lets a bound view follow SelectedPCItem.
 */
using EVTARA.FIT.Applications.Commanding;
using System.Collections.ObjectModel;
using EVTARA.FIT.ENI;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public interface IOPMWavelengthTablesPCSetup : System.ComponentModel.INotifyPropertyChanged
    {
        ReadOnlyObservableCollection<OPMWavelengthTable> AvailablePCItems { get; }

        OPMWavelengthTable SelectedPCItem { get; set; }

        ICATCommand NewPCItem { get; }

        ICATCommand DuplicatePCItem { get; }

        ICATCommand EditPCItem { get; }

        ICATCommand DeletePCItem { get; }
    }
}
