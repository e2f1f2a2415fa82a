/*
 * Maps each child element to a T item built with new T() and FromXElement, and keeps the items in
 * a list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace XmlObjectMapping.Old
{
	public class XOMListLeafNode<T> : XOMNode  where T : IXOMObject, new()
	{
		private List<T> _list;

		public XOMListLeafNode(XElement xelement, XOMNode parent)
			: base(xelement, parent)
		{
			_list = new List<T>();
			foreach (XElement xchild in xelement.Elements())
			{
				T item = new T();
				item.FromXElement(xchild);
				_list.Add(item);
			}
		}

		protected IList<T> Items
		{
			get { return _list; }
		}

		public override void SyncToXml()
		{
			// The list of children is copied before removal; every item's ToXElement is then added
			// back in list order.
			foreach (XElement xchild in _xelement.Elements().ToList())
				xchild.Remove();
			foreach (T item in _list)
				_xelement.Add(item.ToXElement());
		}
	}
}
