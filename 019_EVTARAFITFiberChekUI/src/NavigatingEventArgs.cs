using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Extends <see cref="CancelEventArgs"/> to specify old cell row/column.
    /// </summary>
    public class NavigatingEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Event arguments raised before the current cell moves; setting Cancel keeps the old cell.
        /// </summary>
        public NavigatingEventArgs(int oldColIndex, int oldRowIndex,
            int newColIndex, int newRowIndex)
        {
            // Indices below -2 would make the CellPosition constructor throw on anything under -1,
            // so only -2 passes this check and still throws; indices below -2 map to None.
            OldCellPosition = (oldColIndex > -2 && oldRowIndex > -2) 
                ? new UI.CellPosition(oldColIndex, oldRowIndex) : CellPosition.None;
            NewCellPosition = (newColIndex > -2 && newRowIndex > -2)
                ? new UI.CellPosition(newColIndex, newRowIndex) : CellPosition.None;
        }

        /// <summary>
        /// Old cell column/row indices.
        /// </summary>
        public CellPosition OldCellPosition { get; private set; }

        /// <summary>
        /// New cell column/row indices.
        /// </summary>
        public CellPosition NewCellPosition { get; private set; }
    }
}
