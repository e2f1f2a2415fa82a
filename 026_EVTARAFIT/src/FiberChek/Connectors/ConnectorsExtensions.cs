/*
 * Converts a connector definition into the device-side SCF form, reversing what
 * ConnectorDefinition's SCF constructor does. Metadata UID and version go into the SCF aux map as
 * "UID" and "Version", and the SCFHandle aux entry becomes the SCF file handle.
 */
using System;
using System.Collections.ObjectModel;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.SmartClassFiber;

namespace EVTARA.FIT.FiberChek.Connectors
{
    public static class ConnectorsExtensions
    {
        /// <summary>
        /// Convert ConnectorDefinition to SCF.
        /// </summary>
        /// <param name="connDef">Connector to be saved.</param>
        /// <returns>SCFConnectorDefinition</returns>
        public static SCFConnectorDefinition ToSCFDefinition(this IConnectorDefinition connDef)
        {
            SCFConnectorDefinition scfDef = new SCFConnectorDefinition();
            scfDef.Name = connDef.Name;
            scfDef.FiberType = connDef.FiberType.ToInvariantString();
            scfDef.ColumnCount = connDef.ColumnCount;
            scfDef.RowCount = connDef.RowCount;
            scfDef.ColumnSpacingUM = connDef.ColumnSpacingUM;
            scfDef.RowSpacingUM = connDef.RowSpacingUM;
            scfDef.Fibers = new ReadOnlyCollection<bool>(connDef.Fibers);
            scfDef.FileHandle = connDef.AuxInfo.Get("SCFHandle");
            // The UID uses the "D" format (hyphenated, no braces). These two keys are added first,
            // so the loop below skips any aux entries with the same names instead of adding a key
            // twice.
            scfDef.AuxInfo.Add("UID", connDef.Metadata.UID.ToString("D"));
            scfDef.AuxInfo.Add("Version", connDef.Metadata.Version.ToInvariantString());
            foreach (var entry in connDef.AuxInfo)
            {
                String key = entry.Key;
                if (!key.Equals("UID") && !key.Equals("Version") && !key.Equals("SCFHandle"))
                {
                    scfDef.AuxInfo.Add(entry.Key, entry.Value);
                }
            }
            return scfDef;
        }
    }
}
