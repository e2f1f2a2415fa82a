using System.Linq;
using EVTARA.FIT.FiberChek.Measurement;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    /// <summary>
    /// An interface for a read-only document model appropriate
    /// for consumption by a <see cref="IEditMeasurementBase" />.
    /// </summary>
    public interface IConnectorDocumentModel : 
        IEndfaceDocumentModel, INotifyPropertyChanged, IFocusMetricsSource
    {
        /// <summary>
        /// The test being shown; this model only reads it.
        /// </summary>
        IConnectorTest ConnectorTest { get; }

        /// <summary>
        /// Cells indexed by column and row.
        /// </summary>
        IRibbonConnectorCell[,] Cells { get; }

        // Note that the "current" position uses the semantic ordering
        // so that column/row loops with each being decremented from its
        // maximum value.  For example, a standard MPO-12 ribbon
        // will default to whatever column is the bottom-most in the y direction.

        int CurrentColumn { get; }

        /// <summary>
        /// Like CurrentColumn, counted in the semantic order described above.
        /// </summary>
        int CurrentRow { get; }

        /// <summary>
        /// Sets column and row together, so CurrentIndex changes only once.
        /// </summary>
        void SetCurrentPosition(int column, int row);

        /// <summary>
        /// Linear form of the current column and row.
        /// </summary>
        int CurrentIndex { get; set; }

        /// <summary>
        /// True while images load; positions should not be changed then.
        /// </summary>
        bool IsLoading { get; }
    }
}
