/*
 * Derives property metadata from an XML attribute or element: source name, property name, declared
 * type, accessors and backing-field name. The type comes from the Type meta-property, else
 * ClassName, else String; the parenthesized generic shorthand such as IList(Foo) is rewritten to
 * IList<Foo> and the element type is extracted for the field type. Subclasses supply accessor
 * parsing, the adapter type and the code fragments that ClassGen writes.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace XmlObjectMapping.CodeGen
{
    abstract class PropertyGenBase
    {
        /// <summary>
        /// Leaves every property unset, including Usings.
        /// </summary>
        public PropertyGenBase()
        {
        }

        public PropertyGenBase(XObject xobject)
        {
            _xobject = xobject;
            this.XSourceName = _xobject.Name().LocalName;
            // PropName defaults to the XML local name, so attribute Title yields property Title.
            this.PropertyName = _xobject.MetaProperty("PropName", this.XSourceName);
            this.PropertyType = _xobject.MetaProperty("Type");
            String childTypeName = string.Empty;
            if (this.PropertyType == null)
            {
                // Use the shortcut form: 
                // PropertyType = {Old Class Shortcut Form} or String
                this.PropertyType = _xobject.MetaProperty("ClassName", "String");
            }
            
            // "IList(Foo)" becomes "IList<Foo>" and the child is Substring(6, 10 - 7), which is
            // "Foo".
            if (this.PropertyType.StartsWith("IList("))
            {
                Regex re = new Regex(@"IList\(.+\)");
                var ms = re.Matches(this.PropertyType);
                this.PropertyType = this.PropertyType.Replace('(', '<').Replace(')', '>');

                if (ms.Count > 0)
                {
                    // The regex needs at least one character between the parentheses, so "IList()"
                    // leaves childTypeName empty.
                    childTypeName = this.PropertyType.Substring(6, this.PropertyType.Length - 7);
                }
            }
            else if (this.PropertyType.StartsWith("IDictionary("))
            {
                Regex re = new Regex(@"IDictionary\(.+\)");
                var ms = re.Matches(this.PropertyType);
                this.PropertyType = this.PropertyType.Replace('(', '<').Replace(')', '>');

                if (ms.Count > 0)
                {
                    // "IDictionary(String,Foo)" becomes "IDictionary<String,Foo>" (length 23) and
                    // Substring(12, 10) gives "String,Foo".
                    childTypeName = this.PropertyType.Substring(12, this.PropertyType.Length - 13);
                }
            }
            else
            {
                Regex re = new Regex(@"\(.+\)");
                var ms = re.Matches(this.PropertyType);
                // "ObservableCollection(Foo)" gives child "Foo" and type
                // "ObservableCollection<Foo>"; the greedy match spans from the first "(" to the
                // last ")".
                if (ms.Count == 1)
                {
                    childTypeName = ms[0].Value.Substring(1, ms[0].Length - 2);
                    this.PropertyType = this.PropertyType.Replace('(', '<').Replace(')', '>');
                }
                else
                {
                    // A plain type such as Int32 is its own child type.
                    childTypeName = this.PropertyType;
                }
            }

            this.Modifier = _xobject.MetaProperty("PropModifier", "public");

            String propAccessString = _xobject.MetaProperty("Accessors", "");
            // Accessors is lowercased before the subclass parses it.
            ParseAccessorsString(propAccessString.ToLowerInvariant());

            //
            // if this is a collection property, then remove set regardless.
            //
            if (this.PropertyType.StartsWith("IList") || this.PropertyType.StartsWith("IDictionary")
                || this.PropertyType.Contains("Collection"))
            {
                // IList, IDictionary and any type containing "Collection" lose their setter
                // whatever Accessors says.
                this.HasSet = this.HasPublicSet = false;
                _isCollectionProperty = true;
            }

            // 
            // After parse Accessors, HasPublicGet and HasPublicSet is updated to reflect
            // the default or assigned values in property meta information. This also
            // reflects code generation behavior: property Get and Set is marked as public
            // only if HasPublicGet and HasPublicSet is true.
            // 

            // Fully expanded "Type"
            if (UseAdapter())
            {
                // The field wraps the child type in the adapter generic; an adapter A with
                // "String,Foo" gives "A<String,Foo>".
                String adapterType = DetermineAdapterType();
                _fieldTypeString = String.Format("{0}<{1}>", adapterType, childTypeName);
            }
            else
            {
                _fieldTypeString = this.PropertyType;
            }

            // The backing field is an underscore plus the property name with its first letter
            // lowercased: Title gives "_title", X gives "_x".
            _fieldName = "_" + this.PropertyName.Substring(0, 1).ToLowerInvariant();
            if (this.PropertyName.Length > 1)
            {
                _fieldName += this.PropertyName.Substring(1, this.PropertyName.Length - 1);
            }

            // Starts empty for subclasses to fill.
            this.Usings = new List<String>();
        }

        public List<String> Usings { get; protected set; }

        protected XObject _xobject;
        public virtual String XSourceName { get; protected set; }
        public virtual String PropertyName { get; set; }
        public virtual String PropertyType { get; protected set; }
        public virtual String Modifier { get; set; }
        public virtual Boolean HasGet { get; protected set; }
        public virtual Boolean HasSet { get; protected set; }
        public virtual String GetModifier { get; set; }
        public virtual String SetModifier { get; set; }
        // may not be backed by members
        public virtual Boolean HasPublicGet { get; protected set; }
        public virtual Boolean HasPublicSet { get; protected set; }

        /// <summary>
        /// Declared type of the backing field, either the adapter-wrapped child type or
        /// PropertyType.
        /// </summary>
        protected String _fieldTypeString;
        protected String _fieldName;
        /// <summary>
        /// Set for the collection types named above, whose setters are removed.
        /// </summary>
        protected Boolean _isCollectionProperty;

        protected virtual Boolean UseAdapter()
        {
            // Adapter wrapping is on unless a subclass overrides this.
            return true;
        }

        protected abstract void ParseAccessorsString(String s);

        protected abstract String DetermineAdapterType();

        public abstract String GetMemberFieldDeclaration();

        public abstract IList<String> GetConstructorStatements();

        public abstract IList<String> GetGetStatements();

        public abstract IList<String> GetSetStatements();
    }
}
