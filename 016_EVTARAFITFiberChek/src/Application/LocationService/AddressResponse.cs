/*
 * Geocoding result that also maps an _id JSON field to Id.
 */
using Newtonsoft.Json;

namespace EVTARA.FIT.FiberChek.Application.LocationService
{
    public class AddressResponse : AddressInfo
    {
        [JsonProperty(PropertyName = "_id")]
        public long Id { get; set; }
    }
}
