using System.Collections.Generic;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.DotNetCommons;
using System.ComponentModel;
using EVTARA.FIT.Applications;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    /// <summary>
    /// Describes the "Left/Right Calibration Chooser".
    /// 
    /// A left/right calibration is a pair of calibration objects: one for each side. Some calibration tests (such as Scratch and Dirt)
    /// do not require both sides (Scratch technically requires both sides, but because of legacy issues we did not enforce this before).
    /// Other calibration tests (Pass/Fail) require that both sides are present and the left is non-HiRes, with the right being
    /// either non-HiRes or HiRes.
    /// 
    /// In previous releases the left/right calibration was a simple property on the inspection workflow (e.g. CurrentLeftRightCalibration). As
    /// requirements become more complicated, using a PropertyBag and the like just becomes more and more of a nightmare, especially
    /// considering we'd have to play the same game with all attributes of the proposed CurrentLeftRightCalibration class.
    /// 
    /// This interface (and its implementations) seeks to encapsulate all such rules into an easily accessible container.
    /// </summary>
    public interface ICalibrationChooser : ILeftRightChooser<EVTARA.FIT.FiberChek.Calibrations.Calibration>, INotifyPropertyChanged
    {
        /// <summary>
        /// Rebuilds the entire collections of available left side calibrations and right side calibrations
        /// </summary>
        /// <param name="calibrations">The calibrations to inspect</param>
        void RebuildCollections(IEnumerable<Calibration> calibrations);

        /// <summary>
        /// This method will set LeftIndex to 0, RightIndex to -1, and IsActive to true for all left side calibration,
        /// and vice versa for right side calibrations.
        /// </summary>
        void ApplyIndicesAndActiveFlags();
    }
}
