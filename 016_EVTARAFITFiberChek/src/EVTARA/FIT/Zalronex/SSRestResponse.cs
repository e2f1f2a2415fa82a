using System.Net;
using RestSharp;

namespace EVTARA.FIT.Zalronex
{
    /// <summary>
    /// Outcome of a StrataSync REST call: the HTTP status, the transport status and the body.
    /// </summary>
    public class SSRestResponse
    {
        public HttpStatusCode StatusCode { get; set; }

        public ResponseStatus ResponseStatus { get; set; }

        public string Content { get; set; }
    }

    /// <summary>
    /// A response whose body is one <typeparamref name="T"/>; SingleResult is null when the call
    /// failed or the server found nothing.
    /// </summary>
    public class SSRestResponse<T> : SSRestResponse where T : class
    {
        public T SingleResult { get; set; }
    }
}
