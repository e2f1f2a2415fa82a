/*
 * Holds one geocoding result's address, read from the formatted_address JSON field.
 */
using Newtonsoft.Json;

namespace EVTARA.FIT.FiberChek.Application.LocationService
{
    public class AddressInfo
    {
        [JsonProperty("formatted_address")]
        public string Address { get; set; }
    }
}
