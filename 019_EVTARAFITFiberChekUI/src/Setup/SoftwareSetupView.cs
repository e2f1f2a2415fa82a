/*
 * Adapts the setup view to software settings: it fixes the order of the left list, stores the
 * selected group's name in ISoftwareSetup and reselects that group once loaded. A runtime property
 * can make the next view open on the "Firmware" group.
 */
using System.Windows.Controls;
using EVTARA.FIT.FiberChek.UI.Setup;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Applications.Setup;
using System.Windows.Automation;
using System.Windows;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
    public class SoftwareSetupView : SetupView
    {
        private ISoftwareSetup _settings;

        public SoftwareSetupView(IAutoResolver viewResolver, ISoftwareSetup settings, IRuntimePropertyScope properties)
            : base(viewResolver)
        {
            Loaded += new RoutedEventHandler(this_Loaded);

            _settings = settings;
            AutomationProperties.SetAutomationId(this, "FiberChekPRO Setup");

            // The resource is optional; if it is missing or not a GridLength, the column keeps its
            // XAML width.
            GridLength? width = TryFindResource("SWSetup_LeftColWidth") as GridLength?;

            if (width.HasValue)
            {
                _leftCol.Width = width.Value;
            }

            // Navigate to the firmware catalog screen if appropriate
            if (properties.GetProperty<bool>("NavigateToFirmwareCatalogSetup"))
            {
                _settings.SelectedGroupName = "Firmware";
            }
            // The flag is cleared whether or not it was set, so it affects only this construction.
            properties.ClearProperty<bool>("NavigateToFirmwareCatalogSetup");

            FTreeProps.SetNodeName(this, "SoftwareSetup");
        }

        void this_Loaded(object sender, RoutedEventArgs e)
        {
            // TrySetSelectedGroup does nothing while Model is null; otherwise it matches the
            // stored name against each child's Name.Key.
            TrySetSelectedGroup(_settings.SelectedGroupName);
        }

        protected override void OnSelectedGroupChanged()
        {
            // Each new selection is written back, so a later instance reopens the same group on
            // load.
            if (SelectedGroup != null)
            {
                _settings.SelectedGroupName = SelectedGroup.Name.Key;
            }
        }

        /// <summary>
        /// The base ordering skips names with no matching child and appends children that are not
        /// listed here.
        /// </summary>
        protected override LocalizedString[] GetSetupOrder()
        {
            // the group order determines the left panel list order.
            return new LocalizedString[] { "Language", "View", "Microscope", "Analysis Profiles", "Archiving Options", "Optical Power Meter", 
                "Company Info", "Job Info", "Job Definitions", "Connector Definitions", "StrataSync", "PON Threshold Sets", 
                "OPM Wavelength Tables", "Bluetooth", "Wi-Fi", "Firmware" };
        }
    }
}
