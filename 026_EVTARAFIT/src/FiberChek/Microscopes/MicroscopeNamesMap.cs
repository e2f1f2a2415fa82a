/*
 * Holds pairs of camera name and microscope type name as a list that XmlSerializer can write, with
 * each pair stored as CameraName and MicroscopeTypeName attributes, and converts that list to and
 * from a dictionary. The constructor creates the list, so AddEntry and SetDictionary work on a
 * fresh object.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    [Serializable]
    public class MicroscopeNamesMap
    {
        public MicroscopeNamesMap()
        {
            Entries = new List<Entry>();
        }

        [XmlArray]
        public List<Entry> Entries { get; set; }

        public void AddEntry(string key, string value)
        {
            Entries.Add(new Entry(key, value));
        }

        public IDictionary<string, string> GetDictionary()
        {
            IDictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach (Entry entry in Entries)
            {
                // Uses indexer assignment rather than Add, so a repeated key does not throw; the
                // last entry with that key wins.
                dictionary[entry.Key] = entry.Value;
            }
            return dictionary;
        }

        public void SetDictionary(IDictionary<string, string> dict)
        {
            Entries.Clear();
            foreach (string key in dict.Keys)
            {
                Entries.Add(new Entry(key, dict[key]));
            }
        }

        [Serializable]
        public class Entry
        {
            public Entry()
            {
            }

            public Entry(string key, string value)
            {
                Key = key;
                Value = value;
            }

            [XmlAttribute("CameraName")]
            public string Key { get; set; }

            [XmlAttribute("MicroscopeTypeName")]
            public string Value { get; set; }
        }
    }
}
