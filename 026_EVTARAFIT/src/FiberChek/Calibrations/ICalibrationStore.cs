/*
 * Storage contract for calibrations: read them all, commit batches of saved and deleted
 * calibrations or a single saved one, and raise ChangesCommitted.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.FiberChek.Calibrations
{
    public interface ICalibrationStore
    {
        IEnumerable<Calibration> GetCalibrations();

        event EventHandler ChangesCommitted;

        void CommitChanges(IEnumerable<Calibration> savedCals, IEnumerable<Calibration> deletedCals);

        void CommitSingle( Calibration savedCal);
    }
}
