/*
 * Describes a connector definition under edit: its name, fiber type, column and row counts,
 * ColumnSpacingUM and RowSpacingUM, a two-dimensional grid of cell models, and free-form string
 * pairs in AuxInfo. IDataErrorInfo lets a bound view show per-property validation messages, and
 * ShouldValidateHasName is a flag exposed alongside that validation.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.Connectors
{
    public interface IConnectorDefinitionEditModel : IDataErrorInfo, INotifyPropertyChanged
    {
        string Name { get; set; }
        FiberType FiberType { get; set; }
        int ColumnCount { get; set; }
        int RowCount { get; set; }
        double ColumnSpacingUM { get; set; }
        double RowSpacingUM { get; set; }
        IConnectorDefinitionCellEditModel[,] Cells { get; }

        bool ShouldValidateHasName { get; set; }

        IDictionary<string, string> AuxInfo { get; }
    }
}
