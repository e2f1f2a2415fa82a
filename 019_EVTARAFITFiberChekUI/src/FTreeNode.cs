/*
 * Links a WPF FrameworkElement to a node in a named tree of UI elements; subclasses decide how
 * children are stored and how parent changes are handled. The constructor stores this node as the
 * element's peer node through FTreeProps and routes the element's Loaded and Unloaded events to
 * virtual hooks. Changing Parent calls the detach hook for the old parent and then the attach hook
 * for the new one. Name comes from the node name set through FTreeProps, or else from the
 * element's header, content or DataContext.
 */
using System.Collections.Generic;
using EVTARA.FIT.DotNetCommons;
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.UI
{
    public abstract class FTreeNode
    {
        protected FTreeNode _parent;
        protected string _path;
        internal static readonly ILogger Logger = LoggingService.GetLogger("UserActions");

        /// <summary>
        /// WireUpEvents runs inside this constructor, so a subclass override runs before that
        /// subclass's own constructor body has set its fields.
        /// </summary>
        public FTreeNode(FrameworkElement element)
        {
            Element = element;
            FTreeProps.SetPeerNode(element, this);
            Element.Loaded += (o, e) => OnElementLoaded();
            Element.Unloaded += (o, e) => OnElementUnloaded();
            WireUpEvents();
        }

        public FrameworkElement Element { get; protected set; }

        public virtual string Name
        {
            get { return FTreeProps.GetNodeName(Element) ?? GetFallbackName(); }
        }

        public virtual string Path
        {
            get { return _path; }
            protected set { _path = value; }
        }

        public abstract IEnumerable<FTreeNode> Children { get; }
        public abstract int ChildrenCount { get; }
        public abstract FTreeNode GetChild(int index);
        public abstract FTreeNode GetChild(string name);

        public FTreeNode Root { get; protected set; }

        public FTreeNode Parent
        {
            get { return _parent; }
            // Hooks run only on a real change. OnParentDetached receives the old parent while
            // _parent still holds it, and OnParentAttached runs after _parent is set, so it can
            // read the new parent.
            protected set
            {
                if (_parent != value)
                {
                    if (_parent != null)
                        OnParentDetached(_parent);
                    _parent = value;
                    if (_parent != null)
                        OnParentAttached();
                }
            }
        }

        /// <summary>
        /// HeaderedContentControl derives from ContentControl, so it must be tested before the
        /// ContentControl branch or its Content would be used instead of its Header. When every
        /// candidate gives null, the element's ToString is the name.
        /// </summary>
        protected virtual string GetFallbackName()
        {
            string header = null;
            if (Element is HeaderedItemsControl)
                header = MiscUtils.TryToString(((HeaderedItemsControl) Element).Header);
            else if (Element is HeaderedContentControl)
                header = MiscUtils.TryToString(((HeaderedContentControl) Element).Header);
            else if (Element is ContentControl)
            {
                header = MiscUtils.TryToString(((ContentControl) Element).Content);
                if (header == null)
                    header = MiscUtils.TryToString(Element.DataContext);
            }
            if (header == null)
                header = Element.ToString();
            return header;
        }

        protected virtual void OnElementLoaded()
        {
        }

        protected virtual void OnElementUnloaded()
        {
        }

        /// <summary>
        /// C# does not let a subclass call protected members through a reference of base type
        /// FTreeNode, so these static helpers let subclasses set another node's Parent or change
        /// its children.
        /// </summary>
        protected static void SetParent(FTreeNode child, FTreeNode parent)
        {
            child.Parent = parent;
        }

        protected static void AddChild(FTreeNode parent, FTreeNode child)
        {
            parent.AddChild(child);
        }

        protected static void RemoveChild(FTreeNode parent, FTreeNode child)
        {
            parent.RemoveChild(child);
        }

        protected abstract void AddChild(FTreeNode child);
        protected abstract void RemoveChild(FTreeNode child);

        protected abstract void OnParentAttached();
        protected abstract void OnParentDetached(FTreeNode oldParent);
        protected abstract void WireUpEvents();
    }
}
