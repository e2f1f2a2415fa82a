/*
 * Offers null-tolerant reads from string dictionaries and XML attributes, plus a few string
 * shortcuts. The Set methods write values with ToString, and the Get methods parse them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace EVTARA.FIT.FiberChek.Diagnostics
{
	public static class ExtensionMethods
	{
		public static bool EqualsIgnoreCase(this string s1, string s2)
		{
			return string.Equals(s1, s2, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// GetString, GetBool and GetLong return null when the dictionary is null or the key is
		/// absent. GetBool and GetLong also return null when the stored text does not parse.
		/// </summary>
		public static string GetString(this IDictionary<string, string> dict, string key)
		{
			if (dict == null || !dict.ContainsKey(key))
			{
				return null;
			}
			return dict[key];
		}

		public static bool? GetBool(this IDictionary<string, string> dict, string key)
		{
			if (dict == null || !dict.ContainsKey(key))
			{
				return null;
			}
			bool outValue;
			if (bool.TryParse(dict[key], out outValue))
			{
				return outValue;
			}
			return null;
		}

		public static long? GetLong(this IDictionary<string, string> dict, string key)
		{
			if (dict == null || !dict.ContainsKey(key))
			{
				return null;
			}
			long outValue;
			if (long.TryParse(dict[key], out outValue))
			{
				return outValue;
			}
			return null;
		}

		/// <summary>
		/// These overwrite any existing value for the key. Unlike the getters, they throw on a null
		/// dictionary.
		/// </summary>
		public static void SetString(this IDictionary<string, string> dict, string key, string value)
		{
			dict[key] = value;
		}

		public static void SetBool(this IDictionary<string, string> dict, string key, bool value)
		{
			// bool.ToString writes "True"/"False", which GetBool reads back because bool.TryParse
			// ignores case.
			dict[key] = value.ToString();
		}

		public static void SetLong(this IDictionary<string, string> dict, string key, long value)
		{
			dict[key] = value.ToString();
		}

		public static string GetAttributeValue(this XElement e, XName n)
		{
			return GetAttributeValue(e, n, null);
		}

		public static string GetAttributeValue(this XElement e, XName n, string defaultValue)
		{
			XAttribute attr = e.Attribute(n);
			if (attr != null)
			{
				return attr.Value;
			}
			return defaultValue;
		}

		public static string GetAttributeValue(this XElement e, XName n, bool ignoreCase)
		{
			return GetAttributeValue(e, n, null, ignoreCase);
		}

		/// <summary>
		/// With ignoreCase, the first attribute whose namespace matches exactly and whose local
		/// name matches without regard to case is chosen. Without it, the lookup is exact.
		/// </summary>
		public static string GetAttributeValue(this XElement e, XName n, string defaultValue, bool ignoreCase)
		{
			if (ignoreCase)
			{
				XAttribute attr = e.Attributes().Where((XAttribute a) => a.Name.EqualsIgnoreCase(n)).FirstOrDefault();
				if (attr != null)
				{
					return attr.Value;
				}
				return defaultValue;
			}
			return GetAttributeValue(e, n, defaultValue);
		}

		public static bool EqualsIgnoreCase(this XName n, XName other)
		{
			return n.Namespace == other.Namespace && n.LocalName.Equals(other.LocalName, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// A missing key gives default(V), e.g. 0 for int, so it cannot be told apart from a stored
		/// default. A null dictionary is not checked.
		/// </summary>
		public static V Get<K, V>(this IDictionary<K, V> dictionary, K key)
		{
			if (dictionary.ContainsKey(key))
			{
				return dictionary[key];
			}
			return default(V);
		}

		public static bool IsNullOrEmpty(this string s)
		{
			return string.IsNullOrEmpty(s);
		}

		public static bool IsNullOrWhiteSpace(this string s)
		{
			return string.IsNullOrWhiteSpace(s);
		}
	}
}
