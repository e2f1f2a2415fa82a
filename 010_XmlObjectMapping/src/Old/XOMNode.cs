/*
 * Mirrors an XElement as a tree of nodes keyed by each child element's full name; construction
 * builds the whole subtree, and SyncToXml walks it depth-first.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace XmlObjectMapping.Old
{
    public class XOMNode
	{
		#region Construction
		protected XOMNode()
		{
			_children = new Dictionary<String, XOMNode>();
		}

		public XOMNode(XElement xelement, XOMNode parent)
			: this()
		{
			_xelement = xelement;
			_parent = parent;
			// BuildTree is virtual and runs inside the base constructor, so a derived override
			// runs before the derived constructor body.
			BuildTree();
		}

		protected virtual void BuildTree()
		{
			_children.Clear();
			if (_xelement != null)
			foreach (XElement xchild in _xelement.Elements())
				_children[xchild.Name.ToString()] = CreateChild(xchild);
		}

		protected virtual XOMNode CreateChild(XElement xchild)
		{
			return new XOMNode(xchild, this);
		}
		#endregion

		#region Sync and Change Notification (optional)
		public virtual void SyncToXml()
		{
			foreach (XOMNode child in _children.Values)
				child.SyncToXml();
		}
		#endregion

		protected XElement _xelement;
		protected IDictionary<String, XOMNode> _children;
		protected XOMNode _parent;

		public string Name
		{
			get
			{
				if (_xelement == null)
					return null;
				return _xelement.Name.LocalName;
			}
		}
	}
}
