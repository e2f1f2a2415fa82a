/*
 * Storage contract for connector definitions: list them, and commit saved and deleted definitions
 * together in one call.
 */
using System.Collections.Generic;

namespace EVTARA.FIT.FiberChek.Connectors
{
    public interface IConnectorDefinitionStore
    {
        IEnumerable<IConnectorDefinition> GetConnectorDefinitions();

        void CommitChanges(IEnumerable<IConnectorDefinition> savedConnectors, IEnumerable<IConnectorDefinition> deletedConnectors);
    }
}
