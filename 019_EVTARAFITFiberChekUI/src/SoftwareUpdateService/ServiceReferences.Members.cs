// Members of the software update service's data contracts that SoftwareUpdateMgr sends and reads and that the
// generated proxy in ServiceReferences.cs (from another version of the service) lacks.
namespace EVTARA.FIT.FiberChek.UI.SoftwareUpdateService {
    using System;
    using System.Runtime.Serialization;

    public partial class ClientAppInfo {
        [DataMember] public string Name { get; set; }
        [DataMember] public string EditionCode { get; set; }
        [DataMember] public Guid MachineID { get; set; }
        [DataMember] public bool IsInternalMachine { get; set; }
    }

    public partial class MachineInfo {
        [DataMember] public string OS { get; set; }
        [DataMember] public string UserName { get; set; }
        [DataMember] public bool AcceptPreReleaseUpdates { get; set; }
    }

    public partial class SoftwareUpdateInfo {
        [DataMember] public string ResponseCode { get; set; }
        [DataMember] public Version Version { get; set; }
        [DataMember] public string BuildVersionName { get; set; }
        [DataMember] public string CustomDisplayText { get; set; }
        [DataMember] public Uri UpdaterUrl { get; set; }
        [DataMember] public Uri FullInstallerUrl { get; set; }
        [DataMember] public Uri ReleaseNotesUrl { get; set; }
        [DataMember] public string ReleaseNotesLabel { get; set; }
    }
}
