/*
 * Extracts the span from the first '{' to the last '}' of the given text and loads it as JSON into
 * a new property map, returning an empty map when no such span qualifies.
 */
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.SST;
using System;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public class CDataParser
    {
        public static IPropertyMap parse(String cData)
        {
            IPropertyMap metadataMap = new SST.PropertyMap();
            if ((cData != null) && (!String.IsNullOrWhiteSpace(cData)) && (cData.IndexOf('{') > 0) && (cData.LastIndexOf('}') > cData.IndexOf('{')))
            {
                String jsonString = cData.Substring(cData.IndexOf('{'), cData.LastIndexOf('}') - cData.IndexOf('{') + 1);
                Console.WriteLine("CDataParser.parse: json = " + jsonString);
                SSTUtils.ReadJSONString(jsonString, metadataMap);
            }
            return metadataMap;
        }

    }
}
