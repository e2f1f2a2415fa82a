/*
 * XLinq helpers for reading attributes with a default and for finding or creating children and
 * attributes. The adapters use them when binding to a parent element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace XmlObjectMapping
{
    public static class ExtensionMethods
    {
        public static string GetAttributeValue(this XElement e, XName n)
        {
            return GetAttributeValue(e, n, null);
        }

        /// <summary>
        /// Returns defaultValue only when the attribute is absent. A present but empty attribute
        /// gives an empty string.
        /// </summary>
        public static string GetAttributeValue(this XElement e, XName n, string defaultValue)
        {
            if (e.Attribute(n) != null)
            {
                return e.Attribute(n).Value ?? string.Empty;
            }
            return defaultValue;
        }

        /// <summary>
        /// Finds the first child with that name or appends a new empty one, so a read can change
        /// parent.
        /// </summary>
        public static XElement GetOrCreateElement(this XElement parent, XName name)
        {
            XElement e = parent.Element(name);
            if (e == null)
            {
                e = new XElement(name);
                parent.Add(e);
            }
            return e;
        }

        public static XAttribute GetOrCreateAttribute(this XElement element, XName name)
        {
            XAttribute a = element.Attribute(name);
            if (a == null)
            {
                // Created with an empty value, which StringSourceAdapterBase reads as default(T).
                a = new XAttribute(name, string.Empty);
                element.Add(a);
            }
            return a;
        }

        public static void RemoveElements(this XElement parent)
        {
            // ToList takes a snapshot, so removing children does not disturb the enumeration. Only
            // child elements are removed; attributes and text stay.
            foreach (XElement e in parent.Elements().ToList())
            {
                e.Remove();
            }
        }
    }
}
