namespace EVTARA.FIT.FiberChek.Diagnostics.ErrorReportService {
    using System.Runtime.Serialization;


    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name = "ErrorReportResponse", Namespace = "http://schemas.datacontract.org/2004/07/EVTARA.FIT.Web")]
    [System.SerializableAttribute()]
    public class ErrorReportResponse : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime LogsCutoffDateField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Uri ReportUploadUriField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string StatusField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string UploadCompletedTokenField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime LogsCutoffDate {
            get {
                return this.LogsCutoffDateField;
            }
            set {
                if ((this.LogsCutoffDateField.Equals(value) != true)) {
                    this.LogsCutoffDateField = value;
                    this.RaisePropertyChanged("LogsCutoffDate");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Uri ReportUploadUri {
            get {
                return this.ReportUploadUriField;
            }
            set {
                if ((object.ReferenceEquals(this.ReportUploadUriField, value) != true)) {
                    this.ReportUploadUriField = value;
                    this.RaisePropertyChanged("ReportUploadUri");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Status {
            get {
                return this.StatusField;
            }
            set {
                if ((object.ReferenceEquals(this.StatusField, value) != true)) {
                    this.StatusField = value;
                    this.RaisePropertyChanged("Status");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string UploadCompletedToken {
            get {
                return this.UploadCompletedTokenField;
            }
            set {
                if ((object.ReferenceEquals(this.UploadCompletedTokenField, value) != true)) {
                    this.UploadCompletedTokenField = value;
                    this.RaisePropertyChanged("UploadCompletedToken");
                }
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
