namespace EVTARA.FIT.FiberChek.Diagnostics.ErrorReportService
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The service's ErrorType enum data contract. ErrorReportInfo only holds it; no caller names a value, so
    /// none is declared here.
    /// </summary>
    [DataContractAttribute(Name = "ErrorType", Namespace = "http://schemas.datacontract.org/2004/07/EVTARA.FIT.Web")]
    public enum ErrorType
    {
    }
}
