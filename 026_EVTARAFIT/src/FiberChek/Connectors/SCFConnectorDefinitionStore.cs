/*
 * Keeps a lazily built cache of connector definitions read from a BTMDeviceHost, keyed by metadata
 * UID. GetConnectorDefinitions fills the cache on first use from the device's connector map.
 * CommitChanges writes saved definitions to the device and deletes removed ones by their cached
 * handle. After any change it drops the cache, so the next read reloads from the device.
 */
using System;
using System.Collections.Generic;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.SmartClassFiber;

namespace EVTARA.FIT.FiberChek.Connectors
{
    /// <summary>
    /// Represents the collection of ConnectorDefinitions on the SCF device
    /// </summary>
    public class SCFConnectorDefinitionStore : IConnectorDefinitionStore
    {
        private readonly BTMDeviceHost _device;
        /// <summary>
        /// Null until the first read, and null again after a commit that changed the device. Both
        /// public methods check for null before using it.
        /// </summary>
        private Dictionary<Guid, IConnectorDefinition> _connectors;

        /// <summary>
        /// Create new ConnectorDefinitionStore.
        /// </summary>
        /// <param name="device">The device that holds the connectors.</param>
        public SCFConnectorDefinitionStore(BTMDeviceHost device)
        {
            _device = device;
        }

        /// <summary>
        /// Get all ConnectorDefinitions.
        /// </summary>
        /// <returns>A list of IConnectorDefinition</returns>
        public IEnumerable<IConnectorDefinition> GetConnectorDefinitions()
        {
            if (_connectors == null)
            {
                _connectors = new Dictionary<Guid, IConnectorDefinition>();
                // Each value in the map is a handle that fetches one connector. A handle that
                // returns null is skipped.
                var connMap = _device.LoadConnectorMap();
                if (connMap != null)
                {
                    foreach (String scfHandle in connMap.Values)
                    {
                        SCFConnectorDefinition scfDef = _device.GetConnector(scfHandle);
                        if (scfDef != null)
                        {
                            ConnectorDefinition connDef = new ConnectorDefinition(scfDef);
                            // Two device connectors can share a UID. The later one gets a fresh
                            // UID and version 0 so the dictionary key stays unique. Its AuxInfo
                            // still holds its own SCFHandle, so it still maps to its device entry.
                            if (_connectors.ContainsKey(connDef.Metadata.UID))
                            {
                                connDef = new ConnectorDefinition(connDef, Guid.NewGuid(), 0);
                            }
                            _connectors.Add(connDef.Metadata.UID, connDef);
                        }
                    }
                }


            }
            return _connectors.Values;
        }
        /// <summary>
        /// Save changes to ConnectorDefinitions.
        /// </summary>
        /// <param name="savedConnectors">List of modified and added connectors.</param>
        /// <param name="deletedConnectors">List of deleted connectors.</param>
        public void CommitChanges(IEnumerable<IConnectorDefinition> savedConnectors, IEnumerable<IConnectorDefinition> deletedConnectors)
        {
            bool needReload = false;
            foreach (IConnectorDefinition connDef in savedConnectors)
            {
                // Builds the cache first if needed, so the lookup below can find the stored
                // handle.
                if (_connectors == null)
                {
                    GetConnectorDefinitions();
                }

                // The handle comes from the cached definition, not from connDef. A definition
                // whose UID isn't in the cache is therefore saved with a null handle.
                IConnectorDefinition storeDef = _connectors.Get(connDef.Metadata.UID);
                string scfHandle = null;
                if (storeDef != null)
                {
                    scfHandle = storeDef.AuxInfo.Get("SCFHandle");
                }
                SCFConnectorDefinition scfDef = connDef.ToSCFDefinition();
                _device.SaveConnector(scfDef, scfHandle);
                needReload = true;
            }
            foreach (IConnectorDefinition connDef in deletedConnectors)
            {
                if (_connectors == null)
                {
                    GetConnectorDefinitions();
                }
                IConnectorDefinition storeDef = _connectors.Get(connDef.Metadata.UID);
                string scfHandle = null;
                if (storeDef != null)
                {
                    scfHandle = storeDef.AuxInfo.Get("SCFHandle");
                }
                // A definition that was never loaded from the device has no handle, so nothing is
                // deleted and no reload is triggered for it.
                if (scfHandle != null)
                {
                    _device.DeleteConnector(scfHandle);
                    needReload = true;
                }
            }
            if (needReload)
            {
                // Drops the cache so the next GetConnectorDefinitions picks up handles and UIDs as
                // the device now stores them.
                _connectors = null;
            }
        }
    }
}
