/*
 * Shows the quote-request model to the user and returns a bool result.
 */
namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public interface IQuoteRequestView
    {
        bool Show(IQuoteRequestModel model);
    }
}
