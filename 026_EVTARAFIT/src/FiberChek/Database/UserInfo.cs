/*
 * Holds a job's user information as named InfoField entries inherited from InfoFieldSet and
 * exposes them as typed field properties, IUserInfo string properties and at most two custom
 * fields. Data can come from an inspection summary XML, a list of fields (the path FromFile uses),
 * or binary or .NET serialization. Every field property reads through the base indexer, which
 * creates a missing field the first time it is accessed. A value change on a tracked field flows
 * from the field's PropertyChanged through OnInfoFieldValueChanged to this object's
 * PropertyChanged. In the BT edition the field-list constructor also loads WOF job data and copies
 * a matching job's telephone and user into Cable ID and Operator.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using EVTARA.FIT.FiberChek.BT;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.SST.FFOS;
using EVTARA.FIT.FiberChek.Automation;

namespace EVTARA.FIT.FiberChek.Database
{
	//*********************************************************************************
	// Defines a structure for holding the user job information
	// This structure is passed in by the client application
	[Serializable]
	public class UserInfo : InfoFieldSet, IUserInfo, INotifyPropertyChanged, EVTARA.FIT.FiberChek.Automation.IUserInfo
	{
	  // The following string defines the name of the inspection profile to use
	  //  if no override is specified
	  public const string DEFAULT_PROP_NAME = "USERINFO";

    /// <summary>
    /// Filled once by the static constructor. The base has 11 names; the AT&amp;T edition adds
    /// "Tray/Slot" and the BT edition adds "Batch" and "EIN", giving 12, 13 or 14 names depending
    /// on which edition flags are set.
    /// </summary>
    public static readonly string[] StandardFieldNames;
    
    static UserInfo()
    {
      List<string> fieldNames = new List<string>();
      fieldNames.AddRange(new string[] { "Company", "Address", "Company Logo", "Customer", "Location", "Operator", "Job ID", "Cable ID", "Connector ID", "Fiber ID", "Job Comments" });
      if (FCProEnvironment.IsATTEdition)
        fieldNames.Add("Tray/Slot");

      if (FCProEnvironment.IsBTEdition)
      {
        fieldNames.Add("Batch");
        fieldNames.Add("EIN");
      }
      StandardFieldNames = fieldNames.ToArray();
    }
    
    public UserInfo()
		{
      
    }

    /// <summary>
    /// Only the children of /InspectionSummary/UserJobInfo are read. Unknown element names are
    /// ignored, and a missing node leaves the set empty. Each assignment goes through a field
    /// property, so it creates the field if it is missing and raises the change notification. This
    /// constructor does not load WOF data, so AvailableJobIDs stays empty.
    /// </summary>
    public UserInfo(XmlDocument importXml)
    {
        XmlNode jobInfoNode = importXml.SelectSingleNode("/InspectionSummary/UserJobInfo");
        if (jobInfoNode != null)
        {
            foreach (XmlNode node in jobInfoNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "Company":
                        CompanyField.Value = node.InnerText;
                        break;
                    case "Address":
                        AddressField.Value = node.InnerText;
                        break;
                    case "Customer":
                        CustomerField.Value = node.InnerText;
                        break;
                    case "Location":
                        LocationField.Value = node.InnerText;
                        break;
                    case "JobID":
                        JobIDField.Value = node.InnerText;
                        break;
                    case "Operator":
                        OperatorField.Value = node.InnerText;
                        break;
                    case "OperatorID":
                        OperatorIDField.Value = node.InnerText;
                        break;
                    // Several element names feed one field. For example, a "Rack" followed by a
                    // "CableID" leaves Cable ID holding the later text, because the last one in
                    // document order wins.
                    case "Rack":
                    case "CableID":
                        CableIDField.Value = node.InnerText;
                        break;
                    case "Connector":
                    case "PanelShelf":
                        ConnectorIDField.Value = node.InnerText;
                        break;
                    case "FiberID":
                    case "FiberIDBase":
                    case "Port":
                        FiberIDNameField.Value = node.InnerText;
                        break;
                    case "JobComments":
                        JobCommentsField.Value = node.InnerText;
                        break;
                    case "TraySlot":
                        TraySlotField.Value = node.InnerText;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Copies values from infoToMerge only into fields that MiscUtils.IsNullOrEmpty reports as
    /// empty, and keeps existing values. For example, if Company is "A" here and "B" there, Company
    /// stays "A"; if Customer is empty here and "C" there, Customer becomes "C". Reading each field
    /// property also creates any field that is missing.
    /// </summary>
    public void MergeFrom(IUserInfo infoToMerge)
    {
        if (MiscUtils.IsNullOrEmpty(this.CompanyField.Value))
        {
            this.CompanyField.Value = infoToMerge.Company;
        }
        if (MiscUtils.IsNullOrEmpty(this.AddressField.Value))
        {
            this.AddressField.Value = infoToMerge.Address;
        }
        if (MiscUtils.IsNullOrEmpty(this.CustomerField.Value))
        {
            this.CustomerField.Value = infoToMerge.Customer;
        }
        if (MiscUtils.IsNullOrEmpty(this.LocationField.Value))
        {
            this.LocationField.Value = infoToMerge.Location;
        }
        if (MiscUtils.IsNullOrEmpty(this.JobIDField.Value))
        {
            this.JobIDField.Value = infoToMerge.JobID;
        }
        if (MiscUtils.IsNullOrEmpty(this.OperatorField.Value))
        {
            this.OperatorField.Value = infoToMerge.Operator;
        }
        if (MiscUtils.IsNullOrEmpty(this.OperatorIDField.Value))
        {
            this.OperatorIDField.Value = infoToMerge.OperatorID;
        }
        if (MiscUtils.IsNullOrEmpty(this.CableIDField.Value))
        {
            this.CableIDField.Value = infoToMerge.CableID;
        }
        if (MiscUtils.IsNullOrEmpty(this.ConnectorIDField.Value))
        {
            this.ConnectorIDField.Value = infoToMerge.ConnectorID;
        }
        if (MiscUtils.IsNullOrEmpty(this.FiberIDNameField.Value))
        {
            this.FiberIDNameField.Value = infoToMerge.FiberIDName;
        }
        if (MiscUtils.IsNullOrEmpty(this.JobCommentsField.Value))
        {
            this.JobCommentsField.Value = infoToMerge.JobComments;
        }
        if (MiscUtils.IsNullOrEmpty(this.TraySlotField.Value))
        {
            this.TraySlotField.Value = infoToMerge.TraySlot;
        }
        if (MiscUtils.IsNullOrEmpty(this.CompanyLogoField.Value))
        {
            this.CompanyLogoField.Value = infoToMerge.CompanyLogo;
        }
    }
    
    /// <summary>
    /// The base constructor fills the map first, so the BT checks below see the loaded Job ID,
    /// Cable ID and EIN values.
    /// </summary>
    public UserInfo(IEnumerable<InfoField> fields) : 
      base(fields)
    {
      if (FCProEnvironment.IsBTEdition)
      {
        // Keyed by JobNo; ToDictionary throws if two WOF entries share a job number.
        _wofData = WOFData.ParseFolder(SyncAgentPaths.WOFDir).ToDictionary(w => w.JobNo);
        if(this.JobIDField.Value != null && _wofData.ContainsKey(this.JobIDField.Value))
        {
          // At construction an existing Cable ID is kept, and the telephone is copied only into an
          // empty one.
          if (MiscUtils.IsNullOrEmpty(this.CableIDField.Value) && !MiscUtils.IsNullOrEmpty(_wofData[this.JobIDField.Value].Telephone))
            this.CableIDField.Value = _wofData[this.JobIDField.Value].Telephone;
        }
        // The handler is attached to this Job ID field object only, and only in the BT edition,
        // which is also the only case where _wofData is set.
        this.JobIDField.PropertyChanged += new PropertyChangedEventHandler(JobID_PropertyChanged);

        if (MiscUtils.IsNullOrEmpty(this.EINField.Value))
          this.EINField.Value = WOFData.StaticUin;
      }
    }

    /// <summary>
    /// Runs on each Job ID value change that matches a WOF job number. Unlike the constructor, it
    /// overwrites Cable ID and Operator whenever the WOF telephone or user is non-empty.
    /// </summary>
    void JobID_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "Value" && this.JobIDField != null && this.JobIDField.Value != null && _wofData.ContainsKey(this.JobIDField.Value))
      {
        if (!MiscUtils.IsNullOrEmpty(_wofData[this.JobIDField.Value].Telephone))
          this.CableIDField.Value = _wofData[this.JobIDField.Value].Telephone ?? "";
        if (!MiscUtils.IsNullOrEmpty(_wofData[this.JobIDField.Value].User))
          this.OperatorField.Value = _wofData[this.JobIDField.Value].User ?? "";
      }
    }

    private IDictionary<string, WOFData> _wofData;
    /// <summary>
    /// Returns an empty sequence when no WOF data was loaded, which covers every edition except BT
    /// on the field-list constructor.
    /// </summary>
    public IEnumerable<string> AvailableJobIDs
    {
      get
      {
        var ret = Enumerable.Empty<string>();
        if (_wofData != null)
          ret = _wofData.Keys;
        return ret;
      }
    }

    /// <summary>
    /// Each property below looks up its field by its display name through the base indexer. Reading
    /// a property whose field does not exist adds an inactive field with SortIndex 100 to the map,
    /// so it then appears in Fields and in serialized output.
    /// </summary>
    public InfoField TraySlotField
    {
      get { return this["Tray/Slot"]; }
    }
    public InfoField CompanyField
    {
      get { return this["Company"]; }
    }
    public InfoField AddressField
    {
      get { return this["Address"]; }
    }
    public InfoField CompanyLogoField
    {
      get { return this["Company Logo"]; }
    }
    public InfoField CustomerField
    {
      get { return this["Customer"]; }
    }
    public InfoField LocationField
    {
      get { return this["Location"]; }
    }
    public InfoField OperatorField
    {
      get { return this["Operator"]; }
    }
    public InfoField OperatorIDField
    {
      get { return this["Operator ID"]; }
    }
    public InfoField JobIDField
    {
      get { return this["Job ID"]; }
    }
    public InfoField CableIDField
    {
      get { return this["Cable ID"]; }
    }
    public InfoField ConnectorIDField
    {
      get { return this["Connector ID"]; }
    }
    public InfoField FiberIDNameField
    {
      get { return this["Fiber ID"]; }
    }
    public InfoField JobCommentsField
    {
      get { return this["Job Comments"]; }
    }
    public InfoField BatchField
    {
      get { return this["Batch"]; }
    }
    public InfoField EINField
    {
      get { return this["EIN"]; }
    }
    public InfoField FieldSeparatorField
    {
      get { return this["FieldSeparator"]; }
    }

    /// <summary>
    /// Built on first access from four fields and then cached. Because the indexer returns the
    /// instances stored in the map, the cached object stays bound to those same field objects;
    /// "CurrentFiberIndex" and "FiberIndexStep" are created if missing.
    /// </summary>
    private FiberID _fiberID;
    public FiberID FiberID
    {
        get
        {
            if (_fiberID == null)
            {
                _fiberID = new FiberID(this["Fiber ID"], this["CurrentFiberIndex"], this["FiberIndexStep"], this["FieldSeparator"]);
            }
            // Expensive to recreate always
            return _fiberID;
        }
    }

    public InfoField TestCommentsField
    {
      get { return this["TestComments"]; }
    }

    public InfoField OperatorEmailField
    {
        get { return this["Operator Email"]; }
    }

    /// <summary>
    /// Turns a field's display name into the property name that subscribers watch; for example,
    /// "Job ID" is raised as "JobID". Names that are not listed, such as Tray/Slot, Batch, EIN or
    /// custom fields, raise no notification.
    /// </summary>
    protected override void OnInfoFieldValueChanged(string fieldName)
    {
        switch (fieldName)
        {
            case "Company":
            case "Address":
            case "Customer":
            case "Location":
            case "Operator":
            case "OperatorID":
                NotifyPropertyChanged(fieldName);
                break;
            case "Company Logo":
                NotifyPropertyChanged("CompanyLogo");
                break;
            case "Job ID":
                NotifyPropertyChanged("JobID");
                break;
            case "Cable ID":
                NotifyPropertyChanged("CableID");
                break;
            case "Connector ID":
                NotifyPropertyChanged("ConnectorID");
                break;
            case "Fiber ID":
                NotifyPropertyChanged("FiberID");
                break;
            case "Job Comments":
                NotifyPropertyChanged("JobComments");
                break;
        }
    }
    #region IUserInfo Members

    /// <summary>
    /// Each setter in this region records the API call before it assigns the field value, and the
    /// field's change then triggers OnInfoFieldValueChanged.
    /// </summary>
    public string Company { get { return CompanyField.Value; } 
        set
        {
            FIT.Analytics.AutomationUstats.RecordAPICall();
            CompanyField.Value = value;
        }
    }
    public string Address { get { return AddressField.Value; } 
        set
        {
            FIT.Analytics.AutomationUstats.RecordAPICall();
            AddressField.Value = value;
        }
    }
    public string CompanyLogo { get { return CompanyLogoField.Value; }
        set
        {
            FIT.Analytics.AutomationUstats.RecordAPICall();
            CompanyLogoField.Value = value;
        }
    }
    public string Customer { get { return CustomerField.Value; } 
        set
        {
            FIT.Analytics.AutomationUstats.RecordAPICall();
            CustomerField.Value = value;
        }
    }
    public string Location { get { return LocationField.Value; } 
        set
        {
            FIT.Analytics.AutomationUstats.RecordAPICall();
            LocationField.Value = value;
        }
    }
    public string Operator { get { return OperatorField.Value; } 
        set
        {
            FIT.Analytics.AutomationUstats.RecordAPICall();
            OperatorField.Value = value;
        }
    }
    public string OperatorID { get { return OperatorIDField.Value; }
        set
        {
            FIT.Analytics.AutomationUstats.RecordAPICall();
            OperatorIDField.Value = value;
        }
    }
    public string JobID { get { return JobIDField.Value; } 
        set
        {
            FIT.Analytics.AutomationUstats.RecordAPICall();
            JobIDField.Value = value;
        }
    }
    public string CableID { get { return CableIDField.Value; } 
        set
        {
            FIT.Analytics.AutomationUstats.RecordAPICall();
            CableIDField.Value = value;
        }
    }
    public string ConnectorID { get { return ConnectorIDField.Value; } 
        set
        {
            FIT.Analytics.AutomationUstats.RecordAPICall();
            ConnectorIDField.Value = value;
        }
    }
    /// <summary>
    /// Unlike most setters here, FiberIDName and TraySlot assign without recording an API call.
    /// </summary>
    public string FiberIDName { get { return FiberIDNameField.Value; } set { FiberIDNameField.Value = value; } }
    public string JobComments { get { return JobCommentsField.Value; } 
        set
        {
            FIT.Analytics.AutomationUstats.RecordAPICall();
            JobCommentsField.Value = value;
        }
    }
    public string TraySlot { get { return TraySlotField.Value; } set { TraySlotField.Value = value; } }
    /// <summary>
    /// Both explicit interface implementations return the same cached FiberID instance.
    /// </summary>
    IFiberID IUserInfo.FiberID { get { return FiberID; } }
    EVTARA.FIT.FiberChek.Automation.IFiberID EVTARA.FIT.FiberChek.Automation.IUserInfo.FiberID { get { return FiberID; } }

    /// <summary>
    /// Returns an array snapshot, so callers can keep it while custom fields are added or removed.
    /// </summary>
    public IEnumerable<string> GetCustomFieldNames()
    {
      return m_customFields.Keys.ToArray();
    }

    /// <summary>
    /// Only custom fields are accepted here; a standard name such as "Company" throws
    /// ArgumentException like an unknown name.
    /// </summary>
    public string GetCustomFieldValue(string fieldName)
    {
      if (!m_customFields.ContainsKey(fieldName))
        throw new ArgumentException(string.Format("\"{0}\" is not an existing custom field name.", fieldName));

      return m_customFields[fieldName].Value;
    }

    public void SetCustomFieldValue(string fieldName, string fieldValue)
    {
      FIT.Analytics.AutomationUstats.RecordAPICall(fieldName);
      if (!m_customFields.ContainsKey(fieldName))
          throw new ArgumentException(string.Format("\"{0}\" is not an existing custom field name.", fieldName));

      m_customFields[fieldName].Value = fieldValue;
    }

    /// <summary>
    /// Allows at most two custom fields, and this limit is checked before the name. With two
    /// present, any third call throws InvalidOperationException. The base AddCustomField then
    /// throws ArgumentException if the name already exists anywhere in the map, including standard
    /// fields created earlier by property reads.
    /// </summary>
    public void AddCustomField(string fieldName, string fieldValue)
    {
      FIT.Analytics.AutomationUstats.RecordAPICall(fieldName);
      if (this.m_customFields.Count >= 2)
          throw new InvalidOperationException("Cannot add more than 2 custom fields.");

      // The value is set in the initializer before the base subscribes to the field, so this first
      // value raises no PropertyChanged on the set.
      InfoField newField = new InfoField { Name = fieldName, Value = fieldValue, IsActive = true, SortIndex = 100 };
      AddCustomField(newField);
    }

    #endregion

    #region ISerializable implementation

    /// <summary>
    /// The serialization constructor and the binary constructor below restore fields only through
    /// the base. Neither loads WOF data or attaches the Job ID handler.
    /// </summary>
    protected UserInfo(SerializationInfo info, StreamingContext context) : base(info, context)
    {}

    public UserInfo(BinaryReaderEx reader) :
      base(reader)
    {}

    /// <summary>
    /// Takes the first UserInfo element, which can be the root itself or a descendant, and reads
    /// each InfoField child through FromXElement. Entries without a name are skipped. The result is
    /// built with the field-list constructor, so in the BT edition the WOF handling runs.
    /// </summary>
    public static UserInfo FromFile(string xmlFile)
    {
        var root = System.Xml.Linq.XDocument.Load(xmlFile).Root;
        var element = root.DescendantsAndSelf("UserInfo").FirstOrDefault();
        var fields = new List<InfoField>();
        foreach (var infoFieldNode in element.Elements("InfoField"))
        {
            var field = new InfoField();
            field.FromXElement(infoFieldNode);
            if(!string.IsNullOrEmpty(field.Name))
                fields.Add(field);
        }

        return new UserInfo(fields);
    }
    #endregion


}
}
