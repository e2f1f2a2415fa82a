/*
 * Shows the user that a newer build is available and carries out the chosen update path. The
 * constructor fills the window from an UpdateInfo and keeps the installer URI, updater path and
 * installer kind in fields, which the download button later reads. A full installer is opened by
 * its URI. Otherwise the updater file is run after the dialog closes: in-process through a static
 * Run(IUnityContainer) method if it is a .dll, or as a separate process with command-line
 * switches. The auto-check and skip-version checkboxes are read back by the caller after the modal
 * dialog returns.
 */
using System;
using System.Linq;
using System.Windows;

namespace EVTARA.FIT.FiberChek.UI.SoftwareUpdate
{
    using Application;
    using Application.Firmware;
    using Application.Setup;
    using Applications;
    using Applications.Events;
    using Applications.Setup;
    using Automation;
    using MessageBoxResponse = EVTARA.FIT.Applications.MessageBoxResponse;
    using MessageBoxType = EVTARA.FIT.Applications.MessageBoxType;
    using Communication;
    using DotNetCommons;
    using Graphix;
    using Logging;
    using Microsoft.Practices.Unity;
    using UI.Setup;
    using Firmware;
    using Utils;

    using System.Diagnostics;
    using System.ServiceModel;
    using System.IO;

    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Navigation;
    using System.Reflection;
    using System.Windows.Interop;

    /// <summary>
    /// Interaction logic for SoftwareUpdateDialog.xaml
    /// </summary>
    public partial class SoftwareUpdateDialog : CustomWindow
    {
        /// <summary>
        /// Carries everything the dialog needs; only NewVersion, or NewVersionName when it is set,
        /// is required for the version label.
        /// </summary>
        public class UpdateInfo
        {
            public Version NewVersion;
            public string NewVersionName;
            public string UpdaterPath;

            public Uri FullInstallerUri;
            public bool IsFullInstaller;

            public string CustomDisplayText;
            public Uri ReleaseNotesUri;
            public string ReleaseNotesLabel;
        }


        /// <summary>
        /// Shared by all instances and created by the first dialog constructed, so later dialogs
        /// reuse the same logger.
        /// </summary>
        static ILogger Logger;

        Uri _fullInstallerUri = null;
        string _updaterPath = null;
        bool _isFullInstaller = false;
        Version _newVersion;
        IMessageBoxService _msgBoxSvc;
        IUnityContainer _container;

	    /// <summary>
	    /// The container must be able to resolve IMessageBoxService, and ILoggerFactory when no
	    /// logger exists yet.
	    /// </summary>
	    public SoftwareUpdateDialog(UpdateInfo info, IUnityContainer container)
        {
	        this.InitializeComponent();
            
            // adjust window size
            var scalingObj = TryFindResource("SWUpdateDialog_Width");
            var gScalingObj = TryFindResource("GlobalUIScaling");
            // The width is only changed when both resources exist and are doubles; for example a
            // width of 500 with a global scaling of 1.25 gives 625.
            if (scalingObj != null && scalingObj is double && gScalingObj != null && gScalingObj is double)
            {
                this.Width = (double)scalingObj * (double)gScalingObj;
            }

            _container = container;
            _msgBoxSvc = container.Resolve<IMessageBoxService>();

            if (Logger == null)
            {
                Logger = container.Resolve<ILoggerFactory>().CreateLogger("SoftwareUpdateDialog");
            }

            // This default is replaced by the caller when it sets AutoCheckForUpdates before
            // showing the dialog.
            _autoCheckBox.IsChecked = true;

            _yourVerLbl.Text = FCProEnvironment.BuildVersionName;

            // A display name such as a release label is preferred; otherwise the version number
            // itself is shown, so NewVersion must not be null in that case.
            if (!string.IsNullOrWhiteSpace(info.NewVersionName))
            {
                _latestVerLbl.Text = info.NewVersionName;
            }
            else
            {
                _latestVerLbl.Text = info.NewVersion.ToString();
            }

            _newVersion = info.NewVersion;

            if (info.IsFullInstaller)
            {
                _downloadBtn.Content = TranslationTables.Lookup("Download Now...");
            }

            // Text supplied by the server replaces the localized message, including its embedded
            // link.
            if (!string.IsNullOrWhiteSpace(info.CustomDisplayText))
            {
                _msgTxtBx.Text = info.CustomDisplayText;
            }
            else
            {
                LocalizeMsgTxtBx();
            }

            // Without a URI the whole release-notes line is hidden; with one, the label from XAML
            // stays unless a non-blank label is given.
            if (info.ReleaseNotesUri == null)
            {
                _releaseNotesLinkTxtBlk.Visibility = Visibility.Collapsed;
            }
            else
            {
                _releaseNotesLink.NavigateUri = info.ReleaseNotesUri;
                if (!info.ReleaseNotesLabel.IsNullOrWhiteSpace())
                {
                    _releaseNotesLabelTxtRun.Text = info.ReleaseNotesLabel;
                }
            }

            _fullInstallerUri = info.FullInstallerUri;
            _updaterPath = info.UpdaterPath;
            _isFullInstaller = info.IsFullInstaller;
        }

