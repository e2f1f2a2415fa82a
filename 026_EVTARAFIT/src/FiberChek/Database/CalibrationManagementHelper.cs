/*
 * Keeps an editable working copy of a store's non-automatic calibrations and writes edits back
 * through ICalibrationStore. The constructor clones each calibration, so edits do not touch the
 * store's objects until SaveImmediately or CommitChanges passes them on. A list keeps their order
 * and a name-keyed map finds the tracked object, so both must change together. MarkForDeletion
 * only queues a deletion, which CommitChanges, or a SaveImmediately under the same name, later
 * sends to the store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.Analytics;

namespace EVTARA.FIT.FiberChek.Database
{
    public class CalibrationManagementHelper
    {
        List<Calibration> m_calibrations;
        /// <summary>
        /// Maps a name to its tracked calibration; if the store holds duplicate names, the last one
        /// loaded wins here while both stay in the list.
        /// </summary>
        Dictionary<string,Calibration> m_namesMap;
        /// <summary>
        /// Calibrations queued by MarkForDeletion and not yet sent to the store; CommitChanges
        /// empties it.
        /// </summary>
        List<Calibration> m_deletedCals;
        ICalibrationStore _calibrationStore;

        public CalibrationManagementHelper(ICalibrationStore calibrationStore)
        {
            _calibrationStore = calibrationStore;
            m_deletedCals = new List<Calibration>();
            m_calibrations = new List<Calibration>();
            foreach (var cal in _calibrationStore.GetCalibrations().Where(c => !c.IsAuto))
            {
                m_calibrations.Add(cal.Clone());
            }
            m_namesMap = new Dictionary<string, Calibration>();
            foreach (var cal in m_calibrations)
            {
                m_namesMap[cal.Name] = cal;
            }
        }

        public IEnumerable<Calibration> Calibrations
        {
            get { return m_calibrations; }
        }

        public void SaveImmediately(Calibration calibration)
        {
            // Saving under a name that is queued for deletion takes it off the queue, but those
            // queued objects are still handed to the store below, so it deletes them in the same
            // commit as the save.
            var maybeDeleted = m_deletedCals.Where(c => c.Name == calibration.Name).ToList();
            foreach (var del in maybeDeleted)
            {
                m_deletedCals.Remove(del);
            }

            if (!m_namesMap.ContainsKey(calibration.Name))
            {
                // A renamed calibration carries its old name in OriginalName: the tracked object
                // moves to the new key, keeps its list position and gets the new values from
                // CopyFrom below.
                if ((calibration.Metadata.OriginalName != null) && m_namesMap.ContainsKey(calibration.Metadata.OriginalName))
                {
                    m_namesMap[calibration.Name] = m_namesMap[calibration.Metadata.OriginalName];
                    m_namesMap.Remove(calibration.Metadata.OriginalName);
                }
                else
                {
                    // A new calibration becomes the tracked object itself, so the CopyFrom below
                    // copies it onto itself.
                    m_namesMap[calibration.Name] = calibration;
                    m_calibrations.Add(calibration);
                }
            }

            m_namesMap[calibration.Name].CopyFrom(calibration, false);
            if (maybeDeleted.Count > 0)
            {
                _calibrationStore.CommitChanges(new Calibration[] { m_namesMap[calibration.Name] }, maybeDeleted);
            }
            else
            {
                _calibrationStore.CommitSingle(m_namesMap[calibration.Name]);
            }

            m_namesMap[calibration.Name].Metadata.ResetModificationStatus();
        }

        public void ImportCalibration(Calibration cal)
        {
            // The tracked object is replaced by reference, without a clone, at the same list
            // position; an unknown name is appended.
            if (m_namesMap.ContainsKey(cal.Name))
            {
                for (int i = 0; i < m_calibrations.Count; i++)
                {
                    if (m_calibrations[i].Name == cal.Name)
                    {
                        m_calibrations[i] = cal;
                        break;
                    }
                }
            }
            else
            {
                m_calibrations.Add(cal);
            }
            m_namesMap[cal.Name] = cal;
        }

        public void MarkForDeletion(Calibration calibration)
        {
            if (!m_deletedCals.Contains(calibration))
            {
                m_deletedCals.Add(calibration);
                m_calibrations.Remove(calibration);
                m_namesMap.Remove(calibration.Name);
            }
        }

        public void CommitChanges()
        {
            foreach (var cal in m_deletedCals)
            {
                        Dictionary<string, string> extras = new Dictionary<string, string>();
                        extras.Add("name", cal.Name);
                        extras.Add("mic", cal.Metadata.MicroscopeName);
                        // Whether the deletion was on the PC or elsewhere is judged only by the
                        // store's type.
                        extras.Add("side", _calibrationStore is Database.LocalCalibrationsStore ? "PC" : "device");
                        ActivityMonitor.Instance.TrackEvent("Device Setup", "Delete Calibration", extras, false);
            }

            // Every remaining calibration goes as saved, along with the queued deletions; the
            // queue is then emptied so later commits do not delete them again.
            _calibrationStore.CommitChanges(m_calibrations, m_deletedCals);
            m_deletedCals.Clear();
        }

    }
}
