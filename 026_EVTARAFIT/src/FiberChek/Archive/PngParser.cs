/*
 * Reads a PNG file's "JSONData" text tag and loads its JSON into a new property map. If the tag is
 * blank, the map is returned empty. Failures are logged, not thrown.
 */
using EVTARA.FIT.FiberChek.Graphix;
using System;
using EVTARA.FIT.SST;

namespace EVTARA.FIT.FiberChek.Archive
{
    public class PngParser
    {
        public IPropertyMap parse(string filePath)
        {
            IPropertyMap properties = new PropertyMap();
            try
            {
                PngImageBase image = new PngImageBase();
                image.Load(filePath);

                string jJsonData = image.GetTextTag("JSONData");
                if (!string.IsNullOrWhiteSpace(jJsonData))
                {
                    SSTUtils.ReadJSONString(jJsonData, properties);
                }
            }
            catch(Exception ex)
            {
                // Because the exception is swallowed, a missing file, a bad tag or bad JSON all
                // return the map as it stands. That is either empty or holds whatever was added
                // before the failure.
                FCProCore.Logger.Error("PngParser.parse", ex);
            }

            return properties;
        }
    }
}
