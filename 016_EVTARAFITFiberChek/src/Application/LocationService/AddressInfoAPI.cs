/*
 * Sends reverse-geocoding requests through one shared static RestClient and wraps each reply in a
 * MapRestResponse. GetAddress resets the client's base URL before every call, so
 * ValidateServerConnection sends its HEAD request to whichever base URL the last GetAddress set,
 * or to BaseUrl before any call.
 */
using System;
using RestSharp;
using RestSharp.Authenticators;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Application.LocationService
{
    public static class AddressInfoAPI
    {
        public const string BaseUrl = "https://maps.googleapis.com/maps/";
        public const string BaseUrlChina = "https://ditu.google.cn/maps/";
        public const string ApiKey = "YOUR_MAPS_API_KEY";

        private static RestClient _Client;

        static AddressInfoAPI()
        {
            _Client = new RestClient(BaseUrl);
        }

        public static IRestResponse ValidateServerConnection(int timeout = 0)
        {
            RestRequest request = new RestRequest(Method.HEAD);
            // A timeout of zero or less keeps the request's default timeout.
            if(timeout > 0)
                request.Timeout = timeout;

            return _Client.Execute(request);
        }

		public static MapRestResponse<AddressResponse> GetAddress(string latlng, bool useChinaServer = false, int timeout = 0)
        {
			RestRequest request = new RestRequest(Method.GET);
			request.AddHeader("Content-Type", "application/json");
			if(timeout > 0)
				request.Timeout = timeout;

			// A non-null GeocodeServiceBaseUrl setting overrides both servers and ignores
			// useChinaServer.
			string baseUrl = FCProEnvironment.GetString("GeocodeServiceBaseUrl") ?? (useChinaServer ? BaseUrlChina : BaseUrl);
			_Client.BaseUrl = new Uri(baseUrl);

			request.Resource = "api/geocode/json";
			request.AddParameter("key", ApiKey);
			// Restricts results to street addresses, so a location with no street address can come
			// back with an empty results list.
			request.AddParameter("result_type", "street_address");
			// latlng is expected as "lat,lng"; LocationService formats it with the invariant
			// culture so the decimal separator is always a dot.
			request.AddQueryParameter("latlng", latlng);

			var response = _Client.Execute(request);

            return (new MapRestResponse<AddressResponse>(response));
        }

        #region private class MimeTypes
        private static class MimeTypes
        {
            public const string Text = "text/plain";
            public const string Html = "text/html";
            public const string Pdf = "application/pdf";
            public const string Json = "application/json";
            public const string Multipart = "multipart/form-data";
            public const string Binary = "application/octet-stream";
            public const string Png = "image/png";
            public const string Csv = "text/csv";
            public const string Xml = "text/xml";
        }
        #endregion private class MimeTypes
    }
}
