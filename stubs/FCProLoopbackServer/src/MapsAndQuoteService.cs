// Stand-ins (not the real services) for reverse geocoding and for the StrataSync quote request. The geocoder has
// no map data: the "address" it returns is the position itself written out in degrees and hemispheres.
using System;
using System.Globalization;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FCProLoopbackServer
{
    public class MapsAndQuoteService
    {
        public bool TryHandle(HttpListenerContext ctx, string path)
        {
            if (path == "/maps/" || path == "/maps")
            {
                LoopbackServer.Reply(ctx, 200, "text/plain", "");
                return true;
            }
            if (path == "/maps/api/geocode/json")
            {
                LoopbackServer.Reply(ctx, 200, "application/json", Geocode(ctx.Request.QueryString["latlng"], ctx.Request.QueryString["key"]).ToString());
                return true;
            }
            if (path == "/cmdline" && ctx.Request.QueryString["cmd"] == "request-ss-quote" && ctx.Request.HttpMethod == "POST")
            {
                LoopbackServer.Reply(ctx, 200, "text/plain", Quote(LoopbackServer.ReadBody(ctx.Request)));
                return true;
            }
            return false;
        }

        private static JObject Geocode(string latlng, string key)
        {
            // Any non-empty key passes here, unlike the public geocoding API whose path this
            // copies, which answers REQUEST_DENIED for a key it does not accept.
            if (string.IsNullOrEmpty(key))
                return new JObject { ["status"] = "REQUEST_DENIED", ["error_message"] = "The request is missing an API key.", ["results"] = new JArray() };
            string[] parts = (latlng ?? "").Split(',');
            double lat, lng;
            if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat) ||
                !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lng) || Math.Abs(lat) > 90 || Math.Abs(lng) > 180)
                return new JObject { ["status"] = "INVALID_REQUEST", ["error_message"] = "Invalid latlng parameter.", ["results"] = new JArray() };
            string address = string.Format(CultureInfo.InvariantCulture, "{0:0.0000}\u00b0 {1}, {2:0.0000}\u00b0 {3}",
                Math.Abs(lat), lat >= 0 ? "N" : "S", Math.Abs(lng), lng >= 0 ? "E" : "W");
            return new JObject
            {
                ["status"] = "OK",
                ["results"] = new JArray(new JObject { ["formatted_address"] = address, ["types"] = new JArray("street_address") })
            };
        }

        private static string Quote(string body)
        {
            try
            {
                var quote = JObject.Parse(body);
                foreach (string field in new[] { "Name", "Email", "Company" })
                    if (string.IsNullOrWhiteSpace((string)quote[field]))
                        return "error: " + field + " is required";
                return "success";
            }
            catch (JsonException)
            {
                return "error: the request is not JSON";
            }
        }
    }
}
