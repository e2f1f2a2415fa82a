using System;
using System.Text;
using System.Runtime.Serialization;
using System.Globalization;

using EVTARA.FIT.SST.FFOS;
using System.ComponentModel;
using System.Xml.Linq;

namespace EVTARA.FIT.FiberChek.Database
{
    /// <summary>
    /// One editable label field, persisted through XML, .NET serialization and FAST serialization.
    /// </summary>
    [Serializable]
    public class InfoField : MarshalByRefObject, INotifyPropertyChanged, IFCProDBPersistable, ISerializable, IFASTSerializable
    {
        public static readonly Version CurVersion = new Version("1.0");

        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private Version version = CurVersion;

        string m_name;
        string m_value;
        bool m_isActive;
        int m_sortIndex;

        /// <summary>
        /// Name and Value start empty rather than null.
        /// </summary>
        public InfoField()
        {
            m_name = string.Empty;
            m_value = string.Empty;
        }

        /// <summary>
        /// The name of the field. Construction of publicly configurable info
        /// fields is deprecated for FFR 2.5, so this will only be used internally.
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set
            {
                // The setters raise PropertyChanged only when the value actually changes. IsCustom
                // and IsValidFileNameField raise nothing.
                if (m_name != value)
                {
                    m_name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// The Value of the field, this will be used when creating, for example,
        /// a customer ID string
        /// </summary>
        public string Value
        {
            get { return m_value; }
            set
            {
                if (m_value != value)
                {
                    m_value = value;
                    NotifyPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// Whether or not the field is active, indicates this field should be included in the full ID
        /// </summary>
        public bool IsActive
        {
            get { return m_isActive; }
            set
            {
                if (m_isActive != value)
                {
                    m_isActive = value;
                    NotifyPropertyChanged("IsActive");
                }
            }
        }

        /// <summary>
        /// What the sorted index is in a list of InfoField objects.
        /// </summary>
        public int SortIndex
        {
            get { return m_sortIndex; }
            set
            {
                if (m_sortIndex != value)
                {
                    m_sortIndex = value;
                    NotifyPropertyChanged("SortIndex");
                }
            }
        }

        /// <summary>
        /// Only used for the configuration XML loading, this one indicates that a Info Field is a custom Info Field
        /// which will make it show up in the top half of the Edit Labels info box
        /// </summary>
        internal bool IsCustom { get; set; }
        
        /// <summary>
        /// Only used for the configuration XML loading, this one indicates a field that is allowed in the 
        /// workflow results save name.
        /// </summary>
        public bool IsValidFileNameField { get; set; }

        #region equality methods

        /// <summary>
        /// Equality covers only Name, Value, IsActive and SortIndex. IsCustom and
        /// IsValidFileNameField are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            var f = obj as InfoField;

            if (f == null)
            {
                return false;
            }

            return Name == f.Name && Value == f.Value && IsActive == f.IsActive && SortIndex == f.SortIndex;
        }

        /// <summary>
        /// Uses the same four fields as Equals, so equal fields hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            var h1 = Name != null ? Name.GetHashCode() : 0;
            var h2 = Value != null ? Value.GetHashCode() : 0;
            var h3 = IsActive ? 1 : 0;
            var h4 = SortIndex;
            return h1 ^ (h2 << 8) ^ (h3 << 16) ^ (h4 << 24);
        }

        public static bool operator ==(InfoField f1, InfoField f2)
        {
            // The casts to object compare references without re-entering this operator.
            if ((object)f1 == null && (object)f2 == null)
                return true;

            return (object)f1 != null && (object)f2 != null && f1.Equals(f2);
        }

        public static bool operator !=(InfoField f1, InfoField f2)
        {
            return !(f1 == f2);
        }

        #endregion

        /// <summary>
        /// Null Name or Value is written as an empty string. The new element becomes XSource, so
        /// later UpdateXSource calls edit it in place.
        /// </summary>
        public XElement ToXElement()
        {
            var r = new XElement("InfoField",
                new XAttribute("Name", Name ?? ""),
                new XAttribute("Value", Value ?? ""),
                new XAttribute("IsActive", IsActive),
                new XAttribute("SortIndex", SortIndex.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("IsCustom", IsCustom),
                new XAttribute("IsValidFileNameField", IsValidFileNameField)
            );

            this.XSource = r;

            return r;
        }

        /// <summary>
        /// All six attributes are required, and a missing one throws. The booleans must parse as
        /// "true" or "false", in any case.
        /// </summary>
        public void FromXElement(XElement e)
        {
            Name = e.Attribute("Name").Value;
            Value = e.Attribute("Value").Value;
            IsActive = bool.Parse(e.Attribute("IsActive").Value);
            SortIndex = int.Parse(e.Attribute("SortIndex").Value, CultureInfo.InvariantCulture);
            IsCustom = bool.Parse(e.Attribute("IsCustom").Value);
            IsValidFileNameField = bool.Parse(e.Attribute("IsValidFileNameField").Value);

            this.XSource = e;
        }

        public System.Xml.Linq.XElement XSource { get; set; }

        /// <summary>
        /// Rewrites the attributes of the existing element. When there is none, it builds and
        /// remembers a new one. bool.ToString gives "True" or "False", which bool.Parse reads back.
        /// </summary>
        public void UpdateXSource()
        {
            if (this.XSource != null)
            {
                this.XSource.Attribute("Name").Value = Name ?? "";
                this.XSource.Attribute("Value").Value = Value ?? "";
                this.XSource.Attribute("IsActive").Value = IsActive.ToString();
                this.XSource.Attribute("SortIndex").Value = SortIndex.ToString(CultureInfo.InvariantCulture);
                this.XSource.Attribute("IsCustom").Value = IsCustom.ToString();
                this.XSource.Attribute("IsValidFileNameField").Value = IsValidFileNameField.ToString();
            }
            else ToXElement();
        }

        #region serialization

        /// <summary>
        /// The version is read, but no field depends on it, so every stream must hold all six keys.
        /// </summary>
        protected InfoField(SerializationInfo info, StreamingContext context)
            : this()
        {
            // Attempt to read in version information
            this.version = info.GetValue("Version", typeof(Version)) as Version;

            Name = info.GetString("Name");
            Value = info.GetString("Value");
            IsActive = info.GetBoolean("IsActive");
            SortIndex = info.GetInt32("SortIndex");
            IsCustom = info.GetBoolean("IsCustom");
            IsValidFileNameField = info.GetBoolean("IsValidFileNameField");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", this.version);

            info.AddValue("Name", this.Name);
            info.AddValue("Value", this.Value);
            info.AddValue("IsActive", this.IsActive);
            info.AddValue("SortIndex", this.SortIndex);
            info.AddValue("IsCustom", this.IsCustom);
            info.AddValue("IsValidFileNameField", this.IsValidFileNameField);
        }

        #endregion serialization


        #region FAST Serialization

        /// <summary>
        ///  FAST serialization constructor.
        /// </summary>
        /// <param name="reader"></param>
        public InfoField(BinaryReaderEx reader)
        {
            // The order must match FASTSerialize, and no version is written.
            Name = reader.ReadString();
            Value = reader.ReadString();
            IsActive = reader.ReadBoolean();
            SortIndex = reader.ReadInt32();
            IsCustom = reader.ReadBoolean();
            IsValidFileNameField = reader.ReadBoolean();
        }

        #region IFASTSerializable Members
        /// <summary>
        /// Handles FAST serialization of this class.
        /// </summary>
        /// <param name="writer"></param>
        public void FASTSerialize(BinaryWriterEx writer)
        {
            writer.Write(Name);
            writer.Write(Value);
            writer.Write(IsActive);
            writer.Write(SortIndex);
            writer.Write(IsCustom);
            writer.Write(IsValidFileNameField);
        }

        #endregion

        #endregion FAST Serialization
    }
}
