/*
 * Converts enum values in both directions between the automation API's Inspection types and the
 * settings types. Magnification, capture-button behaviour, report layout and report file format
 * each match one named member and send every other value to the alternative member. ReportDisplay
 * and ReportingMethod are matched by member name instead, so the two enums in each of those pairs
 * must keep the same member names.
 */
using System;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.NEW.Settings;


namespace EVTARA.FIT.FiberChek.Automation
{
    internal static class ExtensionMethods
    {
        public static MagnificationType Convert(this Inspection.Magnification mag)
        {
            // Any value other than High, including a numeric value that names no member, becomes
            // Low.
            return mag == Inspection.Magnification.High ? MagnificationType.High : MagnificationType.Low;
        }

        public static Inspection.Magnification Convert(this MagnificationType mag)
        {
            return mag == MagnificationType.High ? Inspection.Magnification.High : Inspection.Magnification.Low;
        }

        public static CaptureButtonBehavior Convert(this Inspection.CaptureButtonBehavior buttonBehavior)
        {
            // Anything other than CaptureAnalyze maps to CaptureOnly.
            return buttonBehavior == Inspection.CaptureButtonBehavior.CaptureAnalyze
                ? CaptureButtonBehavior.CaptureAnalyze : CaptureButtonBehavior.CaptureOnly;
        }

        public static Inspection.CaptureButtonBehavior Convert(this CaptureButtonBehavior buttonBehavior)
        {
            return buttonBehavior == CaptureButtonBehavior.CaptureAnalyze
                ? Inspection.CaptureButtonBehavior.CaptureAnalyze : Inspection.CaptureButtonBehavior.CaptureOnly;
        }

        public static ReportLayout Convert(this Inspection.ReportLayout layout)
        {
            // Only Portrait is matched; every other value falls through to Landscape.
            switch (layout)
            {
                case Inspection.ReportLayout.Portrait:
                    return ReportLayout.Portrait;
                default:
                    return ReportLayout.Landscape;
            }
        }

        public static Inspection.ReportLayout Convert(this ReportLayout layout)
        {
            switch (layout)
            {
                case ReportLayout.Portrait:
                    return Inspection.ReportLayout.Portrait;
                default:
                    return Inspection.ReportLayout.Landscape;
            }
        }

        public static ReportFormat Convert(this Inspection.ReportFileFormat format)
        {
            // Only PDF is matched; every other value becomes HTML.
            switch (format)
            {
                case Inspection.ReportFileFormat.PDF:
                    return ReportFormat.PDF;
                default:
                    return ReportFormat.HTML;
            }
        }

        public static Inspection.ReportFileFormat Convert(this ReportFormat format)
        {
            switch (format)
            {
                case ReportFormat.PDF:
                    return Inspection.ReportFileFormat.PDF;
                default:
                    return Inspection.ReportFileFormat.HTML;
            }
        }

        public static ReportDisplay Convert(this Inspection.ReportDisplay display)
        {
            // The value's name is parsed in the target enum. A name missing from the target makes
            // Enum.Parse throw ArgumentException. An undefined numeric value prints as digits,
            // which Enum.Parse accepts as that same number.
            return (ReportDisplay)Enum.Parse(typeof(ReportDisplay), display.ToString());
        }

        public static Inspection.ReportDisplay Convert(this ReportDisplay display)
        {
            return (Inspection.ReportDisplay)Enum.Parse(typeof(Inspection.ReportDisplay), display.ToString());
        }

        public static ReportingMethod Convert(this Inspection.ReportingMethod method)
        {
            return (ReportingMethod)Enum.Parse(typeof(ReportingMethod), method.ToString());
        }

        public static Inspection.ReportingMethod Convert(this ReportingMethod method)
        {
            return (Inspection.ReportingMethod)Enum.Parse(typeof(Inspection.ReportingMethod), method.ToString());
        }

    }
}
