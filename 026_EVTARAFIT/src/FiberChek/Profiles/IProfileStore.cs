/*
 * Inspection profile store contract: list profiles, commit saved and deleted profiles together in
 * one call, and a commit event.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.FiberChek.Profiles
{
    public interface IProfileStore
    {
        IEnumerable<InspectionProfile> GetProfiles();
        event EventHandler ChangesCommitted;
        void CommitChanges(IEnumerable<InspectionProfile> savedProfiles, IEnumerable<InspectionProfile> deletedProfiles);
    }
}
