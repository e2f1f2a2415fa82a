/*
 * Wraps an existing IReporting settings object so setup screens can bind to it. Every reporting
 * property reads and writes straight through to the wrapped object, and its PropertyChanged and
 * SettingChanged events are re-raised with this wrapper as the sender. The constructor subscribes
 * to both inner events and Dispose removes those handlers; until then the inner settings hold a
 * reference to this wrapper through them. Clone and CopyFrom also defer to the inner object rather
 * than producing independent copies.
 */
using EVTARA.FIT.FiberChek.NEW.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EVTARA.FIT.Applications.Setup;

using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    class SoftwareSetupReportingOptions : IReporting
    {
        /// <summary>
        /// Inner settings object; all reads, writes and change events go through it, and it is
        /// never replaced after construction.
        /// </summary>
        IReporting _settings;

        public SoftwareSetupReportingOptions(IReporting settings)
        {
            _settings = settings;

            _settings.PropertyChanged += settings_PropertyChanged;
            _settings.SettingChanged += settings_SettingChanged;
        }

        /// <summary>
        /// Listeners receive the same leaf path the inner settings reported; only the sender is
        /// swapped.
        /// </summary>
        void settings_SettingChanged(ITreeSettingsNode sender, string pathToLeaf)
        {
            if (SettingChanged != null)
            {
                // report as coming from us, not from inner settings.
                SettingChanged(this, pathToLeaf);
            }
        }

        void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                // report as coming from us, not from inner settings.
                PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// Removes the two handlers added in the constructor; after this, inner changes no longer
        /// reach this wrapper's listeners.
        /// </summary>
        public void Dispose()
        {
            ((INotifyPropertyChanged)_settings).PropertyChanged -= settings_PropertyChanged;
            ((INotifySettingChanged)_settings).SettingChanged -= settings_SettingChanged;
        }

        /// <summary>
        /// Each property below is a pass-through, so a write changes the inner settings at once,
        /// and any notification the inner object raises comes back through
        /// settings_PropertyChanged.
        /// </summary>
        public ReportLayout Layout
        {
            get { return _settings.Layout; }
            set { _settings.Layout = value; }
        }

        public ReportFormat Format
        {
            get { return _settings.Format; }
            set { _settings.Format = value; }
        }

        public ReportDisplay DisplayAfterArchive
        {
            get { return _settings.DisplayAfterArchive; }
            set { _settings.DisplayAfterArchive = value; }
        }

        public ReportingMethod Method
        {
            get { return _settings.Method; }
            set { _settings.Method = value; }
        }

        public string Folder
        {
            get { return _settings.Folder; }
            set { _settings.Folder = value; }
        }

        public bool SaveSupportFiles
        {
            get { return _settings.SaveSupportFiles; }
            set { _settings.SaveSupportFiles = value; }
        }

        public bool EnableScratchView
        {
            get { return _settings.EnableScratchView; }
            set { _settings.EnableScratchView = value; }
        }

        public bool LinkOPMWithReport
        {
            get { return _settings.LinkOPMWithReport; }
            set { _settings.LinkOPMWithReport = value; }
        }

        public bool PasswordProtectPDF
        {
            get { return _settings.PasswordProtectPDF; }
            set { _settings.PasswordProtectPDF = value; }
        }

        public bool AutoIncrementFiberID
        {
            get { return _settings.AutoIncrementFiberID; }
            set { _settings.AutoIncrementFiberID = value; }
        }

        public bool GenerateDetailedReports
        {
            get { return _settings.GenerateDetailedReports; }
            set { _settings.GenerateDetailedReports = value; }
        }

        public bool MergeDetailsToOneDoc
        {
            get { return _settings.MergeDetailsToOneDoc; }
            set { _settings.MergeDetailsToOneDoc = value; }
        }

        public bool IncludeProfileCriteria
        {
            get { return _settings.IncludeProfileCriteria; }
            set { _settings.IncludeProfileCriteria = value; }
        }

        public bool EnableEldeLorXml
        {
            get { return _settings.EnableEldeLorXml; }
            set { _settings.EnableEldeLorXml = value; }
        }

        public bool IncludeConnectorImage
        {
            get { return _settings.IncludeConnectorImage; }
            set { _settings.IncludeConnectorImage = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get { return _settings.Name; }
        }

        public ITreeSettingsNode Clone()
        {
            // shallow clone for setup kind of makes sense...we have no intention of writing these anyway.
            return this;
        }

        /// <summary>
        /// Copying from itself is skipped; any other node, including the inner settings object, is
        /// handed to the inner CopyFrom.
        /// </summary>
        public void CopyFrom(ITreeSettingsNode other)
        {
            if (!Object.ReferenceEquals(this, other))
            {
                _settings.CopyFrom(other);
            }
        }

        /// <summary>
        /// Returns the inner node's Children as is, without wrapping the children.
        /// </summary>
        public System.Collections.Generic.IDictionary<string, ITreeSettingsNode> Children
        {
            get { return _settings.Children; }
        }

        public event SettingChangedEventHandler SettingChanged;
    }
}
