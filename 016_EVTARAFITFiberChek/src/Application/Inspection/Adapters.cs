/*
 * Supplies inert implementations of the notification, selection-settings, microscope-settings,
 * auto-focus-settings, device-discovery and microscope-ownership interfaces. Methods do nothing,
 * declared events are never raised, and collection getters hand back a new empty dictionary on
 * every call. Clone returns a fresh default instance rather than a copy. Apart from the microscope
 * held by SingleMicroscopeDiscovery, all state lives in auto-properties. NullMicroscopeSettings is
 * the one class that builds another, creating a NullAutoFocusSettings for its AutoFocus property.
 */
using System.Collections.Generic;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Applications;
using Microsoft.Practices.Unity;
using EVTARA.FIT.FiberChek.Automation;
using IMicroscope = EVTARA.FIT.FiberChek.Microscopes.IMicroscope;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    /// <summary>
    /// Posted busy items, errors and toasts are dropped. IsBusy stays false and the Top* strings
    /// stay null for the object's lifetime, because their setters are private and nothing here
    /// calls them.
    /// </summary>
    class NullNotificationService : INotificationService
    {
        #region INotificationService Members

        public void PostBusyItem(BusyItem item)
        {
        }

        public void PostErrorNotification(ErrorNotification item)
        {
        }

        public void DismissAllBusyItems()
        {
        }

        public void PostToast(ToastNotification item)
        {
        }

        public bool IsBusy
        {
            get;
            private set;
        }

        public string TopBusyMessage
        {
            get;
            private set;
        }

        public string TopBusyTypeCode
        {
            get;
            private set;
        }

        public string TopErrorMessage
        {
            get;
            private set;
        }

        public string TopErrorTypeCode
        {
            get;
            private set;
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Never raised, since none of this object's properties ever change after construction.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion
    }

    class NullSelectionSettings : ISelections
    {
        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region ISelections Members

        public string Microscope
        {
            get;
            set;
        }

        /// <summary>
        /// A new empty dictionary is built on every read, so entries a caller adds are discarded
        /// and two reads never return the same instance.
        /// </summary>
        public IDictionary<MicroscopeType, string> MicTypeToProfNameMap
        {
            get { return new Dictionary<MicroscopeType, string>(); }
        }

        public IDictionary<string, IDictionary<FiberType, string>> MicNameToCalsMap
        {
            get { return new Dictionary<string, IDictionary<FiberType, string>>(); }
        }

        public MagnificationType PreferredLiveMag
        {
            get;
            set;
        }

        public MagnificationType PreferredInspectedMag
        {
            get;
            set;
        }

        #endregion

        #region INotifySettingChanged Members

        public event XmlObjectMapping.TreeSettings.SettingChangedEventHandler SettingChanged;

        #endregion

        #region ITreeSettingsNode Members

        public IDictionary<string, XmlObjectMapping.TreeSettings.ITreeSettingsNode> Children
        {
            get { return new Dictionary<string, XmlObjectMapping.TreeSettings.ITreeSettingsNode>(); }
        }

        /// <summary>
        /// Returns a default instance rather than copying Microscope, the magnification preferences
        /// or the view flags.
        /// </summary>
        public XmlObjectMapping.TreeSettings.ITreeSettingsNode Clone()
        {
            return new NullSelectionSettings();
        }

        /// <summary>
        /// Ignores other, so copying settings into this object leaves all of its properties
        /// unchanged.
        /// </summary>
        public void CopyFrom(XmlObjectMapping.TreeSettings.ITreeSettingsNode other)
        {
        }

        public string Name
        {
            get { return string.Empty; }
        }

        #endregion

        public bool ShowScratchView
        {
            get; 
            set;
        }

        public bool ShowOverlays
        {
            get;
            set;
        }
    }

    class NullMicroscopeSettings : EVTARA.FIT.FiberChek.NEW.Settings.IMicroscope
    {
        /// <summary>
        /// AutoFocus has a private setter, so this is the only place it is assigned. Readers of
        /// AutoFocus therefore get an object, unlike P5000i and Centration.
        /// </summary>
        public NullMicroscopeSettings()
        {
            this.AutoFocus = new NullAutoFocusSettings();
        }

        #region IMicroscope Members

        public IAutoFocus AutoFocus
        {
            get;
            private set;
        }

        public CaptureButtonBehavior CaptureButtonBehavior
        {
            get;
            set;
        }

        public bool IsAutoCenterOn
        {
            get;
            set;
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region INotifySettingChanged Members

        public event XmlObjectMapping.TreeSettings.SettingChangedEventHandler SettingChanged;

        #endregion

        #region ITreeSettingsNode Members

        public IDictionary<string, XmlObjectMapping.TreeSettings.ITreeSettingsNode> Children
        {
            get { return new Dictionary<string, XmlObjectMapping.TreeSettings.ITreeSettingsNode>(); }
        }

        /// <summary>
        /// Yields a new instance with its own NullAutoFocusSettings and default property values,
        /// not a copy of this one.
        /// </summary>
        public XmlObjectMapping.TreeSettings.ITreeSettingsNode Clone()
        {
            return new NullMicroscopeSettings();
        }

        public void CopyFrom(XmlObjectMapping.TreeSettings.ITreeSettingsNode other)
        {
        }

        public string Name
        {
            get { return ""; }
        }

        #endregion

        #region IMicroscope Members


        /// <summary>
        /// Always null; code reading P5000i or Centration from this object must cope with a missing
        /// node.
        /// </summary>
        public IP5000i P5000i
        {
            get { return null; }
        }

        public ICentration Centration
        {
            get { return null; }
        }

        public bool EnableFocusLimitsEditor
        {
            get;
            set;
        }

        #endregion


        #region IMicroscope Members


        public int TestOnMFDelay
        {
            get;
            set;
        }

        public TestOnMFMode TestOnMFMode
        {
            get;
            set;
        }

        #endregion


        public bool ShowNumberOnFQM
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Both flags start false and change only through their setters. Like the other settings
    /// classes here, it has no children, an empty Name and a CopyFrom that ignores its input.
    /// </summary>
    class NullAutoFocusSettings: IAutoFocus
    {
        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region INotifySettingChanged Members

        public event XmlObjectMapping.TreeSettings.SettingChangedEventHandler SettingChanged;

        #endregion

        #region ITreeSettingsNode Members

        public IDictionary<string, XmlObjectMapping.TreeSettings.ITreeSettingsNode> Children
        {
            get { return new Dictionary<string, XmlObjectMapping.TreeSettings.ITreeSettingsNode>(); }
        }

        public XmlObjectMapping.TreeSettings.ITreeSettingsNode Clone()
        {
            return new NullAutoFocusSettings();
        }

        public void CopyFrom(XmlObjectMapping.TreeSettings.ITreeSettingsNode other)
        {
        }

        public string Name
        {
            get { return string.Empty; }
        }

        #endregion

        public bool RunOnInsert
        {
            get;
            set;
        }

        public bool TestOnAutoFocus
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Reports a fixed set of exactly one microscope, the one given to the constructor.
    /// </summary>
    class SingleMicroscopeDiscovery : IMicroscopeDeviceDiscovery
    {
        private IMicroscope _microscope;

        public SingleMicroscopeDiscovery(IMicroscope microscope)
        {
            _microscope = microscope;
        }

        /// <summary>
        /// Each call allocates a one-element array. A null microscope passed to the constructor
        /// comes back as a single null entry rather than an empty sequence.
        /// </summary>
        public IEnumerable<IMicroscope> GetAvailableItems()
        {
            return new IMicroscope[] { _microscope };
        }

        #region IDiscovery<IMicroscope> Members

        /// <summary>
        /// Never raised, so subscribers see nothing beyond what GetAvailableItems returns.
        /// </summary>
        public event System.EventHandler45<IMicroscope> ItemArrived;

        public event System.EventHandler45<IMicroscope> ItemRemoved;

        #endregion
    }

    /// <summary>
    /// Records no ownership. SetOwner and RemoveOwner discard their arguments, so GetOwner returns
    /// null for every microscope, even right after SetOwner.
    /// </summary>
    class NullMicroscopeOwnerMap : IMicroscopeOwnerMap
    {

        #region IMicroscopeOwnerMap Members

        public object GetOwner(IMicroscope mic)
        {
            return null;
        }

        public void SetOwner(IMicroscope mic, object owner)
        {
        }

        public void RemoveOwner(IMicroscope mic)
        {
        }

        #endregion
    }
}
