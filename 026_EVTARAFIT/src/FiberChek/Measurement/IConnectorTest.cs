/*
 * A connector-level endface measurement. It gives indexed access to per-fiber images and their
 * load state, a way to unload them all, a state for each fiber cell, and the whole-connector
 * image.
 */
using System.Collections.ObjectModel;
using EVTARA.FIT.FiberChek.Connectors;

namespace EVTARA.FIT.FiberChek.Measurement
{
    public interface IConnectorTest : IEndfaceMeasurement
    {
        string ConnectorID { get; set; }

        IConnectorDefinition ConnectorDefinition { get; }

        int FiberCount { get; }

        IFiberImage GetFiber(int index);
        bool IsFiberLoaded(int index);
        void UnloadAllFibers();

        ReadOnlyCollection<RibbonConnectorCellState> FiberStates { get; }

        IConnectorImage ConnectorImage { get; }
    }
}
