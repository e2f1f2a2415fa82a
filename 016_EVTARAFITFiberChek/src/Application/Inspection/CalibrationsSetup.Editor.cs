/*
 * Opens the calibration editor for one calibration: CalEditorProvider builds an editor for this
 * microscope and the result of the view's Show becomes saved.
 */
using System.Collections.Generic;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.FiberChek.Microscopes;
using Microsoft.Practices.Unity;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    public partial class CalibrationsSetup
    {
        partial void ShowCalibrationEditor(Calibration cal, IEnumerable<string> existingNames, ref bool saved)
        {
            ICalibrationEditorBase editor = _container.Resolve<CalEditorProvider>().GetCalEditor((IMicroscope)_microscope, cal, existingNames);
            saved = _container.Resolve<ICalibrationEditorView>().Show(editor);
        }
    }
}
