/*
 * Base of every JSON model here. JSON members that match no property are kept in ExtraData and
 * written back out, so reading and then writing an object keeps them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVTARA.FIT.Zalronex
{
    public class JsonObject
    {
        [JsonExtensionData]
        private JObject _extraData;

        [JsonIgnore]
        public JObject ExtraData
        {
            get
            {
                if (_extraData == null)
                {
                    _extraData = new JObject();
                }
                return _extraData;
            }
        }
    }
}
