using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using EVTARA.FIT.Applications.Commanding;

namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// An object that vends an object that acts as a 'helper' for an interface that allows selection of a single item from a collection of items (i.e. selection
    /// from a dropdown / combobox or from a listview).
    /// </summary>
    /// <typeparam name="T">The type of item that this interface helper works with.</typeparam>
    public interface ISelector<T> : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the currently selected item.
        /// </summary>
        T SelectedItem { get; }

        /// <summary>
        /// Sets the command used to changed the selected item.
        /// </summary>
        ICATCommand<T> SetSelectedItem { get; }

        /// <summary>
        /// Gets the items that can be selected.
        /// </summary>
        ReadOnlyObservableCollection<T> AvailableItems { get; }
    }
}
