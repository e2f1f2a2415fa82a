namespace EVTARA.FIT.FiberChek.Diagnostics.ErrorReportService
{
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name = "ErrorReportInfo", Namespace = "http://schemas.datacontract.org/2004/07/EVTARA.FIT.Web")]
    [System.SerializableAttribute()]
    public class ErrorReportInfo : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged
    {
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private EVTARA.FIT.FiberChek.Diagnostics.ErrorReportService.ClientAppInfo AppInfoField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ErrorStringField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime ErrorTimestampField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private EVTARA.FIT.FiberChek.Diagnostics.ErrorReportService.ErrorType ErrorTypeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private EVTARA.FIT.FiberChek.Diagnostics.ErrorReportService.MachineInfo MachineInfoField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string UserCommentsField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public EVTARA.FIT.FiberChek.Diagnostics.ErrorReportService.ClientAppInfo AppInfo
        {
            get
            {
                return this.AppInfoField;
            }
            set
            {
                if ((object.ReferenceEquals(this.AppInfoField, value) != true))
                {
                    this.AppInfoField = value;
                    this.RaisePropertyChanged("AppInfo");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ErrorString
        {
            get
            {
                return this.ErrorStringField;
            }
            set
            {
                if ((object.ReferenceEquals(this.ErrorStringField, value) != true))
                {
                    this.ErrorStringField = value;
                    this.RaisePropertyChanged("ErrorString");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime ErrorTimestamp
        {
            get
            {
                return this.ErrorTimestampField;
            }
            set
            {
                if ((this.ErrorTimestampField.Equals(value) != true))
                {
                    this.ErrorTimestampField = value;
                    this.RaisePropertyChanged("ErrorTimestamp");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public EVTARA.FIT.FiberChek.Diagnostics.ErrorReportService.ErrorType ErrorType
        {
            get
            {
                return this.ErrorTypeField;
            }
            set
            {
                if ((this.ErrorTypeField.Equals(value) != true))
                {
                    this.ErrorTypeField = value;
                    this.RaisePropertyChanged("ErrorType");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public EVTARA.FIT.FiberChek.Diagnostics.ErrorReportService.MachineInfo MachineInfo
        {
            get
            {
                return this.MachineInfoField;
            }
            set
            {
                if ((object.ReferenceEquals(this.MachineInfoField, value) != true))
                {
                    this.MachineInfoField = value;
                    this.RaisePropertyChanged("MachineInfo");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string UserComments
        {
            get
            {
                return this.UserCommentsField;
            }
            set
            {
                if ((object.ReferenceEquals(this.UserCommentsField, value) != true))
                {
                    this.UserCommentsField = value;
                    this.RaisePropertyChanged("UserComments");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="ClientAppInfo", Namespace="http://schemas.datacontract.org/2004/07/EVTARA.FIT.Web")]
    [System.SerializableAttribute()]
    public class ClientAppInfo : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged
    {
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string AppDataDirectoryField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string EditionCodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string InstallDirectoryField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsInternalMachineField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Guid MachineIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Version VersionField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AppDataDirectory
        {
            get
            {
                return this.AppDataDirectoryField;
            }
            set
            {
                if ((object.ReferenceEquals(this.AppDataDirectoryField, value) != true))
                {
                    this.AppDataDirectoryField = value;
                    this.RaisePropertyChanged("AppDataDirectory");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string EditionCode
        {
            get
            {
                return this.EditionCodeField;
            }
            set
            {
                if ((object.ReferenceEquals(this.EditionCodeField, value) != true))
                {
                    this.EditionCodeField = value;
                    this.RaisePropertyChanged("EditionCode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InstallDirectory
        {
            get
            {
                return this.InstallDirectoryField;
            }
            set
            {
                if ((object.ReferenceEquals(this.InstallDirectoryField, value) != true))
                {
                    this.InstallDirectoryField = value;
                    this.RaisePropertyChanged("InstallDirectory");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsInternalMachine
        {
            get
            {
                return this.IsInternalMachineField;
            }
            set
            {
                if ((this.IsInternalMachineField.Equals(value) != true))
                {
                    this.IsInternalMachineField = value;
                    this.RaisePropertyChanged("IsInternalMachine");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid MachineID
        {
            get
            {
                return this.MachineIDField;
            }
            set
            {
                if ((this.MachineIDField.Equals(value) != true))
                {
                    this.MachineIDField = value;
                    this.RaisePropertyChanged("MachineID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name
        {
            get
            {
                return this.NameField;
            }
            set
            {
                if ((object.ReferenceEquals(this.NameField, value) != true))
                {
                    this.NameField = value;
                    this.RaisePropertyChanged("Name");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Version Version
        {
            get
            {
                return this.VersionField;
            }
            set
            {
                if ((object.ReferenceEquals(this.VersionField, value) != true))
                {
                    this.VersionField = value;
                    this.RaisePropertyChanged("Version");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
