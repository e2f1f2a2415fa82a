/*
 * A setup group that edits the stored UserInfo along with at most two custom fields, which are
 * shown as CustomUserField1 and CustomUserField2. Adding or removing a field keeps those two slots
 * in step with a working list and raises the matching custom-field event. CommitChanges rebuilds
 * the UserInfo's custom fields from the working list, leaving out fields with no name, and saves
 * it back to the store. CompanyInfoSetup is the same editor with a fixed name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Utils;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.FiberChek.NEW.Settings;









namespace EVTARA.FIT.FiberChek.Application.Setup
{
    public class UserInfoSetup : EVTARA.FIT.Applications.Setup.SetupGroup
    {
        #region Event identifiers

        internal const string EventID_CustomFieldAdded = "EventID_CustomFieldAdded";
        internal const string EventID_CustomFieldRemoved = "EventID_CustomFieldRemoved";

        #endregion

        protected IList<InfoField> customUserFields;

        #region Constructors

        /// <summary>
        /// The base gets a null name, and the name is set later through SetName or by a subclass.
        /// The UserInfo is read from the store once, here.
        /// </summary>
        public UserInfoSetup(EVTARA.FIT.Applications.Events.IEventScope eventSvc, ILoggerFactory loggerFactory, IUserInfoStore userInfoStore, IReporting reportingSettings)
            : base((LocalizedString)null, eventSvc, loggerFactory, EventIDs.Window.SoftwareSetupPreviewClosed.FullName(), EventIDs.Window.SoftwareSetupClosed.FullName()) {
            ReferenceCounter.AddReference(this);
            _reportingSettings = reportingSettings;
            _currRepSettings = MiscUtils.Cast<XmlObjectMapping.TreeSettings.ITreeSettingsNode>(_reportingSettings).Clone() as IReporting;
            _userInfoStore = userInfoStore;
            UserInfo = _userInfoStore.GetUserInfo();
            _customFieldAddedEvent = eventSvc.GetRaisableEvent<InfoField>(UserInfoSetup.EventID_CustomFieldAdded);
            _customFieldRemovedEvent = eventSvc.GetRaisableEvent<InfoField>(UserInfoSetup.EventID_CustomFieldRemoved);
        }

        /// <summary>
        /// Exists because the constructor passes no name to the base class.
        /// </summary>
        internal void SetName(LocalizedString name) {
            this._name = name;
        }

        #endregion

        #region Member Variables

        protected UserInfo m_userInfo;
        protected IUserInfoStore _userInfoStore;
        protected IRaisableEvent<InfoField> _customFieldAddedEvent;
        protected IRaisableEvent<InfoField> _customFieldRemovedEvent;
        protected IReporting _reportingSettings;
        protected IReporting _currRepSettings;

        #endregion

        #region Properties

        /// <summary>
        /// Copies the custom fields into a working list and fills the two slots from its first two
        /// entries; a slot stays unset when the list has fewer entries.
        /// </summary>
        public UserInfo UserInfo {
            get { return m_userInfo; }
            private set {
                m_userInfo = value;
                customUserFields = m_userInfo.CustomFields.ToList();
                if (customUserFields.Count >= 1) {
                    CustomUserField1 = customUserFields[0];
                    NotifyPropertyChanged("CustomUserField1");
                }
                if (customUserFields.Count >= 2) {
                    CustomUserField2 = customUserFields[1];
                    NotifyPropertyChanged("CustomUserField2");
                }
                // Subscribes to the UserInfo's changes so that two fiber index properties can be
                // passed on to this object's listeners.
                m_userInfo.PropertyChanged += userInfo_PropertyChanged;
            }
        }
        /// <summary>
        /// Only CurrentFiberIndex and FiberIndexStep are forwarded, under the same names.
        /// </summary>
        void userInfo_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "CurrentFiberIndex" || e.PropertyName == "FiberIndexStep")
                NotifyPropertyChanged(e.PropertyName);
        }

        public InfoField CustomUserField1 { get; private set; }
        public InfoField CustomUserField2 { get; private set; }

        /// <summary>
        /// Does nothing once two fields exist. Otherwise the new field goes into the first free
        /// slot: with one field already present, the list count becomes 2 and the field fills
        /// CustomUserField2.
        /// </summary>
        public void AddCustomUserField() {

            if (customUserFields.Count >= 2)
                return;

            InfoField newField = new InfoField();
            // Every field added here gets a SortIndex of 100.
            newField.SortIndex = 100;
            customUserFields.Add(newField);

            if (customUserFields.Count == 1) {
                CustomUserField1 = newField;
                NotifyPropertyChanged("CustomUserField1");
                _customFieldAddedEvent.RaiseEvent<InfoField>(newField);
            } else if (customUserFields.Count == 2) {
                CustomUserField2 = newField;
                NotifyPropertyChanged("CustomUserField2");
                _customFieldAddedEvent.RaiseEvent<InfoField>(newField);
            }
        }

        /// <summary>
        /// Index 0 or 1 picks a slot; any other index, or a slot with no field, does nothing.
        /// </summary>
        public void RemoveCustomUserField(int index) {
            if (index >= 2 || index < 0)
                return;

            if (index == 1 && customUserFields.Count > 1) {
                InfoField removedField = CustomUserField2;
                customUserFields.RemoveAt(1);
                CustomUserField2 = null;
                NotifyPropertyChanged("CustomUserField2");
                _customFieldRemovedEvent.RaiseEvent<InfoField>(removedField);
            } else if (index == 0 && customUserFields.Count > 0) {
                InfoField removedField = CustomUserField1;
                customUserFields.RemoveAt(0);
                // Removing the first field moves the second up. For example, with fields A and B,
                // removing index 0 leaves the list as B, sets CustomUserField1 to B and sets
                // CustomUserField2 to null.
                CustomUserField1 = CustomUserField2;
                CustomUserField2 = customUserFields.Count >= 2 ? customUserFields[1] : null;
                NotifyPropertyChanged("CustomUserField1");
                NotifyPropertyChanged("CustomUserField2");
                _customFieldRemovedEvent.RaiseEvent<InfoField>(removedField);
            }
        }

        #endregion

        #region ISetupItem Members

        /// <summary>
        /// Replaces the stored custom fields with those in the working list; fields whose name is
        /// null or empty are dropped.
        /// </summary>
        public override void CommitChanges() {
            m_userInfo.RemoveAllCustomFields();
            foreach (InfoField field in customUserFields) {
                if (!String.IsNullOrEmpty(field.Name))
                    m_userInfo.AddCustomField(field);
            }

            // The UserInfo is written to the store only here, so changes to fields made before a
            // commit are not saved to it.
            _userInfoStore.PutUserInfo(m_userInfo);
        }

        #endregion
    }


    /// <summary>
    /// The same as UserInfoSetup, but named "Company Info" from the start.
    /// </summary>
    public class CompanyInfoSetup : UserInfoSetup
    {
        public CompanyInfoSetup(EVTARA.FIT.Applications.Events.IEventScope eventSvc, ILoggerFactory loggerFactory, IUserInfoStore userInfoStore, IReporting reportingSettings)
            : base(eventSvc, loggerFactory, userInfoStore, reportingSettings)
		{
            this._name = new LocalizedString("Company Info");
        }
    }
}
