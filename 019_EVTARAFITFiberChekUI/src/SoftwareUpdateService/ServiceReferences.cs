using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Windows;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace EVTARA.FIT.FiberChek.UI.SoftwareUpdateService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="BuildType", Namespace="http://schemas.datacontract.org/2004/07/EVTARA.FIT.Web")]
    public enum BuildType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Release = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RC = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Beta = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Alpha = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        X = 4,

    }
}

namespace EVTARA.FIT.FiberChek.UI.SoftwareUpdateService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.Runtime.Serialization.DataContractAttribute(Name="MachineInfo", Namespace="http://schemas.datacontract.org/2004/07/EVTARA.FIT.Web")]
    [System.SerializableAttribute()]
    public partial class MachineInfo : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string BIOSManufacturerField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string BIOSPPIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string BIOSSerialNumberField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string BLTVersionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ComputerNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string HDSerialNumberField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string MachineUserIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string MotherboardModelField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string MotherboardSerialNumberField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NumberOfCoresField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NumberOfProcessorsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string OSInstallDateField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string OSOmbVersionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string OSRegisteredOwnerField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string OSRegisteredOrganizationField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string OSSerialNumberField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string OSTypeField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string BIOSManufacturer {
            get {
                return this.BIOSManufacturerField;
            }
            set {
                if ((object.ReferenceEquals(this.BIOSManufacturerField, value) != true)) {
                    this.BIOSManufacturerField = value;
                    this.RaisePropertyChanged("BIOSManufacturer");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string BIOSPPID {
            get {
                return this.BIOSPPIDField;
            }
            set {
                if ((object.ReferenceEquals(this.BIOSPPIDField, value) != true)) {
                    this.BIOSPPIDField = value;
                    this.RaisePropertyChanged("BIOSPPID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string BIOSSerialNumber {
            get {
                return this.BIOSSerialNumberField;
            }
            set {
                if ((object.ReferenceEquals(this.BIOSSerialNumberField, value) != true)) {
                    this.BIOSSerialNumberField = value;
                    this.RaisePropertyChanged("BIOSSerialNumber");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string BLTVersion {
            get {
                return this.BLTVersionField;
            }
            set {
                if ((object.ReferenceEquals(this.BLTVersionField, value) != true)) {
                    this.BLTVersionField = value;
                    this.RaisePropertyChanged("BLTVersion");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string ComputerName {
            get {
                return this.ComputerNameField;
            }
            set {
                if ((object.ReferenceEquals(this.ComputerNameField, value) != true)) {
                    this.ComputerNameField = value;
                    this.RaisePropertyChanged("ComputerName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string HDSerialNumber {
            get {
                return this.HDSerialNumberField;
            }
            set {
                if ((object.ReferenceEquals(this.HDSerialNumberField, value) != true)) {
                    this.HDSerialNumberField = value;
                    this.RaisePropertyChanged("HDSerialNumber");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string MachineUserId {
            get {
                return this.MachineUserIdField;
            }
            set {
                if ((object.ReferenceEquals(this.MachineUserIdField, value) != true)) {
                    this.MachineUserIdField = value;
                    this.RaisePropertyChanged("MachineUserId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string MotherboardModel {
            get {
                return this.MotherboardModelField;
            }
            set {
                if ((object.ReferenceEquals(this.MotherboardModelField, value) != true)) {
                    this.MotherboardModelField = value;
                    this.RaisePropertyChanged("MotherboardModel");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string MotherboardSerialNumber {
            get {
                return this.MotherboardSerialNumberField;
            }
            set {
                if ((object.ReferenceEquals(this.MotherboardSerialNumberField, value) != true)) {
                    this.MotherboardSerialNumberField = value;
                    this.RaisePropertyChanged("MotherboardSerialNumber");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string NumberOfCores {
            get {
                return this.NumberOfCoresField;
            }
            set {
                if ((object.ReferenceEquals(this.NumberOfCoresField, value) != true)) {
                    this.NumberOfCoresField = value;
                    this.RaisePropertyChanged("NumberOfCores");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string NumberOfProcessors {
            get {
                return this.NumberOfProcessorsField;
            }
            set {
                if ((object.ReferenceEquals(this.NumberOfProcessorsField, value) != true)) {
                    this.NumberOfProcessorsField = value;
                    this.RaisePropertyChanged("NumberOfProcessors");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string OSInstallDate {
            get {
                return this.OSInstallDateField;
            }
            set {
                if ((object.ReferenceEquals(this.OSInstallDateField, value) != true)) {
                    this.OSInstallDateField = value;
                    this.RaisePropertyChanged("OSInstallDate");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string OSOmbVersion {
            get {
                return this.OSOmbVersionField;
            }
            set {
                if ((object.ReferenceEquals(this.OSOmbVersionField, value) != true)) {
                    this.OSOmbVersionField = value;
                    this.RaisePropertyChanged("OSOmbVersion");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string OSRegisteredOwner {
            get {
                return this.OSRegisteredOwnerField;
            }
            set {
                if ((object.ReferenceEquals(this.OSRegisteredOwnerField, value) != true)) {
                    this.OSRegisteredOwnerField = value;
                    this.RaisePropertyChanged("OSRegisteredOwner");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string OSRegisteredOrganization {
            get {
                return this.OSRegisteredOrganizationField;
            }
            set {
                if ((object.ReferenceEquals(this.OSRegisteredOrganizationField, value) != true)) {
                    this.OSRegisteredOrganizationField = value;
                    this.RaisePropertyChanged("OSRegisteredOrganization");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string OSSerialNumber {
            get {
                return this.OSSerialNumberField;
            }
            set {
                if ((object.ReferenceEquals(this.OSSerialNumberField, value) != true)) {
                    this.OSSerialNumberField = value;
                    this.RaisePropertyChanged("OSSerialNumber");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string OSType {
            get {
                return this.OSTypeField;
            }
            set {
                if ((object.ReferenceEquals(this.OSTypeField, value) != true)) {
                    this.OSTypeField = value;
                    this.RaisePropertyChanged("OSType");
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

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ClientAppInfo", Namespace="http://schemas.datacontract.org/2004/07/EVTARA.FIT.Web")]
    [System.SerializableAttribute()]
    public partial class ClientAppInfo : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private EVTARA.FIT.FiberChek.UI.SoftwareUpdateService.BuildType BuildTypeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string FeaturePackField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string InstallIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string LanguageField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string LastCheckTimeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ProductField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SegmentField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string VersionField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ActiveFeatureSetField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string LicenseField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string IsoField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public EVTARA.FIT.FiberChek.UI.SoftwareUpdateService.BuildType BuildType {
            get {
                return this.BuildTypeField;
            }
            set {
                if ((this.BuildTypeField.Equals(value) != true)) {
                    this.BuildTypeField = value;
                    this.RaisePropertyChanged("BuildType");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string FeaturePack {
            get {
                return this.FeaturePackField;
            }
            set {
                if ((object.ReferenceEquals(this.FeaturePackField, value) != true)) {
                    this.FeaturePackField = value;
                    this.RaisePropertyChanged("FeaturePack");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string InstallId {
            get {
                return this.InstallIdField;
            }
            set {
                if ((object.ReferenceEquals(this.InstallIdField, value) != true)) {
                    this.InstallIdField = value;
                    this.RaisePropertyChanged("InstallId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string Language {
            get {
                return this.LanguageField;
            }
            set {
                if ((object.ReferenceEquals(this.LanguageField, value) != true)) {
                    this.LanguageField = value;
                    this.RaisePropertyChanged("Language");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string LastCheckTime {
            get {
                return this.LastCheckTimeField;
            }
            set {
                if ((object.ReferenceEquals(this.LastCheckTimeField, value) != true)) {
                    this.LastCheckTimeField = value;
                    this.RaisePropertyChanged("LastCheckTime");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string Product {
            get {
                return this.ProductField;
            }
            set {
                if ((object.ReferenceEquals(this.ProductField, value) != true)) {
                    this.ProductField = value;
                    this.RaisePropertyChanged("Product");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string Segment {
            get {
                return this.SegmentField;
            }
            set {
                if ((object.ReferenceEquals(this.SegmentField, value) != true)) {
                    this.SegmentField = value;
                    this.RaisePropertyChanged("Segment");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string Version {
            get {
                return this.VersionField;
            }
            set {
                if ((object.ReferenceEquals(this.VersionField, value) != true)) {
                    this.VersionField = value;
                    this.RaisePropertyChanged("Version");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string ActiveFeatureSet {
            get {
                return this.ActiveFeatureSetField;
            }
            set {
                if ((object.ReferenceEquals(this.ActiveFeatureSetField, value) != true)) {
                    this.ActiveFeatureSetField = value;
                    this.RaisePropertyChanged("ActiveFeatureSet");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string License {
            get {
                return this.LicenseField;
            }
            set {
                if ((object.ReferenceEquals(this.LicenseField, value) != true)) {
                    this.LicenseField = value;
                    this.RaisePropertyChanged("License");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string Iso {
            get {
                return this.IsoField;
            }
            set {
                if ((object.ReferenceEquals(this.IsoField, value) != true)) {
                    this.IsoField = value;
                    this.RaisePropertyChanged("Iso");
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
    
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="SoftwareUpdateInfo", Namespace="http://schemas.datacontract.org/2004/07/EVTARA.FIT.Web")]
    [global::System.SerializableAttribute()]
    public partial class SoftwareUpdateInfo : object, global::System.Runtime.Serialization.IExtensibleDataObject, global::System.ComponentModel.INotifyPropertyChanged {
        
        [global::System.NonSerializedAttribute()]
        private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private global::System.Collections.Generic.List<EVTARA.FIT.FiberChek.UI.SoftwareUpdateService.ClientAppInfo> AppsToUpdateField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool ConstraintVioliationField;

        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool ReinstallAllOrNoneField;

        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string updateVersionField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public global::System.Collections.Generic.List<EVTARA.FIT.FiberChek.UI.SoftwareUpdateService.ClientAppInfo> AppsToUpdate {
            get {
                return this.AppsToUpdateField;
            }
            set {
                if ((object.ReferenceEquals(this.AppsToUpdateField, value) != true)) {
                    this.AppsToUpdateField = value;
                    this.RaisePropertyChanged("AppsToUpdate");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public bool ConstraintVioliation {
            get {
                return this.ConstraintVioliationField;
            }
            set {
                if ((this.ConstraintVioliationField.Equals(value) != true)) {
                    this.ConstraintVioliationField = value;
                    this.RaisePropertyChanged("ConstraintVioliation");
                }
            }
        }
        [global::System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public bool ReinstallAllOrNone
        {
            get
            {
                return this.ReinstallAllOrNoneField;
            }
            set
            {
                if ((this.ReinstallAllOrNoneField.Equals(value) != true))
                {
                    this.ReinstallAllOrNoneField = value;
                    this.RaisePropertyChanged("ReinstallAllOrNone");
                }
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string UpdateVersion
        {
            get
            {
                return this.updateVersionField;
            }
            set
            {
                if ((object.ReferenceEquals(this.updateVersionField, value) != true))
                {
                    this.updateVersionField = value;
                    this.RaisePropertyChanged("UpdateVersion");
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

namespace EVTARA.FIT.FiberChek.UI.SoftwareUpdateService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="SoftwareUpdateService.ISoftwareUpdateService")]
    public interface ISoftwareUpdateService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISoftwareUpdateService/GetUpdateInfo", ReplyAction="http://tempuri.org/ISoftwareUpdateService/GetUpdateInfoResponse")]
        EVTARA.FIT.FiberChek.UI.SoftwareUpdateService.SoftwareUpdateInfo GetUpdateInfo(EVTARA.FIT.FiberChek.UI.SoftwareUpdateService.ClientAppInfo clientAppInfo, EVTARA.FIT.FiberChek.UI.SoftwareUpdateService.MachineInfo clientMachineInfo);
    }
}
