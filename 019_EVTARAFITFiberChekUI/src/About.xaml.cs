using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Automation;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : CustomWindow
    {
        public About()
        {
            InitializeComponent();

            // The editions panel starts collapsed and is shown only in the branch below. The
            // BT-edition check runs first, so a BT edition never shows the panel even when the
            // "ATT" feature pack is also installed.
            editionsPanel.Visibility = Visibility.Collapsed;

            if (FCProEnvironment.IsBTEdition)
                appNameTxtBlk.Text = "ZALRONEX FiberChekPRO BT Edition";
            else if (FCProEnvironment.InstalledFeaturePacks.Contains("ATT"))
            {
                editionsPanel.Visibility = Visibility.Visible;

                if(FCProEnvironment.IsATTEdition)
                    curEditionTxtBlk.Text = "Current Edition:".Localize() + " VALDARIX";
                else
                    curEditionTxtBlk.Text = "Current Edition:".Localize() + " Standard";

                installedEditionsTxtBlk.Text = "Installed Feature Packs:".Localize() + " VALDARIX";
            }

            // The localized "AboutVersion" template gets the build version name from the
            // environment.
            versionTxtBlk.Text = "AboutVersion".Localize(FCProEnvironment.BuildVersionName);
            
            copyrightTxtBlk.Text = MiscUtils.FormatAux("AboutCopyright".Localize(), "2026");

            // This must run after InitializeComponent, because it appends to text blocks and hides
            // panels that the XAML creates.
            PopulateOtherInfo();
        }

        void this_PreviewOkClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Outside the dev environment this relative name resolves against the process's
            // current directory. In the dev environment the file is taken from the "Third Party
            // Licenses" folder under the install directory.
            string path = "ThirdPartyLicenses.html";

            if (FCProEnvironment.IsInDevEnvironment)
                path = Path.Combine(FCProEnvironment.InstallDirectory, "Third Party Licenses", "ThirdPartyLicenses.html");

            // Process.Start with a document path opens it in the shell's default handler. A
            // failure is only logged as a warning, and the window stays open.
            try
            {
                System.Diagnostics.Process.Start(path);
            }
            catch (Exception ex)
            {
                if (App.Logger != null)
                    App.Logger.Warn("Error trying to open Open Source Licenses html document.", ex);
            }
        }

        /// <summary>
        /// Appends patch names and plugin names after the label text each block already holds from
        /// XAML, separated by a space. A line that gets nothing is collapsed, and the whole panel
        /// is collapsed when both lines are empty.
        /// </summary>
        private void PopulateOtherInfo()
        {
            const string patchFile = "PatchInfo.ini";
            var hasPatches = false;
            var hadLoadedPlugins = false;

            //Patches
            var curDir = Environment.CurrentDirectory;
            var patchInfoFilePath = Path.Combine(curDir, patchFile);
            if (File.Exists(patchInfoFilePath))
            {
                var installedPatches = "";
                try
                {
                    var iniData = MiscUtils.ReadIniFile(patchInfoFilePath);
                    // Blank keys are dropped. For example, keys "P1", "" and "P2" give "P1, P2",
                    // and a file whose only key is blank gives "", which leaves the patches line
                    // hidden.
                    installedPatches = string.Join(", ", iniData.Keys.Where(s => !string.IsNullOrWhiteSpace(s)));
                }
                catch (Exception ex)
                {
                    App.Logger.Error("Error reading " + patchFile, ex);
                    // On a read error the line still shows, with "ERROR" in place of the names.
                    installedPatches = "ERROR";
                }

                if (installedPatches.Length > 0)
                {
                    hasPatches = true;
                    installedPatchesTxtBlk.Text += " " + installedPatches;
                }
            }

            //Loaded Plugins
            string installedPlugins = "";
            try
            {
                installedPlugins = string.Join(", ", PluginManager.Instance.GetLoadedPluginAssyNames());
            }
            catch (Exception ex)
            {
                App.Logger.Error("Error getting loaded plugin names", ex);
                // As with patches, a failure shows "ERROR" rather than hiding the plugins line.
                installedPlugins = "ERROR";
            }
            if (installedPlugins.Length > 0)
            {
                hadLoadedPlugins = true;
                loadedPluginsTxtBlk.Text += " " + installedPlugins;
            }
            
            //Hide unused parts
            if (!hasPatches)
                installedPatchesTxtBlk.Visibility = Visibility.Collapsed;
            if (!hadLoadedPlugins)
                loadedPluginsTxtBlk.Visibility = Visibility.Collapsed;
            // The whole panel is hidden only when neither line got any text.
            if (!hasPatches && !hadLoadedPlugins)
                otherInfoPanel.Visibility = Visibility.Collapsed;
        }
    }
}
