/*
 * Serves calibration editing from the application's global calibration database, limited to one
 * microscope.
 */
using System;
using EVTARA.FIT.FiberChek.Calibrations;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.FiberChek.Database
{
    public class LocalCalibrationsStore : ICalibrationStore
    {
        string _microscopeName;

        public LocalCalibrationsStore(string microscopeName)
        {
            _microscopeName = microscopeName;
        }

        public IEnumerable<Calibration> GetCalibrations()
        {
            // Returns only calibrations whose metadata names this microscope, in the order of
            // their stored SortIndex.
            return FCProCore.DB.Calibrations.Where(c => c.Metadata.MicroscopeName == _microscopeName).OrderBy(c => c.Metadata.SortIndex);
        }



        public event EventHandler ChangesCommitted;

        public void CommitChanges(IEnumerable<Calibration> savedCals, IEnumerable<Calibration> deletedCals)
        {
            // Deletions run before saves, and one SaveToDisk follows the whole batch; CommitSingle
            // passes a different last argument to SaveCalibration and makes no SaveToDisk call of
            // its own.
            foreach (var deleted in deletedCals)
            {
                FCProCore.DB.DeleteCalibration(deleted);
            }

            foreach (var saved in savedCals)
            {
                FCProCore.DB.SaveCalibration(saved, true, true, false);
            }

            FCProCore.DB.SaveToDisk();
        }

        public void CommitSingle(Calibration savedCal)
        {
            FCProCore.DB.SaveCalibration(savedCal, true, true, true);
        }
    }
}
