using System;


namespace EVTARA.FIT.Engineering.IP
{
    [Obsolete]
    public class DataEventArgs : EventArgs
    {
        /// <summary>
        /// The array is stored as passed, not copied.
        /// </summary>
        public DataEventArgs(byte[] data)
        {
            Data = data;
        }

        /// <summary>
        /// The data that was sent or received from the remote computer.
        /// </summary>
        public byte[] Data { get; private set; }
    }
}
