/*
 * Provides report template file names and a microscope recovery timeout through one shared
 * instance. Every property returns a fixed constant, so none of these values can be changed at run
 * time.
 */
namespace EVTARA.FIT.FiberChek.Properties
{
    public class Settings
    {
        /// <summary>
        /// Created once when the class is first used, so Default hands every caller this same
        /// object.
        /// </summary>
        private static Settings defaultInstance = new Settings();

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        public string Reporting_StandardTemplate
        {
            get { return "SingleFiberReport.xslt"; }
        }

        public string Reporting_ConsolidatedTemplate
        {
            get { return "MultiFiberReport.xslt"; }
        }

        public string Reporting_DetailViewTemplate
        {
            get { return "DetailInspectionView.xslt"; }
        }

        public string Reporting_StandardTempate_BT
        {
            get { return "SingleFiberReport-BT.xslt"; }
        }

        public string Reporting_EldeLorTemplate
        {
            get { return "EldeLorTemplate-320.xslt"; }
        }

        /// <summary>
        /// Returns 2; the unit is not stated in this class.
        /// </summary>
        public int RecoverMicroscopeTimeout
        {
            get { return 2; }
        }

        public string Reporting_OpticalTemplate
        {
            get { return "OpticalPowerReport.xslt"; }
        }
    }
}
