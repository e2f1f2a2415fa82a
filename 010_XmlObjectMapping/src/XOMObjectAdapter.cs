/*
 * Adapter that holds an IXOMObject and hands all XML work to it, so an object-typed member can sit
 * in a parent's _properties beside plain-value adapters. It never constructs T. Reads load into
 * the current value and do nothing when there is none.
 */
namespace XmlObjectMapping
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;

    public class XOMObjectAdapter<T> : XOMAdapterBase<T> where T : IXOMObject
    {
        /// <summary>
        /// The source name defaults to T's short name.
        /// </summary>
        public XOMObjectAdapter() : this(typeof(T).Name) { }

        public XOMObjectAdapter(XName xsourceName)
        {
            this.XSourceName = xsourceName;
        }

        public XOMObjectAdapter(T value)
            : this()
        {
            this._value = value;
        }

        /// <summary>
        /// Stores value directly, bypassing the setter, so no element is swapped.
        /// </summary>
        public XOMObjectAdapter(XName xsourceName, T value)
        {
            this.XSourceName = xsourceName;
            this._value = value;
        }

        public override T Value
        {
            get
            {
                return this._value;
            }
            // When the current object is already in a tree, the tree follows the change. Null
            // removes the old element, and a new object with its own element takes the old one's
            // place. A new object without an element leaves the old element where it is.
            set
            {
                if (this._value != null && this._value.XSource != null)
                {
                    if (value == null)
                    {
                        this._value.XSource.Remove();
                    }
                    else if(value.XSource != null)
                    {
                        this._value.XSource.ReplaceWith(value.XSource);
                    }
                }
                this._value = value;
            }
        }
        public override void UpdateXSource()
        {
            if (this._value != null)
            {
                this._value.UpdateXSource();
            }
        }

        public override XObject ToXObject()
        {
            if (this._value != null)
            {
                return this._value.ToXElement();
            }
            // Null when no object is held.
            return null;
        }

        public override void FromParentXElement(XElement parent)
        {
            if (this._value != null)
            {
                this._value.FromXElement(parent.GetOrCreateElement(this.XSourceName));
            }
        }

        public override void FromXObject(XObject xobject)
        {
            if (!(xobject is XElement))
            {
                throw new System.ArgumentException("Wrong argument type. Expected XElement");
            }
            if (this._value != null)
            {
                this._value.FromXElement(xobject as XElement);
            }
        }
    }
}
