/*
 * Event data that carries the byte array received by a BasicTcpTransceiver, stored without
 * copying.
 */
using System;

namespace EVTARA.FIT.Engineering.IP
{
    [Obsolete]
    public class DataEventArgs : EventArgs
    {
        public DataEventArgs(byte[] data)
        {
            this.Data = data;
        }
        public byte[] Data { get; private set; }
    }
}
