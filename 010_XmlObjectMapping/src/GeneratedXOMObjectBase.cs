/*
 * Base for objects whose members are adapters held in _properties; it maps the object to one
 * element whose children and attributes come from those adapters. The first ToXElement with no
 * bound element builds a new element and adds each property's node in list order. After that,
 * ToXElement only asks each property to write its value. FromXElement binds the object to an
 * existing element and has each property bind to its own child or attribute, creating missing
 * ones. Subclasses fill _properties and set XSourceName.
 */
namespace XmlObjectMapping
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using System.Xml.XPath;

    public abstract class GeneratedXOMObjectBase : IXOMObject
    {
        public GeneratedXOMObjectBase()
        {
            this._properties = new List<IXOMObjectBase>();
        }

        public virtual XElement ToXElement()
        {
            // Only a first call on an object not read from XML builds the tree. Adding the
            // property nodes again would duplicate them.
            if (this.XSource == null)
            {
                this.XSource = new XElement(this.XSourceName);
                foreach (IXOMObjectBase o in this._properties)
                {
                    this.XSource.Add(o.ToXObject());
                }
            }
            // On later calls this is the only step, and it writes each property's current value
            // into its existing node.
            this.UpdateXSource();
            return this.XSource;
        }

        public virtual void FromXElement(XElement e)
        {
            // Binding before the loop means a later ToXElement updates e in place instead of
            // building a new element.
            this.XSource = e;
            foreach (IXOMObjectBase o in this._properties)
            {
                o.FromParentXElement(e);
            }
        }

        public virtual XElement XSource { get; protected set; }
        public virtual XName XSourceName { get; protected set; }


        protected IList<IXOMObjectBase> _properties;

        #region IXOMObjectBase Members

        public virtual void UpdateXSource()
        {
            foreach (IXOMObjectBase o in this._properties)
            {
                o.UpdateXSource();
            }
        }

        public XObject ToXObject()
        {
            return this.ToXElement();
        }

        public void FromParentXElement(XElement parent)
        {
            this.FromXElement(parent.GetOrCreateElement(this.XSourceName));
        }

        public void FromXObject(XObject xobject)
        {
            if (!(xobject is XElement))
            {
                throw new System.ArgumentException("Wrong argument type. Expected XElement.");
            }
            this.FromXElement(xobject as XElement);
        }

        #endregion
    }
}
