/*
 * Shared contract for the PC and device threshold-set setup screens: a read-only current selection
 * and commands to create, duplicate, edit and delete sets, with change notification.
 */
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.ENI;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public interface IPONThresholdSetsSetup : System.ComponentModel.INotifyPropertyChanged
    {
        PONThresholdSet SelectedItem { get; }

        ICATCommand NewItem { get; }

        ICATCommand DuplicateItem { get; }

        ICATCommand EditItem { get; }

        ICATCommand DeleteItem { get; }
    }
}
