/*
 * Contact details and preferences for a quote request. Through IDataErrorInfo, a binding can ask
 * for error text about one property or about the whole object.
 */
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public interface IQuoteRequestModel : IDataErrorInfo
    {
        string Name { get; set; }        
        string Email { get; set; }
        string Phone { get; set; }
        string Company { get; set; }
        string SalesRep { get; set; }

        bool AllowContact { get; set; }

        bool ContactByEmail { get; set; }
        bool ContactByPhone { get; set; }

        bool ShouldValidate { get; set; }

    }
}
