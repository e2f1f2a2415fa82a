using System;
using System.Collections.Generic;

namespace EVTARA.FIT.FiberChek.Application.Import
{
    // class for handling the information about import state during async operation
    public class ImportEventArgs : EventArgs // it's based on EventArgs
    {
        /// <summary>
        /// Holds the progress of one step in an import: status, current item, and position out of
        /// the total.
        /// </summary>
        public ImportEventArgs(DataOperationStatus status, string itemName, int currentCount, int totalCount) // our baseline values
        {
            Status = status;
            ItemName = itemName;
            CurrentCount = currentCount;
            TotalCount = totalCount;
            // Starts empty on each event so handlers collect failed item names for this report
            // only.
            FailedItems = new List<string>();
        }

        #region Properties
        public DataOperationStatus Status { get; private set; }
        public string ItemName { get; private set; }
        public int CurrentCount { get; private set; }
        public int TotalCount { get; private set; }
        public IList<string> FailedItems { get; private set; }
        /// <summary>
        /// A handler sets this to ask the import to stop all remaining items.
        /// </summary>
        public bool CancelAll { get; set; }
        #endregion
    }
}
