/*
 * Extension methods for reading generator meta-properties, which are attributes in the GenNS
 * namespace. An element's meta-property key is the attribute GenNS+key on the element itself; an
 * attribute's is the attribute GenNS+"attrName.key" on its parent element. The XObject overloads
 * dispatch on the runtime type, and Ignore turns the Ignore meta-property into a Boolean.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace XmlObjectMapping.CodeGen
{
    /// <summary>
    /// As non-standard extensions
    /// </summary>
    internal static class InternalUtils
    {
        public static readonly XNamespace GenNS = "XmlObjectMapping";

        public static String MetaProperty(this XAttribute attribute, String key)
        {
            // For attribute Title and key PropName this reads the parent's GenNS attribute
            // "Title.PropName", so the attribute must belong to an element.
            var metaPropName = GenNS + (attribute.Name.LocalName + "." + key);
            return attribute.Parent.GetAttributeValue(metaPropName);
        }

        public static String MetaProperty(this XElement element, String key)
        {
            var metaPropName = GenNS + key;
            return element.GetAttributeValue(metaPropName);
        }

        public static String MetaProperty(this XObject xobject, String key)
        {
            // Only XAttribute and XElement are handled; any other XObject throws
            // ArgumentException.
            if (xobject is XAttribute)
            {
                return ((XAttribute)xobject).MetaProperty(key);
            }
            else if (xobject is XElement)
            {
                return ((XElement)xobject).MetaProperty(key);
            }
            throw new ArgumentException("Wrong type");
        }

        public static String MetaProperty(this XObject xobject, String key, String defaultValue)
        {
            String retVal = xobject.MetaProperty(key);
            if (retVal == null)
            {
                // The default replaces only a missing value; an empty string is returned as is.
                retVal = defaultValue;
            }

            return retVal;
        }

        public static XName Name(this XObject xobject)
        {
            if (xobject is XAttribute)
            {
                return ((XAttribute)xobject).Name;
            }
            else if (xobject is XElement)
            {
                return ((XElement)xobject).Name;
            }
            throw new ArgumentException("Wrong type");
        }

        public static Boolean Ignore(this XObject xobject)
        {
            Boolean ret = false;
            // Boolean.TryParse yields false for unparsable text, so anything but true/True means
            // not ignored.
            Boolean.TryParse(xobject.MetaProperty("Ignore", "false"), out ret);
            return ret;
        }

        /// <summary>
        /// Serializes the element through a StringWriter and returns the text.
        /// </summary>
        public static String OuterXml(this XElement e)
        {
            StringWriter writer = new StringWriter();
            e.Save(writer);
            return writer.ToString();
        }
    }
}
