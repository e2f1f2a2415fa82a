namespace EVTARA.FIT.FiberChek.Diagnostics.ErrorReportService {
    using System.ServiceModel;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ErrorReportService.IErrorReportService")]
    public interface IErrorReportService
    {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IErrorReportService/ReportError", ReplyAction="http://tempuri.org/IErrorReportService/ReportErrorResponse")]
        EVTARA.FIT.FiberChek.Diagnostics.ErrorReportService.ErrorReportResponse ReportError(EVTARA.FIT.FiberChek.Diagnostics.ErrorReportService.ErrorReportInfo reportInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IErrorReportService/OnUploadCompleted", ReplyAction="http://tempuri.org/IErrorReportService/OnUploadCompletedResponse")]
        void OnUploadCompleted(string uploadCompletedToken);
    }
}
