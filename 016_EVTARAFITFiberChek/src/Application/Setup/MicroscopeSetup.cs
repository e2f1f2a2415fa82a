/*
 * Keeps a cloned working copy of the microscope settings so that edits stay apart from the live
 * settings until committed. The IMicroscopeOptions members read and write that copy, and each
 * setter first passes the incoming value to AutomationUstats.RecordAPICall. When a change on the
 * copy reports one of four known setting paths, it is re-raised as a property change under the
 * matching option name. CommitChanges copies the working copy back onto the settings object given
 * to the constructor.
 */
using System.ComponentModel;

using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Utils;
using EVTARA.FIT.FiberChek.Automation.Inspection;
using EVTARA.FIT.Analytics;

using ITreeSettingsNode = XmlObjectMapping.TreeSettings.ITreeSettingsNode;


namespace EVTARA.FIT.FiberChek.Application.Setup
{
    public class MicroscopeSetup : EVTARA.FIT.Applications.Setup.SetupGroup, IMicroscopeOptions, INotifyPropertyChanged
    {
        /// <summary>
        /// Settings object passed in by the caller; it changes only when CommitChanges runs.
        /// </summary>
        private EVTARA.FIT.FiberChek.NEW.Settings.IMicroscope _micSettings;
        /// <summary>
        /// Working copy that every getter and setter in this class uses.
        /// </summary>
        private EVTARA.FIT.FiberChek.NEW.Settings.IMicroscope _currMicSettings;

        public MicroscopeSetup(EVTARA.FIT.Applications.Events.IEventScope eventSvc, EVTARA.FIT.Logging.ILoggerFactory loggerFactory,
                               EVTARA.FIT.FiberChek.NEW.Settings.IMicroscope micSettings) :
            base(new LocalizedString("Microscope"), eventSvc, loggerFactory,
                 MiscUtils.FullName(EventIDs.Window.SoftwareSetupPreviewClosed),
                 MiscUtils.FullName(EventIDs.Window.SoftwareSetupClosed))
        {
            ReferenceCounter.AddReference(this);
            _micSettings = micSettings;
            // The clone must come back as an IMicroscope, or 'as' yields null and the next line
            // throws a NullReferenceException.
            _currMicSettings = (_micSettings as ITreeSettingsNode).Clone() as EVTARA.FIT.FiberChek.NEW.Settings.IMicroscope;
            _currMicSettings.SettingChanged += new XmlObjectMapping.TreeSettings.SettingChangedEventHandler(currMicSettings_SettingChanged);
        }

        /// <summary>
        /// Turns a setting path into the option property name. Paths for the centration settings
        /// and any other unlisted path raise no notification.
        /// </summary>
        void currMicSettings_SettingChanged(ITreeSettingsNode sender, string pathToLeaf)
        {
            switch (pathToLeaf)
            {
                case "CaptureButtonBehavior":
                    this.NotifyPropertyChanged("CaptureButtonBehavior");
                    break;
                // The setting path uses the spelling 'Outsize', but the notification uses the
                // option name 'P5kiFindDefectsOutsideZones'.
                case "P5000i.FindDefectsOutsizeZones":
                    this.NotifyPropertyChanged("P5kiFindDefectsOutsideZones");
                    break;
                case "AutoFocus.RunOnInsert":
                    this.NotifyPropertyChanged("AutoFocusOnInsertFiber");
                    break;
                case "AutoFocus.TestOnAutoFocus":
                    this.NotifyPropertyChanged("TestOnAutoFocus");
                    break;
            }
        }

        /// <summary>
        /// The working copy is kept after the copy-back, so later edits go to the same object and
        /// need another commit.
        /// </summary>
        public override void CommitChanges()
        {
            _micSettings.CopyFrom(_currMicSettings);
        }

        /// <summary>
        /// Returns the working copy itself. Edits made through it also stay uncommitted and raise
        /// the same change notifications.
        /// </summary>
        public EVTARA.FIT.FiberChek.NEW.Settings.IMicroscope MicroscopeSettings
        {
            get { return _currMicSettings; }
        }

        #region IMicroscopeOptions Members

        /// <summary>
        /// Translates between two separate CaptureButtonBehavior enums. Only Touch is matched, so
        /// every other value on either side becomes Hold.
        /// </summary>
        CaptureButtonBehavior IMicroscopeOptions.CaptureButtonBehavior
        {
            get
            {
                if( _currMicSettings.CaptureButtonBehavior == FiberChek.Microscopes.CaptureButtonBehavior.Touch )
                {
                    return CaptureButtonBehavior.Touch;
                }
                else
                {
                    return CaptureButtonBehavior.Hold;
                }
            }
            set
            {
                // Records the value before it is stored, so a call is recorded even when the value
                // is the same as before.
                AutomationUstats.RecordAPICall(value);

                if( value == CaptureButtonBehavior.Touch )
                {
                    _currMicSettings.CaptureButtonBehavior = FiberChek.Microscopes.CaptureButtonBehavior.Touch;
                }
                else
                {
                    _currMicSettings.CaptureButtonBehavior = FiberChek.Microscopes.CaptureButtonBehavior.Hold;
                }
            }
        }

        bool IMicroscopeOptions.P5kiFindDefectsOutsideZones
        {
            get { return _currMicSettings.P5000i.FindDefectsOutsizeZones; }
            set
            {
                AutomationUstats.RecordAPICall(value);
                _currMicSettings.P5000i.FindDefectsOutsizeZones = value;
            }
        }

        bool IMicroscopeOptions.AutoFocusOnInsertFiber
        {
            get { return _currMicSettings.AutoFocus.RunOnInsert; }
            set
            {
                AutomationUstats.RecordAPICall(value);
                _currMicSettings.AutoFocus.RunOnInsert = value;
            }
        }

        bool IMicroscopeOptions.TestOnAutoFocus
        {
            get { return _currMicSettings.AutoFocus.TestOnAutoFocus; }
            set
            {
                AutomationUstats.RecordAPICall(value);
                _currMicSettings.AutoFocus.TestOnAutoFocus = value;
            }
        }

        bool IMicroscopeOptions.EnableCentrationTest
        {
            get { return _currMicSettings.Centration.EnableTest; }
            set 
            {
                AutomationUstats.RecordAPICall(value);
                _currMicSettings.Centration.EnableTest = value; 
            }
        }

        /// <summary>
        /// The value is stored as given, with no range check here. Like the vertical limit, a
        /// change to it raises no PropertyChanged.
        /// </summary>
        double IMicroscopeOptions.HorizontalCentrationLimit
        {
            get { return _currMicSettings.Centration.HorizontalLimit; }
            set
            {
                AutomationUstats.RecordAPICall(value);
                _currMicSettings.Centration.HorizontalLimit = value;
            }
        }
        double IMicroscopeOptions.VerticalCentrationLimit
        {
            get { return _currMicSettings.Centration.VerticalLimit; }
            set 
            {
                AutomationUstats.RecordAPICall(value);
                _currMicSettings.Centration.VerticalLimit = value; 
            }
        }

        #endregion
    }
}
