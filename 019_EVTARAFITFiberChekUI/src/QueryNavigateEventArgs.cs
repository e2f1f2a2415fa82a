/*
 * Event data that carries the current cell, the next cell and the navigation direction; a handler
 * may mark it handled or replace the next cell.
 */
using EVTARA.FIT.FiberChek.UI;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Extends <see cref="System.ComponentModel.HandledEventArgs"/> to provide additional information during current cell item's 
    /// </summary>
    public class QueryNavigateEventArgs : System.ComponentModel.HandledEventArgs
    {
        public QueryNavigateEventArgs(int curColIndex, int curRowIndex,
            int nextColIndex, int nextRowIndex, CellNavigationDirection direction)
        {
            // Any index of -2 or lower yields None instead of reaching the CellPosition
            // constructor, which would throw for it.
            CurrentCellPosition = (curColIndex > -2 && curRowIndex > -2) 
                ? new UI.CellPosition(curColIndex, curRowIndex) : UI.CellPosition.None;
            NextCellPosition = (nextColIndex > -2 && nextRowIndex > -2)
                ? new UI.CellPosition(nextColIndex, nextRowIndex) : UI.CellPosition.None;
            Direction = direction;
        }

        public CellPosition CurrentCellPosition { get; private set; }

        /// <summary>
        /// The only settable property here, letting a handler change the navigation target.
        /// </summary>
        public CellPosition NextCellPosition { get; set; }

        /// <summary>
        /// Direction cell navigating.
        /// </summary>
        public CellNavigationDirection Direction { get; private set; }
    }
}
