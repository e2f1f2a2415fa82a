using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.FiberChek.Profiles;
using System.Linq;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    /// <summary>
    /// Denotes the possible outcomes of a live calibration operation.
    /// </summary>
    public enum CalibrationResult
    {
        /// <summary>
        /// Calibration operation succeeded.
        /// </summary>
        Success,

        /// <summary>
        /// The operation failed to find a circle in the live image.
        /// </summary>
        CircleFindFailed,

        /// <summary>
        /// The specified focus value is too low.
        /// </summary>
        FocusTooLow,

        /// <summary>
        /// A general error prevented the operation from succeeding.
        /// </summary>
        GeneralError,

        /// <summary>
        /// The end user initiated an abort operation.
        /// </summary>
        UserCancelled,

        /// <summary>
        /// The operation was aborted.
        /// </summary>
        Aborted
    }
}
