namespace EVTARA.FIT.FiberChek.Diagnostics.ErrorReportService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ErrorReportServiceClient : System.ServiceModel.ClientBase<EVTARA.FIT.FiberChek.Diagnostics.ErrorReportService.IErrorReportService>, EVTARA.FIT.FiberChek.Diagnostics.ErrorReportService.IErrorReportService {
        
        public ErrorReportServiceClient() {
        }
        
        public ErrorReportServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ErrorReportServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ErrorReportServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ErrorReportServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public EVTARA.FIT.FiberChek.Diagnostics.ErrorReportService.ErrorReportResponse ReportError(EVTARA.FIT.FiberChek.Diagnostics.ErrorReportService.ErrorReportInfo reportInfo) {
            return base.Channel.ReportError(reportInfo);
        }
        
        public void OnUploadCompleted(string uploadCompletedToken) {
            base.Channel.OnUploadCompleted(uploadCompletedToken);
        }
    }
}
