/*
 * Keeps an editable working copy of inspection profiles: a list plus a name lookup, with deletions
 * held in a queue until commit. SaveImmediately writes one profile through
 * FCProCore.App.FCPDatabase at once, MarkForDeletion only queues, and CommitChanges commits each
 * live profile's metadata, runs the queued deletions and saves to disk. Close ends the session and
 * reverts the metadata of live and queued profiles unless CommitChanges ran; after that, every
 * method that calls CheckAccess throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.FiberChek.Database
{
  [Obsolete("To be removed")]
  public class ProfileManagementHelper
  {
    private List<InspectionProfile> m_profiles;
    private Dictionary<string, InspectionProfile> m_namesMap;
    private List<InspectionProfile> m_deletedProfiles = new List<InspectionProfile>();

    private bool m_closed;

    private bool m_committedMetadataChanges;

    internal event EventHandler Closed;

    public ProfileManagementHelper(IEnumerable<InspectionProfile> profiles)
    {
      m_profiles = new List<InspectionProfile>(profiles);

      // ToDictionary throws if two profiles share a name, so names must be unique on entry.
      m_namesMap = m_profiles.ToDictionary(p => p.Name);
    }

    public IEnumerable<InspectionProfile> Profiles
    {
      get
      {
        CheckAccess();
        return m_profiles;
      }
    }

    public InspectionProfile this[string name]
    {
      get { return m_namesMap.Get(name); }
    }

    public void SaveImmediately(InspectionProfile profile)
    {
      CheckAccess();

      // A queued deletion of a profile with this name is carried out now, before the save, rather
      // than waiting for CommitChanges.
      var profilesToDelete = m_deletedProfiles.Where(p => p.Name == profile.Name).ToList();
      foreach (var p in profilesToDelete)
      {
        FCProCore.App.FCPDatabase.DeleteProfile(p);
        m_deletedProfiles.Remove(p);
      }

      // A set OriginalName marks a profile already in the list, so only a rename needs the map
      // rekeyed. No OriginalName means a new profile, which is appended and registered under its
      // name.
      if (!MiscUtils.IsNullOrEmpty(profile.OriginalName))
      {
        if (profile.OriginalName != profile.Name)
        {
          m_namesMap.Remove(profile.OriginalName);

          m_namesMap[profile.Name] = profile;
        }
      }
      else
      {
        m_profiles.Add(profile);
        m_namesMap[profile.Name] = profile;

        if (!profile.Metadata.IsCopy)
          profile.Metadata.CommitChanges();
      }

      FCProCore.App.FCPDatabase.SaveInspectionProfile(profile);
    }

    public void MarkForDeletion(InspectionProfile profile)
    {
      CheckAccess();

      if (!m_deletedProfiles.Contains(profile))
      {
        m_deletedProfiles.Add(profile);
        m_profiles.Remove(profile);
        m_namesMap.Remove(profile.Name);
      }
    }

    public void CommitChanges()
    {
      CheckAccess();

      // The flag is set before the loops, so a later Close skips the revert even if a step below
      // throws.
      m_committedMetadataChanges = true;
      foreach (var p in this.Profiles)
      {
        p.Metadata.CommitChanges();
      }

      foreach (var p in m_deletedProfiles)
      {
        FCProCore.App.FCPDatabase.DeleteProfile(p);
      }
      m_deletedProfiles.Clear();

      FCProCore.App.FCPDatabase.SaveProfilesToDisk();
    }

    private void CheckAccess()
    {
      if (m_closed)
        throw new InvalidOperationException("This ProfileManagementHelper is closed.");
    }

    public void Close()
    {
      if (!m_closed)
      {
        if (!m_committedMetadataChanges)
        {
          foreach (var p in this.Profiles.Concat(m_deletedProfiles))
            p.Metadata.RevertChanges();
        }
        m_closed = true;
        if (Closed != null)
          Closed(this, EventArgs.Empty);
      }
    }
  }
}
