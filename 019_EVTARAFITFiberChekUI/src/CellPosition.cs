/*
 * Value type for a grid cell's column and row, with value equality and a None sentinel. The public
 * constructor cannot produce None, because it rejects anything below -1, while None holds
 * int.MinValue in both fields.
 */
namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Column-row cell position.  Negative values are not valid.
    /// </summary>
    public struct CellPosition
    {
        private int _columnIndex, _rowIndex;
       

        /// <summary>
        /// Ignores all its arguments; it is used only to build None.
        /// </summary>
        private CellPosition(int c, int r, bool isNone)
        {
            _columnIndex = int.MinValue;
            _rowIndex = int.MinValue;
        }

        /// <summary>
        /// Construct new position.
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <param name="rowIndex"></param>
        public CellPosition(int columnIndex, int rowIndex)
        {
            // -1 is accepted, so the smallest position this constructor builds is (-1, -1).
            if (columnIndex < -1) throw new System.ArgumentOutOfRangeException("columnIndex", "Cannot be less than negative one");
            if (rowIndex < -1) throw new System.ArgumentOutOfRangeException("rowIndex", "Cannot be less than negative one");
            _columnIndex = columnIndex;
            _rowIndex = rowIndex;
        }
        
        public int ColumnIndex
        {
            get { return _columnIndex; }
        }

        public int RowIndex
        {
            get { return _rowIndex; }
        }

        public override bool Equals(object obj)
        {
            if (obj is CellPosition)
            {
                CellPosition t = (CellPosition)obj;
                return t.ColumnIndex == ColumnIndex && t.RowIndex == RowIndex;

            }
            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The constant is beyond int range, so the product is a long and the cast keeps
                // only its low 32 bits. Unchecked stops that cast from throwing in a checked
                // build.
                return (int)(RowIndex * 2654435761) + ColumnIndex;
            }
        }

        /// <summary>
        /// Default "empty" value
        /// </summary>
        public static readonly CellPosition None = new CellPosition(0, 0, true);
        
        public static bool operator ==(CellPosition p1, CellPosition p2)
        {
            return p1.Equals(p2);
        }

        public static bool operator !=(CellPosition p1, CellPosition p2)
        {
            return !p1.Equals(p2);
        }
    } 
}
