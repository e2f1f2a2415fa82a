/*
 * Reads software version entries from a property list into objects that read their values from the
 * wrapped property map on demand. ParseList skips null entries, so an index in the result may not
 * match the source list. SWVersion gives 0.0 when the value is missing or unparsable, and GetUrl
 * gives null for anything that is not an absolute URI.
 */
namespace EVTARA.FIT.FiberChek.UI.SoftwareUpdate
{
    using System;
    using System.Collections.Generic;
    using SST = EVTARA.FIT.SST;
    
    using EVTARA.FIT.Logging;
    using EVTARA.FIT.Applications;
    
    class SoftwareVersionInfo
    {
        private SST.IPropertyMap _data = null;

        public static IList<SoftwareVersionInfo> ParseList(SST.IPropertyList list)
        {
            var versionInfoList = new List<SoftwareVersionInfo>();

            for(int i=0; i < list.Count; i++)
            {
                var map = list.GetPropertyMap(i);
                
                if (map != null)
                {
                    var info = new SoftwareVersionInfo(map);
                    versionInfoList.Add(info);
                }
            }

            return versionInfoList;
        }

        public SoftwareVersionInfo(SST.IPropertyMap data)
        {
            _data = data;
        }

        public Version SWVersion 
        {  
            get 
            {
                // A Version built with no arguments is 0.0, which sorts below any real version;
                // the string is parsed again on every read.
                Version ver = new Version();
                Version parsed;
                if (Version.TryParse(_data.GetString("SWVersion"), out parsed))
                {
                    ver = parsed;
                }
                return ver;
            }
        }

        public string Edition 
        {   
            get
            {
                return _data.GetString("Edition");
            }
        }

        public Uri GetUrl(string key)
        {
            Uri uri;
            if (Uri.TryCreate(_data.GetString(key), UriKind.Absolute, out uri))
            {
                return uri;
            }

            return null;
        }

        public SST.IPropertyMap Data
        {
            get { return _data; }
        }
    } 
}
