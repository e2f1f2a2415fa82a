using System;
using System.IO;

namespace EVTARA.FIT.FiberChek.Profiles
{
    /// <summary>
    /// Thrown when a binary profile or criteria block carries a format version older than the
    /// oldest one this code reads.
    /// </summary>
    [Serializable]
    public class OutdatedProfileFormatException : IOException
    {
        public OutdatedProfileFormatException(string message)
            : base(message)
        {
        }
    }
}
