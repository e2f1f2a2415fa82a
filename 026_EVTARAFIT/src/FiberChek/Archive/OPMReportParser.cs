/*
 * Pulls the JSON object from the first line that contains a JsonData tag in a report file and
 * loads its key-value pairs into a property map. Any read or parse error is logged, and the map is
 * returned as filled so far, possibly empty.
 */
using System.Linq;
using System.Xml.Serialization;
using EVTARA.FIT.FiberChek.Archive;
using System.IO;
using System;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SST;

 namespace EVTARA.FIT.FiberChek.Archive 
 {
     public class OPMReportParser
     {
         public IPropertyMap parse(string filePath)
         {
             IPropertyMap pairs = new PropertyMap();
             
             try
             {
                 StreamReader reader = new StreamReader(filePath);
                 string line;
                 while ((line = reader.ReadLine()) != null)
                 {
                     line = line.Trim();
                     if (line.Contains("<JsonData>") )
                     {
                         // Keeps only the text from the first '{' to the last '}' inclusive, so
                         // tags on the same line are dropped, e.g. "<JsonData>{"a":1}</JsonData>"
                         // yields {"a":1}.
                         SSTUtils.ReadJSONString(line.Trim().Substring(line.IndexOf('{'), line.LastIndexOf('}') - line.IndexOf('{') + 1), pairs);
                         break;
                     }
                 }
                 reader.Close();
             }
             catch (Exception ex)
             {
                 FCProCore.Logger.Error("OPMReportParser.parse", ex);
             }
             return pairs;
         }
     }
}
