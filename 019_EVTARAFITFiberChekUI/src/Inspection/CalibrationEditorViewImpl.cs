/*
 * Opens the calibration dialog that matches the runtime type of the editor passed to Show,
 * resolving a new dialog from the Unity container on each call.
 */
using System.Windows.Controls;
using EVTARA.FIT.FiberChek.Application.Inspection;
using Microsoft.Practices.Unity;

namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    public class CalibrationEditorViewImpl : ICalibrationEditorView
    {
        private IUnityContainer _container;
	
	    public CalibrationEditorViewImpl(IUnityContainer container)
	    {
            _container = container;
	    }

        public bool Show(ICalibrationEditorBase editor)
        {
            CalibrationEditor ce1 = editor as CalibrationEditor;
            if (ce1 != null)
                return _container.Resolve<CalibrationEditorDialog>().Show(ce1);
            CalibrationEditor2 ce2 = editor as CalibrationEditor2;
            // An editor of neither type returns false and opens nothing; otherwise the dialog's
            // own Show result is returned.
            return ce2 != null && _container.Resolve<CalibrationEditorDialog2>().Show(ce2);
        }
    }
}
