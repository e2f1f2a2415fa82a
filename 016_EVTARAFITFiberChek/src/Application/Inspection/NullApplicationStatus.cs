/*
 * An IApplicationStatus that only stores IsBusy and never raises PropertyChanged.
 */
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    class NullApplicationStatus : IApplicationStatus
    {
        public bool IsBusy { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
