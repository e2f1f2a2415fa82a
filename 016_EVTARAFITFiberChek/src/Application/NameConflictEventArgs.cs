/*
 * Event data for a name clash. It carries the original name, a proposed renamed name and the count
 * of remaining conflicts, and lets the handler write back its answer.
 */
using System;

namespace EVTARA.FIT.FiberChek.Application
{
    public class NameConflictEventArgs : EventArgs
    {
        public NameConflictEventArgs(string name, string nameRenamed, int remainingConflictCount)
        {
            Name = name;
            NameRenamed = nameRenamed;
            RemainingConflictCount = remainingConflictCount;
        }

        public string Name { get; private set; }
        public string NameRenamed { get; private set; }
        public int RemainingConflictCount { get; private set; }
        /// <summary>
        /// Resolution and RepeatResolution are the only settable members, so they are the handler's
        /// way of replying.
        /// </summary>
        public NameConflictResolution Resolution { get; set; }
        public bool RepeatResolution { get; set; }
    }
}
