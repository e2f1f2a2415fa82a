/*
 * Holds one analytics hit: a target endpoint, a string parameter map, a UTC timestamp and an
 * internal-machine flag. It can turn the hit into a single-line JSON string through a PropertyMap
 * and rebuild it from that string, which ActivityMonitor does when it reloads hits left from
 * earlier runs.
 */
using EVTARA.FIT.SST;
using System;
using System.Collections.Generic;
using System.Text;

namespace EVTARA.FIT.Analytics
{
	public class ActivityInfo
	{
		public ActivityInfo()
		{
			Endpoint = new Uri("http://www.google-analytics.com/collect");
			Parameters = new Dictionary<string, string>();
			// Captured at construction; GetBacklog compares it with UtcNow to drop hits older than
			// seven days.
			Timestamp = DateTime.Now.ToUniversalTime();
		}

		public Uri Endpoint { get; set; }
		public IDictionary<string, string> Parameters { get; private set; }

		public void SetParam(string parameter, string value)
		{
			Parameters[parameter] = value;
		}

		public DateTime Timestamp { get; set; }
		public bool IsInternalMachine { get; set; }

		public string ToPersistentString()
		{
			var pmap = new PropertyMap();

			pmap.SetString("Endpoint", Endpoint.OriginalString);
			// ToBinary keeps the DateTime Kind, so FromBinary restores a UTC value.
			pmap.SetLong("Timestamp", Timestamp.ToBinary());
			pmap.SetBool("IsInternalMachine", IsInternalMachine);

			var paramPMap = pmap.SetNewPropertyMap("Parameters");

			foreach (var kvp in Parameters)
			{
				paramPMap.SetString(kvp.Key, kvp.Value);
			}

			var sb = new StringBuilder();

			SSTUtils.WriteJSON(pmap, sb, false);

			return sb.ToString();
		}

		public static ActivityInfo FromPersistentString(string value)
		{
			var info = new ActivityInfo();

			var pmap = new PropertyMap();

			SSTUtils.ReadJSONString(value, pmap);

			// A missing or blank endpoint keeps the default set by the constructor.
			if (!String.IsNullOrWhiteSpace(pmap.GetString("Endpoint")))
			{
				info.Endpoint = new Uri(pmap.GetString("Endpoint"));
			}

			info.Timestamp = DateTime.FromBinary(pmap.GetLong("Timestamp"));
			info.IsInternalMachine = pmap.GetBool("IsInternalMachine");

			var paramPMap = pmap.GetPropertyMap("Parameters");

			if (paramPMap != null)
			{
				foreach (var entry in (IEnumerable<PropertyMapEntry>)paramPMap)
				{
					// Non-string entries in the nested map are skipped, not converted.
					if (entry.Type == SSTType.String)
					{
						info.SetParam(entry.Name, (string)entry.Value);
					}
				}
			}

			return info;
		}
	}
}
