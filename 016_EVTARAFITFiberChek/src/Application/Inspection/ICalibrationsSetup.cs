using System;
using EVTARA.FIT.Applications;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.Applications.Commanding;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    /// <summary>
    /// Manages calibrations, including password protection and import and export.
    /// </summary>
    public interface ICalibrationsSetup
    {
        /// <summary>
        /// Chooser separates active calibrations from inactive ones.
        /// </summary>
        ILeftRightChooser<Calibration> Chooser { get; }

        EVTARA.FIT.FiberChek.Calibrations.Calibration SelectedCalibration { get; }

        ICATCommand NewCalibration { get; }

        ICATCommand DuplicateCalibration { get; }

        ICATCommand EditCalibration { get; }

        ICATCommand DeleteCalibration { get; }

        ICATCommand AddPasswordProtection { get; }

        ICATCommand RemovePasswordProtection { get; }

        /// <summary>
        /// True once any calibration has been added, changed or deleted.
        /// </summary>
        bool MadeCalibrationEdits { get; }

        /// <summary>
        /// Determines the maximum number of active calibrations
        /// available on this product. (Note that users can
        /// inactive one calibration to "make room" for a new calibration)
        /// </summary>
        int MaxNumActiveCalibrations { get; }

        EVTARA.FIT.Applications.Commanding.ICATCommand ExportCalibrations { get; }

        /// <summary>
        /// Name conflicts during import are raised through ImportCalibrationConflict.
        /// </summary>
        EVTARA.FIT.Applications.Commanding.ICATCommand ImportCalibrations { get; }

        event EventHandler<NameConflictEventArgs> ImportCalibrationConflict;

    }
}
