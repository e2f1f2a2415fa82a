using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.FiberChek.Database;
using System.ComponentModel;
using System.Runtime.Serialization;

using EVTARA.FIT.SST.FFOS;

namespace EVTARA.FIT.FiberChek.Database
{
  // Used to contain the information described by a set of InfoField objects, and to 
  //  provide functionality related to this such as custom field behavior, binary
  //  serialization and de-serialization, etc.
  [Serializable]
  public class InfoFieldSet : MarshalByRefObject, INotifyPropertyChanged, ISerializable, FIT.SST.FFOS.IFASTSerializable
  {
    // maps strings to InfoField objects for easier lookup
    protected IDictionary<string, InfoField> m_fieldMap;
    // keeps custom field objects separate, so they may be enumerated separately
    // and ordered differently; purely stored separately for convenience
    protected IDictionary<string, InfoField> m_customFields;

    /// <summary>
    /// Raised after a custom field is added. The event carries no field, so handlers re-read
    /// CustomFields.
    /// </summary>
    public event EventHandler CustomFieldAdded;
    /// <summary>
    /// RemoveAllCustomFields raises this once for the whole batch, even when there was nothing to
    /// remove.
    /// </summary>
    public event EventHandler CustomFieldRemoved;

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Called for every field value change; the base does nothing and derived sets decide which
    /// names to announce.
    /// </summary>
    protected void NotifyPropertyChanged(string propertyName)
    {
      if (this.PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion

    /// <summary>
    /// Deserialization replaces this with the stored version. Sets built any other way keep
    /// CurVersion.
    /// </summary>
    protected Version version = CurVersion;

    public static readonly Version CurVersion = new Version("1.0");

    public InfoFieldSet()
    {
      m_fieldMap = new Dictionary<string, InfoField>();
      m_customFields = new Dictionary<string, InfoField>();
    }

    public InfoFieldSet(IEnumerable<InfoField> fields) :
      this()
    {
      InitFrom(fields);
    }

    /// <summary>
    /// A later field with a name already seen replaces the earlier one in the map, but a repeated
    /// custom name makes m_customFields.Add throw ArgumentException. Custom membership is rebuilt
    /// from IsCustom, so serialization only needs the flat field list.
    /// </summary>
    protected void InitFrom(IEnumerable<InfoField> fields)
    {
      foreach (var field in fields)
      {
        m_fieldMap[field.Name] = field;
        if (field.IsCustom)
          m_customFields.Add(field.Name, field);
        field.PropertyChanged += field_PropertyChanged;
      }
    }

    private void field_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      InfoField field = sender as InfoField;

      if (e.PropertyName == "Value")
      {
            OnInfoFieldValueChanged(field.Name);
      }
    }
    
    /// <summary>
    /// Reading an unknown name never returns null. It creates an inactive field with SortIndex 100,
    /// wires it for change notification and stores it, so the name then shows up in Fields,
    /// FieldNames and both serialized forms.
    /// </summary>
    protected InfoField this[string name]
    {
      get
      {
        InfoField ret = null;
        if (m_fieldMap.ContainsKey(name))
          ret = m_fieldMap[name];
        else
        {
          ret = new InfoField { Name = name, IsActive = false, SortIndex = 100 };
          ret.PropertyChanged += field_PropertyChanged;
          m_fieldMap[name] = ret;
        }
        return ret;
      }
      set
      {
        m_fieldMap[name] = value;
      }
    }

    protected virtual void OnInfoFieldValueChanged(string fieldName)
    {
            
    }
        

    public void AddCustomField(InfoField field)
    {
      // Checked against every field, including ones created just by reading the indexer.
      if (m_fieldMap.ContainsKey(field.Name))
        throw new ArgumentException(string.Format("A field with the name \"{0}\" already exists. Please choose a different name.", field.Name));

      field.IsCustom = true;
      field.IsValidFileNameField = true;
      field.PropertyChanged += field_PropertyChanged;
      m_fieldMap[field.Name] = field;
      m_customFields[field.Name] = field;
      if (this.CustomFieldAdded != null)
        CustomFieldAdded(this, EventArgs.Empty);
    }

    /// <summary>
    /// Remove the specified field from the set.
    /// </summary>
    /// <param name="name">Name of existing custom field</param>
    public void RemoveCustomField(string name)
    {
            FIT.Analytics.AutomationUstats.RecordAPICallOverride("IUserInfo", "RemoveCustomField", name);

      if (!m_customFields.ContainsKey(name))
          throw new ArgumentException(string.Format("\"{0}\" is not an existing custom field name.", name));

     InfoField field = m_fieldMap[name];
      m_customFields.Remove(name);
      m_fieldMap.Remove(name);
      // Unsubscribed so later edits to the detached field raise no notifications here.
      field.PropertyChanged -= field_PropertyChanged;

      if (this.CustomFieldRemoved != null)
        CustomFieldRemoved(this, EventArgs.Empty);
    }

    /// <summary>
    /// Remove all custom fields
    /// </summary>
    public void RemoveAllCustomFields()
    {
      foreach (var pair in m_customFields)
      {
        m_fieldMap.Remove(pair.Key);
        pair.Value.PropertyChanged -= field_PropertyChanged;
      }
      m_customFields.Clear();

      if (this.CustomFieldRemoved != null)
        CustomFieldRemoved(this, EventArgs.Empty);
    }

    /// <summary>
    /// Get all fields in this set.
    /// </summary>
    public IEnumerable<InfoField> Fields
    {
      // Live views of the maps. Reading an unknown name through the indexer while enumerating
      // these adds an entry and breaks the enumeration.
      get { return m_fieldMap.Values; }
    }

    /// <summary>
    /// Get all names of the fields in this set.
    /// </summary>
    public IEnumerable<string> FieldNames
    {
      get { return m_fieldMap.Keys; }
    }

    /// <summary>
    /// Get all custom fields in this set.
    /// </summary>
    public IEnumerable<InfoField> CustomFields
    {
      get { return m_customFields.Values; }
    }

    /// <summary>
    ///   Return all fields that have a value.
    /// </summary>
    public IList<InfoField> GetNonEmptyFields()
    {
      // Returns a snapshot list, so it stays valid if fields are added afterwards.
      return m_fieldMap.Values.Where(f => !string.IsNullOrEmpty(f.Value)).ToList();
    }

    #region ISerializable implmentation

    protected InfoFieldSet(SerializationInfo info, StreamingContext context) : this()
    {
      version = info.GetValue("Version", typeof(Version)) as Version;

      List<InfoField> fields = info.GetValue("AllFields", typeof(List<InfoField>)) as List<InfoField>;
      InitFrom(fields);
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("Version", version);
        var fields = new List<InfoField>(m_fieldMap.Values);
        info.AddValue("AllFields", fields);

        // Workaround to allow this object to deserialize in old version. Simply changing the field count (as here) causes an exception in the old version.
        // By adding a dummy field, the InfoField deserializer will handle this error gracefully.
        info.AddValue("DummyField", new InfoField());
    }
    #endregion

    #region IFASTSerializable Members

    public InfoFieldSet(BinaryReaderEx reader)
      : this()
    {
      // Expects the layout FASTSerialize writes: a count, then that many fields in the same order.
      int nFields = reader.ReadInt32();
      InfoField[] fields = new InfoField[nFields];
      for (int i = 0; i < nFields; ++i)
      {
        fields[i] = reader.ReadSerializable<InfoField>();
      }

      InitFrom(fields);

    }

    public void FASTSerialize(BinaryWriterEx writer)
    {
      // The count must come before the fields because the reading constructor sizes its array from
      // it.
      writer.Write(m_fieldMap.Count);
      foreach (InfoField field in m_fieldMap.Values)
      {
        writer.Write(field);
      }
    }

    #endregion
  }
}