        /// <summary>
        /// Splits the translated sentence at its "{0}" placeholder and puts the _hyperlink inline
        /// in its place, keeping the text before and after. For "Get version {0} now", before is
        /// "Get version " and after is " now". If there is no placeholder the text box keeps its
        /// XAML content.
        /// </summary>
        private void LocalizeMsgTxtBx()
        {
            var translation = TranslationTables.Lookup("A new version of FiberChekPRO is available at {N}");

            var formatIdx = translation.IndexOf("{0}");
            
            if (formatIdx >= 0)
            {
                _msgTxtBx.Inlines.Clear();
                
                var before = translation.Substring(0, formatIdx);
                // The 3 skipped characters are the "{0}" placeholder itself.
                var after = translation.Substring(formatIdx+3, translation.Length - formatIdx - 3);

                if (before.Length > 0)
                {
                    _msgTxtBx.Inlines.Add(before);
                }

                _msgTxtBx.Inlines.Add(_hyperlink);

                if (after.Length > 0)
                {
                    _msgTxtBx.Inlines.Add(after);
                }
            }
        }

        public bool AutoCheckForUpdates
        {
            get
            {
                // IsChecked is a nullable bool, so an indeterminate checkbox counts as unchecked.
                return _autoCheckBox.IsChecked == true;
            }
            set
            {
                _autoCheckBox.IsChecked = value;
            }
        }

        public bool SkipThisVersion
        {
            get
            {
                return _skipThisUpdateChkBx.IsChecked == true;
            }
        }

        /// <summary>
        /// Opens the link with the system's default handler and closes the dialog, since following
        /// the link is taken as the user's response.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
            this.Close();
        }

        private void releaseNotesLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // Marked handled before the launch, so WPF never tries to navigate itself even
                // when the launch throws; failures are only logged and the dialog stays open.
                e.Handled = true;
                Process.Start(e.Uri.AbsoluteUri);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Error navigating to \"{0}\"", e.Uri.AbsoluteUri), ex);
            }
        }

        private void downloadBtn_Click(object sender, RoutedEventArgs e)
        {
	        // The full installer is opened as a URI, typically in a browser; an updater file is
	        // instead run after this handler returns, once Close has been requested.
	        if (_isFullInstaller)
	        {
		        System.Diagnostics.Process.Start(new ProcessStartInfo(_fullInstallerUri.AbsoluteUri));
	        }
	        else
	        {
                this.Dispatcher.BeginInvoke(new Action(this.RunUpdater));
	        }

	        this.Close();
        }

        private void okayBtn_Click(object sender, RoutedEventArgs e)
	    {
		    this.Close();
	    }



        private void RunUpdater()
        {
            // The extension test ignores case, so ".DLL" is also loaded in-process; any other
            // extension is started as a program.
            if (Path.GetExtension(_updaterPath).EqualsIgnoreCase(".dll"))
            {
                this.RunUpdaterDLL();
                return;
            }
            else
            {
                this.RunUpdaterExe();
            }
        }

        private void RunUpdaterDLL()
        {
            System.Reflection.MethodInfo runMethod = null;
            Assembly assy = null;

            try
            {
                assy = Assembly.LoadFile(_updaterPath);

                Type[] types;
                try
                {
                    // When some types fail to load, the exception still holds the types that did
                    // load, with null in the place of the failed ones, which the search below
                    // skips.
                    types = assy.GetTypes();
                }
                catch (System.Reflection.ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                
                // The match is on the simple type name, so a type called Updater in any namespace
                // is picked, the first one found.
                var type = types.FirstOrDefault(t => t != null && t.Name == "Updater");
                if (type != null)
                {
                    // Only a public static Run taking exactly one IUnityContainer matches; the
                    // dialog's container is passed to it.
                    runMethod = type.GetMethod("Run", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(IUnityContainer) }, null);
                }
                else
                {
                    Logger.Error(string.Format("Failed to find \"Updater.Run\" method in assmembly {0}", assy.FullName));
                    _msgBoxSvc.Show("Failed to run web updater.", MessageBoxResponse.Ok, MessageBoxType.Error);
                }
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Unknown error loading updater assmembly from file \"{0}\"", _updaterPath), e);
                _msgBoxSvc.Show("Failed to run web updater.", MessageBoxResponse.Ok, MessageBoxType.Error);
            }

            if (runMethod != null)
            {
                try
                {
                    // Reflection wraps whatever Run throws in a TargetInvocationException, so the
                    // inner exception is the one logged.
                    runMethod.Invoke(null, new object[] { _container });
                }
                catch (TargetInvocationException e)
                {
                    Logger.Error(string.Format("Unknown error running \"Updater.Run\" method in assembly {0}", assy.FullName), e.InnerException);
                    _msgBoxSvc.Show("An unknown error occurred. The update may not have completed successfully.", MessageBoxResponse.Ok, MessageBoxType.Error);
                }
            }
        }

        private void RunUpdaterExe()
        {
            try
            {
                // The main window's handle is passed to the updater as its owner.
                var interop = new WindowInteropHelper(System.Windows.Application.Current.MainWindow);

                // With a current directory of C:\App and a handle of 1234 the arguments are:
                // /silent /dir="C:\App" /restart=true /tasks="" /ownerhandle=1234. The working
                // directory is the folder holding the updater.
                Process.Start(new ProcessStartInfo(_updaterPath,
                            string.Format("/silent /dir=\"{0}\" /restart=true /tasks=\"\" /ownerhandle={1} ", Environment.CurrentDirectory, interop.Handle))
                    { WorkingDirectory = Path.GetDirectoryName(_updaterPath) });
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Unknown error running web updater from file \"{0}\"", _updaterPath), e);
                _msgBoxSvc.Show(TranslationTables.Lookup("Update failed due to an unknown error."), MessageBoxResponse.Ok, MessageBoxType.Error);
            }
        }
    }
}
