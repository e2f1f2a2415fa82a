/*
 * Top-level geocoding reply: the raw results array, status string and optional error message,
 * filled by Json.NET.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVTARA.FIT.FiberChek.Application.LocationService
{
	public class MapApiResponseBody
	{
		public JArray Results { get; set; }
		
		[JsonProperty("status")]
		public string Status { get; set; }
		
		[JsonProperty("error_message")]
		public string ErrorMessage { get; set; }
	}
}
