/*
 * Mirrors an ItemsControl's item containers as an ordered list of child nodes whose order follows
 * item index. After the first Loaded, it subscribes to the Items collection and rebuilds
 * everything through a Reset. A change is applied only when the container generator reports
 * ContainersGenerated. Until then the change is held in _pendingItemsChangedArgs and replayed from
 * StatusChanged. Each child gets this node as its parent, and because FTreeNodeCommon skips its
 * own add and remove for this parent type, this list is the only record of the children.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Linq;

namespace EVTARA.FIT.FiberChek.UI
{
    public class FTreeNodeItemsControl : FTreeNodeCommon
    {
        private ItemsControl _itemsControl;
        private List<FTreeNode> _children;
        /// <summary>
        /// Loaded can fire more than once, so this flag keeps the collection handler from being
        /// attached twice.
        /// </summary>
        private bool _collectionChangeSubscriped;
        private NotifyCollectionChangedEventArgs _pendingItemsChangedArgs;

        public FTreeNodeItemsControl(ItemsControl control)
            : base(control)
        {
            _itemsControl = control;
            _children = new List<FTreeNode>();
            _itemsControl.ItemContainerGenerator.StatusChanged += itemContainerGenerator_StatusChanged;
            // With virtualization off, every item gets a container, so ContainerFromIndex also
            // finds items that are off screen.
            if (control is ListBox || control is DataGrid)
                VirtualizingStackPanel.SetIsVirtualizing(control, false);
        }

        private void itemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (_pendingItemsChangedArgs != null &&
            _itemsControl.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                // The pending value is cleared before replaying. If GetContainers defers again,
                // the original args are stored unchanged instead of being merged into a Reset.
                var curArgs = _pendingItemsChangedArgs;
                _pendingItemsChangedArgs = null;
                OnItemsChanged(curArgs);
            }
        }

        private void itemsControlItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_itemsControl.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                OnItemsChanged(e);
            else
                DeferOnItemsChanged(e);
        }

        private void DeferOnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            // Two waiting changes cannot be merged by index. For example, an Add at 0 followed by
            // a Remove at 3 becomes one Reset, which rebuilds from the whole Items collection.
            if (_pendingItemsChangedArgs != null)
                _pendingItemsChangedArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
            else
                _pendingItemsChangedArgs = e;
        }

        private void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // Add, Remove and Move share one path. Old items are taken out at
                // OldStartingIndex, and new containers are put in at NewStartingIndex. A Move from
                // 2 to 0 drops the child at 2 and inserts a child at 0.
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Move:
                    if (e.OldItems != null)
                    {
                        int index = e.OldStartingIndex;
                        foreach (object deadItem in e.OldItems)
                        {
                            // Detaching clears the child's Root, restores its path to its own Name
                            // and ends its dynamic path.
                            SetParent(_children[index], null);
                            _children.RemoveAt(index);
                            ++index;
                        }
                    }
                    if (e.NewItems != null)
                    {
                        var containers = GetContainers(e);
                        int index = e.NewStartingIndex;
                        foreach (FrameworkElement container in containers)
                        {
                            _children.Insert(index, GetChildForContainer(container));
                            ++index;
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Each slot from NewStartingIndex keeps its position, but its old node is
                    // detached and replaced by the node for the new container.
                    if (e.NewItems != null)
                    {
                        var containers = GetContainers(e);
                        int index = e.NewStartingIndex;
                        foreach (FrameworkElement container in containers)
                        {
                            FTreeNode child = _children[index];
                            SetParent(child, null);
                            child = GetChildForContainer(container);
                            _children[index] = child;
                            ++index;
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    foreach (FTreeNode child in _children)
                    {
                        SetParent(child, null);
                    }
                    _children.Clear();
                    // For a Reset, GetContainers walks every item in Items from index 0. If one
                    // has no container yet, the list stays empty until the deferred Reset is
                    // replayed.
                    foreach (FrameworkElement container in GetContainers(e))
                    {
                        _children.Add(GetChildForContainer(container));
                    }
                    break;
            }
        }

        /// <summary>
        /// An item that is itself a FrameworkElement is used directly; otherwise the generator's
        /// container at the matching index is used. If any container is missing, the whole change
        /// is deferred and nothing is returned, so the caller inserts nothing.
        /// </summary>
        private IEnumerable<FrameworkElement> GetContainers(NotifyCollectionChangedEventArgs e)
        {
            var containers = new List<FrameworkElement>(1);
            int index = 0;
            IEnumerable items = null;
            if (e.NewItems != null && e.Action != NotifyCollectionChangedAction.Reset)
            {
                index = e.NewStartingIndex;
                items = e.NewItems;
            }
            else
                items = _itemsControl.Items;
            foreach (object item in items)
            {
                var container = item as FrameworkElement;
                if (container == null)
                    container = _itemsControl.ItemContainerGenerator.ContainerFromIndex(index) as FrameworkElement;
                if (container == null)
                {
                    DeferOnItemsChanged(e);
                    return Enumerable.Empty<FrameworkElement>();
                }
                containers.Add(container);
                ++index;
            }
            return containers;
        }

        /// <summary>
        /// An existing peer node is reused. A nested ItemsControl gets this class so that its own
        /// items are tracked too. Setting this node as parent makes the child's Path equal this
        /// Path plus its Name, worked out each time it is read.
        /// </summary>
        private FTreeNode GetChildForContainer(FrameworkElement container)
        {
            FTreeNode child = FTreeProps.GetPeerNode(container);
            if (child == null)
            {
                if (container is ItemsControl)
                    child = new FTreeNodeItemsControl((ItemsControl)container);
                else
                    child = new FTreeNodeCommon(container);
            }
            SetParent(child, this);
            // A container with no name and no binding on NodeName gets a copy of the control's
            // ItemsNodeNameBinding, so its name is worked out on the container itself.
            if (FTreeProps.GetNodeName(container) == null && !BindingOperations.IsDataBound(container, FTreeProps.NodeNameProperty))
            {
                var itemsBinding = BindingOperations.GetBinding(Element, FTreeProps.ItemsNodeNameBindingProperty);
                if (itemsBinding != null)
                    container.SetBinding(FTreeProps.NodeNameProperty, itemsBinding);
            }
            return child;
        }

        public override IEnumerable<FTreeNode> Children
        {
            get
            {
                return _children;
            }
        }

        public override int ChildrenCount
        {
            get { return _children.Count; }
        }

        /// <summary>
        /// This throws for an index out of range, unlike the FTreeNodeCommon version, which returns
        /// null.
        /// </summary>
        public override FTreeNode GetChild(int index)
        {
            return _children[index];
        }

        /// <summary>
        /// Names may repeat here, and the first match in index order is returned.
        /// </summary>
        public override FTreeNode GetChild(string name)
        {
            return _children.FirstOrDefault(c => c.Name == name);
        }

        protected override void OnElementLoaded()
        {
            // The base runs first so that Root and Parent are resolved before the children are
            // rebuilt.
            base.OnElementLoaded();
            if (!_collectionChangeSubscriped)
            {
                _collectionChangeSubscriped = true;
                ((INotifyCollectionChanged)_itemsControl.Items).CollectionChanged += itemsControlItems_CollectionChanged;
                OnItemsChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
    }
}
