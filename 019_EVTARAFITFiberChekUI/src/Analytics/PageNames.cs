/*
 * Holds fixed display names for the application's tabs, windows and dialogs as shared strings, so
 * every caller that refers to one of these pages uses the same text.
 */
using System;

namespace EVTARA.FIT.FiberChek.UI.Analytics
{
    public static class PageNames
    {
        /// <summary>
        /// Declared static readonly rather than const, so other assemblies read the value at run
        /// time instead of copying it in when they are compiled.
        /// </summary>
        public static readonly String NoModules = @"No Modules";
        public static readonly String InspectionTab = @"Inspection Tab";
        public static readonly String OPMTab = @"OPM Tab";
        public static readonly String ImportTab = @"Import Tab";
        public static readonly String FCProSetup = @"FCPro Setup";
        public static readonly String ReportViewer = @"Report Viewer Window";
        public static readonly String InspectionDetailsWindow = @"Inspection Details Window";
        public static readonly String OPMRecordsWindow = @"OPM Records Window";
        public static readonly String CalibrationEditorDialog = @"Calibration Editor Dialog";
        public static readonly String ProfileEditorDialog = @"Profile Editor Dialog";
        public static readonly String JobEditorDialog = @"Job Editor Dialog";
        public static readonly String AssociateMicsDialog = @"Associate Microscopes Dialog";
    }
}
