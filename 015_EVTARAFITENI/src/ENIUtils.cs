/*
 * Static helpers split comma- and semicolon-delimited device text into a header and its data, into
 * fields, or into key/value maps. They also read key/value pairs from a file of alternating lines,
 * build a storage name from a stored measurement, and create a shared log4net logger on first
 * access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.DotNetCommons;
using log4net;

using Microsoft.VisualBasic;
using Microsoft.VisualBasic.FileIO;

namespace EVTARA.FIT.ENI
{
  public static class ENIUtils
  {
    private static ILog _Logger;
    internal static ILog Logger
    {
      get
      {
        if (_Logger == null)
        {
          _Logger = LogManager.GetLogger("ENIGlobalLogger");
        }
        return ENIUtils._Logger;
      }
    }

      public static List<string> ParseHeaderAndData(this string data)
      {
          List<string> results = new List<string>();
          // Splits at the first comma only: "HDR,a,b" gives ["HDR", "a,b"], and text with no comma
          // gives a single element.
          string[] hunks = data.Split(new char[] { ','}, 2);
          results.AddRange(hunks);
          return results;
      }

      public static List<string> ParseFields(this string data)
      {
          return ParseFields(data, new string[] {","});
      }

      public static List<string> ParseFields(this string data, string[] delimiters)
      {
          List<string> results = new List<string>();
          try
          {
              // Only the first line is read. Quoted fields may contain delimiters, fields are
              // trimmed, and empty fields are dropped, so a, "b,c",,d yields [a, b,c, d]. Any
              // exception during parsing returns an empty list.
              TextFieldParser parser = new TextFieldParser(new System.IO.StringReader(data));

              parser.Delimiters = delimiters;

              parser.HasFieldsEnclosedInQuotes = true;
              parser.TrimWhiteSpace = true;

              string[] sResult = parser.ReadFields();
              if (sResult != null)
              {
                  foreach (string s in sResult)
                  {
                      if (s.Length > 0)
                          results.Add(s);
                  }
              }
          }
          catch (Exception)
          {
          }
          return results;
      }


      public static IDictionary<string, string> ParseKeyValuePairs(string data)
      {
          // Each ';' field is split at its first comma. A field without a comma maps to itself,
          // because LastOrDefault then returns the key, so "a,1;b" gives a→"1" and b→"b". A
          // repeated key throws from Dictionary.Add.
          List<string> sKeyValuePairs = data.ParseFields(new string[] {";"});
          Dictionary<string, string> keyValue = new Dictionary<string, string>();
          foreach (string s in sKeyValuePairs)
          {
              string[] keyVal = s.Split(new char[] { ',' }, 2);
              keyValue.Add(keyVal[0], keyVal.LastOrDefault());
          }

          return keyValue;
      }

      public static IDictionary<string, string> ParseKeyValuePairsFile(string filePath)
      {
          Dictionary<string, string> keyValue = new Dictionary<string, string>();
          string[] lines = System.IO.File.ReadAllLines(filePath);
          int loopCnt = lines.Length / 2 * 2;
          for (int l = 0; l < loopCnt; l=l+2)
          {
              keyValue.Add(lines[l], lines[l + 1]);
          }
          if (lines.Length % 2 != 0)
          {
              keyValue.Add(lines[lines.Length-1], "");
          }
          return keyValue;
      }

      // Get a storage name from a stored measurement
      public static StorageName GetStorageName(this StoredMeasurement measurement)
      {
          return new StorageName(measurement.ProjectName, measurement.FiberID, measurement.InternalID);
      }
  }
}
