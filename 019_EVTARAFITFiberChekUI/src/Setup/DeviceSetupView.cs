/*
 * Defines two setup views: a profiles page that shows only its left list, and a device setup view
 * that sets its left column width from a resource chosen by the setup group's type and name when
 * it loads, then selects a starting child page. The starting child is the one keyed "Firmware"
 * when the runtime property NavigateToFirmwareUpdate is true, and that flag is then cleared;
 * otherwise it is the first child that is not password-protected. GetSetupOrder overrides the base
 * view and returns a fixed page order chosen by matching the model's device name, with a default
 * list when no name matches.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.ENI;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Application.Setup;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
    /// <summary>
    /// Reduces the base profiles page to a single list: the right list, its header and both button
    /// groups are collapsed, and the third column sizes to its content so the hidden parts leave no
    /// gap.
    /// </summary>
    public class FCProProfilesSetupPage : ProfilesSetupPage
    {
        public FCProProfilesSetupPage() {
            LeftListHeader = "Available Profiles".Localize();
            _rightListBox.Visibility = Visibility.Collapsed;
            _rightListHeader.Visibility = Visibility.Collapsed;
            _leftRightBtns.Visibility = Visibility.Collapsed;
            _upDownBtns.Visibility = Visibility.Collapsed;
            _col3.Width = GridLength.Auto;
        }
    }

    public class DeviceSetupView : SetupView
    {
        /// <summary>
        /// Page order returned by GetSetupOrder for device names starting with FiberChek,
        /// Sidewinder, FVAm, FVAi, FVDi or FBPP.
        /// </summary>
        private static readonly LocalizedString[] TantorPageOrder = new LocalizedString[] {
            (LocalizedString)"Device Information",
            (LocalizedString)"Device Settings",
            (LocalizedString)"Firmware",
            (LocalizedString)"Optical Settings",
            (LocalizedString)"Analysis Profiles",
            (LocalizedString)"Connector Definitions",
            (LocalizedString)"USB Settings",
            (LocalizedString)"Language",
            (LocalizedString)"Licensing",
            (LocalizedString)"User Info"
        };

        /// <summary>
        /// Order for names starting with OLP-82 or HD4i; it has PCM Optical Settings and OPM Stored
        /// Wavelengths, and no USB Settings or Connector Definitions page.
        /// </summary>
        private static readonly LocalizedString[] OrcaPageOrder = new LocalizedString[] {
            (LocalizedString)"Device Information",
            (LocalizedString)"Device Settings",
            (LocalizedString)"Firmware",
            (LocalizedString)"PCM Optical Settings",
            (LocalizedString)"Analysis Profiles",
            (LocalizedString)"Language",
            (LocalizedString)"Licensing",
            (LocalizedString)"User Info",
            (LocalizedString)"OPM Stored Wavelengths"
        };

        /// <summary>
        /// Order for names containing p5000i or p1000i in any letter case; it has NTSC Settings and
        /// no Language or User Info page.
        /// </summary>
        private static readonly LocalizedString[] DolphinPageOrder = new LocalizedString[] {
            (LocalizedString)"Device Information",
            (LocalizedString)"Device Settings",
            (LocalizedString)"Firmware",
            (LocalizedString)"Optical Settings",
            (LocalizedString)"Analysis Profiles",
            (LocalizedString)"USB Settings",
            (LocalizedString)"Licensing",
            (LocalizedString)"NTSC Settings"
        };

        /// <summary>
        /// Runtime property scope that this_Loaded reads for the NavigateToFirmwareUpdate flag and
        /// clears when the flag is set.
        /// </summary>
        private IRuntimePropertyScope _properties;

        /// <summary>
        /// Page selection is done in the Loaded handler, which reads the DataContext as the setup
        /// group.
        /// </summary>
        public DeviceSetupView(IAutoResolver viewResolver, IRuntimePropertyScope properties) : base(viewResolver) {
            this.Loaded += new RoutedEventHandler(this_Loaded);
            AutomationProperties.SetAutomationId(this, "Device Setup");
            _properties = properties;
            FTreeProps.SetNodeName(this, "DeviceSetup");
        }

        /// <summary>
        /// Does nothing unless the DataContext is an ISetupGroup. The width checks run in order, so
        /// a group name containing PowerChek takes the PCKSetup resource even when the group is one
        /// of the two DeviceSetup types. A width is applied only when the resource is found and is
        /// a GridLength; otherwise the column keeps the width set in XAML.
        /// </summary>
        private void this_Loaded(object sender, RoutedEventArgs e) {
            ISetupGroup group = this.DataContext as ISetupGroup;
            if (group != null) {
                // The setup column (left column) width is specific for some groups
                if (group.Name != null && group.Name.Value.Contains("PowerChek")) {
                    object pckLeftColWidth = this.TryFindResource("PCKSetup_LeftColWidth");
                    if (pckLeftColWidth != null && pckLeftColWidth is GridLength) {
                        this._leftCol.Width = (GridLength)pckLeftColWidth;
                    }
                } else if (group is global::EVTARA.FIT.FiberChek.Application.ENI.DeviceSetup) {
                    object olp87LeftColWidth = this.TryFindResource("OLP87Setup_LeftColWidth");
                    if (olp87LeftColWidth != null && olp87LeftColWidth is GridLength) {
                        this._leftCol.Width = (GridLength)olp87LeftColWidth;
                    }
                } else if (group is global::EVTARA.FIT.FiberChek.Application.ORCA.DeviceSetup) {
                    // ORCA groups default to the OLP82 resource. For example, a name starting
                    // "FVAm" that contains "-S" gives Viper-SSetup_LeftColWidth, an "FVAm" name
                    // without "-S" gives ViperSetup_LeftColWidth, and a "Sidewinder" name gives
                    // SidewinderSetup_LeftColWidth.
                    string leftColWidthResourceName = "OLP82Setup_LeftColWidth";
                    if (group.Name != null) {
                        if (group.Name.Value.StartsWith("Sidewinder")) {
                            leftColWidthResourceName = "SidewinderSetup_LeftColWidth";
                        } else if (group.Name.Value.StartsWith("FVAm")) {
                            if (group.Name.Value.Contains("-S")) {
                                leftColWidthResourceName = "Viper-SSetup_LeftColWidth";
                            } else {
                                leftColWidthResourceName = "ViperSetup_LeftColWidth";
                            }
                        }
                    }
                    object olp82LeftColWidth = this.TryFindResource(leftColWidthResourceName);
                    if (olp82LeftColWidth != null && olp82LeftColWidth is GridLength) {
                        this._leftCol.Width = (GridLength)olp82LeftColWidth;
                    }
                }

                // The flag is cleared right after it is used, so the jump to Firmware happens on
                // one load only, and later loads open the first unprotected page.
                bool navigateToFirmware = _properties.GetProperty<bool>("NavigateToFirmwareUpdate");
                ISetupGroup selectedGroup = null;
                
                // Go to firmware page if specified
                if (navigateToFirmware) {
                    // Matches the name key, not the localized value; if no child has the key
                    // "Firmware", nothing is selected, but the flag is still cleared.
                    selectedGroup = group.Children.FirstOrDefault(c => c.Name.Key == "Firmware");
                    _properties.ClearProperty<bool>("NavigateToFirmwareUpdate");
                } else {
                    // If every child is password-protected, selectedGroup stays null and
                    // TrySetSelectedGroup is not called.
                    selectedGroup = group.Children.FirstOrDefault(c => !c.IsPasswordProtected);
                }

                if (selectedGroup != null) {
                    TrySetSelectedGroup(selectedGroup);
                }
            }
        }

        /// <summary>
        /// Reads the device name only when Model is an IDeviceSetup. The prefix checks are
        /// case-sensitive and run in order. The last check lowercases the name and matches anywhere
        /// in it, so "XP5000i" maps to DolphinPageOrder. A null model, a null name or an unmatched
        /// name falls through to the default list.
        /// </summary>
        protected override LocalizedString[] GetSetupOrder() {
            IDeviceSetup deviceSetup = this.Model as IDeviceSetup;
            string deviceName = null;
            if (deviceSetup != null) {
                deviceName = deviceSetup.DeviceName;
            }
            if (deviceName != null) {
                if (deviceName.StartsWith("FiberChek")
                    || deviceName.StartsWith("Sidewinder")
                    || deviceName.StartsWith("FVAm")
                    || deviceName.StartsWith("FVAi")
                    || deviceName.StartsWith("FVDi")
                    || deviceName.StartsWith("FBPP"))
                {
                    return TantorPageOrder;
                } else if (deviceName.StartsWith("OLP-82")
                           || deviceName.StartsWith("HD4i"))
                { 
                    return OrcaPageOrder; 
                } else if ( deviceName.ToLower().Contains("p5000i") 
                            || deviceName.ToLower().Contains("p1000i"))
                { 
                    return DolphinPageOrder;
                }
            }
            // Fallback list, built anew on each call; it includes a General page that none of the
            // named orders contains.
            return new LocalizedString[] {
                (LocalizedString)"Firmware",
                (LocalizedString)"Optical Settings",
                (LocalizedString)"USB Settings",
                (LocalizedString)"NTSC Settings",
                (LocalizedString)"General",
                (LocalizedString)"Firmware",
                (LocalizedString)"Analysis Profiles",
                (LocalizedString)"Firmware",
                (LocalizedString)"Device Settings",
                (LocalizedString)"Language",
                (LocalizedString)"OPM Stored Wavelengths",
                (LocalizedString)"PCM Optical Settings"
            };
        }
    }
}
