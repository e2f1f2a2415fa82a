namespace EVTARA.FIT.FiberChek.Diagnostics.ErrorReportService
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The service's MachineInfo data contract (the same contract that 019's SoftwareUpdateService.MachineInfo
    /// carries). ErrorReportInfo only holds it and nothing in this program reads or sets a member of it, so it has
    /// no data members of its own; members the service sends are kept in ExtensionData.
    /// </summary>
    [DataContractAttribute(Name = "MachineInfo", Namespace = "http://schemas.datacontract.org/2004/07/EVTARA.FIT.Web")]
    [System.SerializableAttribute()]
    public class MachineInfo : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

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
    }
}
