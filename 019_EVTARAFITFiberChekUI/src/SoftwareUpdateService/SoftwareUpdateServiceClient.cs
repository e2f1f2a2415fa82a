namespace EVTARA.FIT.FiberChek.UI.SoftwareUpdateService
{
    /// <summary>
    /// The WCF client of the software update service; its endpoints ("RELEASE") are configured in App.config.
    /// </summary>
    public partial class SoftwareUpdateServiceClient : System.ServiceModel.ClientBase<ISoftwareUpdateService>, ISoftwareUpdateService
    {
        public SoftwareUpdateServiceClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        public SoftwareUpdateInfo GetUpdateInfo(ClientAppInfo clientAppInfo, MachineInfo clientMachineInfo)
        {
            return Channel.GetUpdateInfo(clientAppInfo, clientMachineInfo);
        }
    }
}
