/*
 * Holds sync settings (tenant, sync server, proxy, auto-sync interval and sync flags) as named
 * InfoField entries in the base InfoFieldSet, and exposes typed properties that read and write
 * those entries' string values. An instance can start empty, copy another IStrataSyncInfo through
 * the typed setters, parse the StrataSyncInfo node of an inspection summary XML document, or be
 * rebuilt from a deserialized field list. The OnInfoFieldValueChanged override turns a change to a
 * listed field name into a PropertyChanged notification under the same name. Custom fields are
 * handled separately by name: they can be listed, read, written and added, and reading or writing
 * a name not yet added throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Database
{
    [Serializable]
    public class StrataSyncInfo : InfoFieldSet, IStrataSyncInfo, INotifyPropertyChanged
    {
        public StrataSyncInfo()
        { }

        /// <summary>
        /// Copies go through the typed setters, so booleans are stored as their ToString text and
        /// each assignment passes through the field's Value setter like any other change.
        /// </summary>
        public StrataSyncInfo(IStrataSyncInfo info)
        {
            HadSuccessfulSync = info.HadSuccessfulSync;
            TenantCode = info.TenantCode;
            AutoSyncingInterval = info.AutoSyncingInterval;
            ProxyServer = info.ProxyServer;
            ProxyUsername = info.ProxyUsername;
            ProxyPort = info.ProxyPort;
            ProxyPassword = info.ProxyPassword;
            StrataSyncServer = info.StrataSyncServer;
        }

        /// <summary>
        /// Only direct children of /InspectionSummary/StrataSyncInfo are read, and element names
        /// outside the switch are ignored. If the node is absent, no field is set. Example:
        /// &lt;TenantCode&gt;ABC&lt;/TenantCode&gt; stores "ABC" in TenantCodeField.
        /// </summary>
        public StrataSyncInfo(XmlDocument importXml)
        {
            XmlNode strataSyncNode = importXml.SelectSingleNode("/InspectionSummary/StrataSyncInfo");

            if (strataSyncNode != null)
            {
                foreach (XmlNode analyzerInfoField in strataSyncNode.ChildNodes)
                {
                    switch (analyzerInfoField.Name)
                    {
                        case "HadSuccessfulSync":
                            // The raw text is stored unparsed; the HadSuccessfulSync getter
                            // converts it later through MiscUtils.TryParseBool, passing false.
                            HadSuccessfulSyncField.Value = analyzerInfoField.InnerText;
                            break;

                        case "TenantCode":
                            TenantCodeField.Value = analyzerInfoField.InnerText;
                            break;

                        case "AutoSyncingInterval":
                            AutoSyncingIntervalField.Value = analyzerInfoField.InnerText;
                            break;

                        case "ProxyServer":
                            ProxyServerField.Value = analyzerInfoField.InnerText;
                            break;

                        case "ProxyUsername":
                            ProxyUsernameField.Value = analyzerInfoField.InnerText;
                            break;

                        case "ProxyPort":
                            ProxyPortField.Value = analyzerInfoField.InnerText;
                            break;

                        case "ProxyPassword":
                            ProxyPasswordField.Value = analyzerInfoField.InnerText;
                            break;

                        case "StrataSyncServer":
                            StrataSyncServerField.Value = analyzerInfoField.InnerText;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Constructor used when the enumeration is deserialized.
        /// </summary>
        public StrataSyncInfo(IEnumerable<InfoField> fields)
            : base(fields)
        {
            // Runs after the base has loaded the deserialized fields. Only data with no
            // StrataSyncServer entry at all gets the default server name; an entry that is present
            // is kept, even an empty one.
            InfoField strataSyncServerInfo = fields.FirstOrDefault(f => f.Name == "StrataSyncServer");

            if (strataSyncServerInfo == null)
            {
                StrataSyncServerField.Value = "syncserver.example";
            }
        }

        protected StrataSyncInfo(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        private void ProxyUsername_PropertyChanged(object sender, PropertyChangedEventArgs e)
        { }

        #region Convenient Properties

        /// <summary>
        /// Each of these properties returns the base entry stored under a fixed name, and the typed
        /// properties below go through them. The names must match those in the XML switch and in
        /// OnInfoFieldValueChanged.
        /// </summary>
        public InfoField HadSuccessfulSyncField
        {
            get { return this["HadSuccessfulSync"]; }
        }

        public InfoField TenantCodeField
        {
            get { return this["TenantCode"]; }
        }

        public InfoField AutoSyncingIntervalField
        {
            get { return this["AutoSyncingInterval"]; }
        }

        public InfoField ProxyServerField
        {
            get { return this["ProxyServer"]; }
        }

        public InfoField ProxyPortField
        {
            get { return this["ProxyPort"]; }
        }

        public InfoField ProxyUsernameField
        {
            get { return this["ProxyUsername"]; }
        }

        public InfoField ProxyPasswordField
        {
            get { return this["ProxyPassword"]; }
        }

        public InfoField StrataSyncServerField
        {
            get { return this["StrataSyncServer"]; }
        }

        public InfoField IsStrataSyncEnabledField
        {
            get { return this["IsStrataSyncEnabled"]; }
        }

        /// <summary>
        /// For each listed case the field name equals a property name, so a binding on, for
        /// example, TenantCode refreshes when its field changes. Names not listed raise nothing.
        /// </summary>
        protected override void OnInfoFieldValueChanged(string fieldName)
        {
            switch (fieldName)
            {
                case "HadSuccessfulSync":
                case "TenantCode":
                case "AutoSyncingInterval":
                case "ProxyServer":
                case "ProxyPort":
                case "ProxyUsername":
                case "ProxyPassword":
                case "ProxyUrl":
                case "StrataSyncServer":
                case "IsStrataSyncEnabled":
                    NotifyPropertyChanged(fieldName);
                    break;
            }
        }

        public bool HadSuccessfulSync
        {
            get { return MiscUtils.TryParseBool(HadSuccessfulSyncField.Value, false); }
            // Stored as bool.ToString text, "True" or "False".
            set { HadSuccessfulSyncField.Value = value.ToString(); }
        }

        public string TenantCode
        {
            get { return TenantCodeField.Value; }
            set { TenantCodeField.Value = value; }
        }

        public string AutoSyncingInterval
        {
            get { return AutoSyncingIntervalField.Value; }
            set { AutoSyncingIntervalField.Value = value; }
        }

        public string ProxyServer
        {
            get { return ProxyServerField.Value; }
            set { ProxyServerField.Value = value; }
        }

        public string ProxyPort
        {
            get { return ProxyPortField.Value; }
            set { ProxyPortField.Value = value; }
        }

        public string ProxyUsername
        {
            get { return ProxyUsernameField.Value; }
            set { ProxyUsernameField.Value = value; }
        }

        public string ProxyPassword
        {
            get { return ProxyPasswordField.Value; }
            set { ProxyPasswordField.Value = value; }
        }

        public string ProxyUrl
        {
            get
            {
                string url = "";

                if (!String.IsNullOrWhiteSpace(ProxyServer) || !String.IsNullOrWhiteSpace(ProxyPort))
                {
                    url = "http://";
                    if (!String.IsNullOrWhiteSpace(ProxyUsername) || !String.IsNullOrWhiteSpace(ProxyPassword))
                    {
                        url += ProxyUsername + ":" + ProxyPassword + "@";
                    }
                    url += ProxyServer + ":" + ProxyPort;
                }

                return url;
            }
        }

        public string StrataSyncServer
        {
            get { return StrataSyncServerField.Value; }
            set { StrataSyncServerField.Value = value; }
        }

        public bool IsStrataSyncEnabled
        {
            get { return MiscUtils.TryParseBool(IsStrataSyncEnabledField.Value, false); }
            // Stored as "True" or "False", and read back the same way as HadSuccessfulSync.
            set { IsStrataSyncEnabledField.Value = value.ToString(); }
        }

        #endregion

        #region Custom Fields

        public IEnumerable<string> GetCustomFieldNames()
        {
            // ToArray returns a snapshot of the names, so callers can enumerate it while fields
            // are added.
            return m_customFields.Keys.ToArray();
        }

        public string GetCustomFieldValue(string fieldName)
        {
            // Only names already added through AddCustomField are accepted; any other name throws
            // ArgumentException.
            if (!m_customFields.ContainsKey(fieldName))
            {
                throw new ArgumentException(
                    String.Format("\"{0}\" is not an existing custom field name.", fieldName));
            }

            return m_customFields[fieldName].Value;
        }

        public void SetCustomFieldValue(string fieldName, string fieldValue)
        {
            // Same rule as the getter: the field must already exist, because this method changes a
            // value and never creates a field.
            if (!m_customFields.ContainsKey(fieldName))
            {
                throw new ArgumentException(
                    String.Format("\"{0}\" is not an existing custom field name.", fieldName));
            }

            m_customFields[fieldName].Value = fieldValue;
        }

        public void AddCustomField(string fieldName, string fieldValue)
        {
            // The name and value are wrapped in an active InfoField with SortIndex 100 and passed
            // to the InfoField overload that stores custom fields.
            var fieldInfo = new InfoField
            {
                Name = fieldName,
                Value = fieldValue,
                IsActive = true,
                SortIndex = 100
            };

            AddCustomField(fieldInfo);
        }

        #endregion
    }
}
