/*
 * Exposes a connector-level image together with the fiber circles located in it.
 */
using System.Collections.ObjectModel;
using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Measurement
{
    public interface IConnectorImage
    {
        Image Image { get; }

        ReadOnlyCollection<FiberCircle> FiberCenters { get; }
    }
}
