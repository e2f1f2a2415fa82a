namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Specifies possible grid cell selection modes.
    /// </summary>
    public enum CellSelectionMode
    {
        /// <summary>
        /// Row and Column select whole lines; Cell selects a single cell.
        /// </summary>
        Row,
        Column,
        Cell
    }
}
