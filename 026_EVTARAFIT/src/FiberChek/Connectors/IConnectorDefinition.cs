/*
 * Read-only description of a connector layout: a grid of rows and columns with spacing in
 * micrometres, a per-cell flag list, and free-form string pairs. Its metadata carries a GUID
 * identity and a version number that can be incremented.
 */
using System;
using System.Collections.ObjectModel;

namespace EVTARA.FIT.FiberChek.Connectors
{
    using EVTARA.FIT.DotNetCommons.Collections;

    public interface IConnectorDefinition
    {
        string Name { get; }

        FiberType FiberType { get; }

        int ColumnCount { get; }

        int RowCount { get; }

        double ColumnSpacingUM { get; }

        double RowSpacingUM { get; }

        ReadOnlyCollection<bool> Fibers { get; }

        IConnectorDefinitionMetadata Metadata { get; }

        ReadOnlyDictionary<string, string> AuxInfo { get; }
    }

    public interface IConnectorDefinitionMetadata
    {
        Guid UID { get; }

        int Version { get; }

        void IncrementVersion();
    }
}
