/*
 * Describes one cell of a connector layout for editing: a fixed index and name, plus a settable
 * populated flag, with property-change notification for binding.
 */
using System;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.Connectors
{
    public interface IConnectorDefinitionCellEditModel : INotifyPropertyChanged
    {
        int Index { get; }
        string Name { get; }
        bool IsPopulated { get; set; }
    }
}
