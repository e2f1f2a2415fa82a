/*
 * Read-only shape of a menu entry: a header, the command it runs, visibility and enabled flags,
 * and child entries that form a tree.
 */
using EVTARA.FIT.Applications.Commanding;
using System.Collections.ObjectModel;

namespace EVTARA.FIT.Applications
{
    public interface IMenuItem
    {
        string Header { get; }
        ICATCommand Command { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        ReadOnlyObservableCollection<IMenuItem> Children { get; }
    }
}
