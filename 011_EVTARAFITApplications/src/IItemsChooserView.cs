using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// Represents a view that can be used to select items from a list.
    /// </summary>
    public interface IItemsChooserView<T>
    {
        /// <summary>
        /// selectedItems is an out parameter, so implementations must assign it on every path.
        /// </summary>
        bool Show(string caption, bool initiallySelectAll, IEnumerable<T> itemsToSelect, out IEnumerable<T> selectedItems);
    }
}
