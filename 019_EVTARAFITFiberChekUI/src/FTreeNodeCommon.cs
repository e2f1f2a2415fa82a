using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections;
using EVTARA.FIT.DotNetCommons.WPFUtils;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Node for a single control; children are keyed by Name, so two children with the same Name
    /// cannot both be added (Dictionary.Add throws on a duplicate key).
    /// </summary>
    public class FTreeNodeCommon : FTreeNode
    {
        private IDictionary<string, FTreeNode> _children;
        /// <summary>
        /// When set, Path is rebuilt from the parent on every read, so an item's path follows its
        /// parent's current path.
        /// </summary>
        protected bool _dynamicPath; // true when in ItemsControl

        public FTreeNodeCommon(FrameworkElement element)
            : base(element)
        {
            _children = new Dictionary<string, FTreeNode>();
            Path = Name;
        }

        /// <summary>
        /// A dynamic path always reads the parent's current path, e.g. "Main.Results" plus "Row1"
        /// gives "Main.Results.Row1"; otherwise the path saved at attach time is returned.
        /// </summary>
        public override string Path
        {
            get
            {
                if (_dynamicPath && Parent != null)
                    return Parent.Path + "." + Name;
                return _path;
            }
            protected set { _path = value; }
        }

        public override IEnumerable<FTreeNode> Children
        {
            get { return _children.Values; }
        }

        public override int ChildrenCount
        {
            get { return _children.Count; }
        }

        /// <summary>
        /// Walks the dictionary values in enumeration order, which is not guaranteed to be
        /// insertion order; returns null for an index out of range, including a negative one.
        /// </summary>
        public override FTreeNode GetChild(int index)
        {
            int i = 0;
            foreach (FTreeNode child in _children.Values)
            {
                if (i == index)
                    return child;
                ++i;
            }
            return null;
        }

        public override FTreeNode GetChild(string name)
        {
            if (_children.ContainsKey(name))
                return _children[name];
            return null;
        }

        protected override void AddChild(FTreeNode child)
        {
            // Throws if a child with the same Name is already present.
            _children.Add(child.Name, child);
        }

        protected override void RemoveChild(FTreeNode child)
        {
            // Removes by the current Name; if the Name changed after the add, the entry under the
            // old key stays.
            _children.Remove(child.Name);
        }

        /// <summary>
        /// A ContextMenu lives in its own popup tree, so the walk jumps to its PlacementTarget to
        /// reach the control that owns it.
        /// </summary>
        protected virtual DependencyObject GetVisualParent(DependencyObject dpo)
        {
            if (dpo is ContextMenu)
                return ((ContextMenu) dpo).PlacementTarget;
            return VisualTreeHelper.GetParent(dpo);
        }
        protected virtual IEnumerable<DependencyObject> GetVisualAncestors(DependencyObject dpo)
        {
            for (DependencyObject parent = GetVisualParent(dpo); parent != null; parent = GetVisualParent(parent))
                yield return parent;
        }

        /// <summary>
        /// Windows are marked as roots here because the visual-tree walk upward would not lead from
        /// a window to any other node.
        /// </summary>
        protected override void OnElementLoaded()
        {
            if (Element is Window) // workaround for visual tree
                FTreeProps.SetIsRootNode(Element, true);

            // if we are a root node, add to task, set Root
            if (FTreeProps.GetIsRootNode(Element))
            {
                Root = this;
                if (!FunctionalTree.RootNodes.Contains(this))
                    FunctionalTree.RootNodes.Add(this);
            }

            // if we do not have a parent node, find the nearest peer ancestor
            if (Parent == null)
            {
                // The nearest ancestor that has a node name becomes the parent; ancestors without
                // a name are skipped.
                FrameworkElement ancestor = GetVisualAncestors(Element).FirstOrDefault(el => FTreeProps.GetNodeName(el) != null) as FrameworkElement;
                if (ancestor != null)
                {
                    FTreeNode parent = FTreeProps.GetPeerNode(ancestor);
                    Parent = parent;
                }
            }
        }

        /// <summary>
        /// Children of an items control are detached by that control's collection handling, so
        /// unloading leaves that link in place.
        /// </summary>
        protected override void OnElementUnloaded()
        {
            // parent may be FTreeItemsControl during it's Items.CollectionChanged, which removes a child on Items.Remove - nah, no need
            if (!(Parent is FTreeNodeItemsControl))
            {
                Parent = null;
            }
        }

        /// <summary>
        /// Root and Path are taken from the parent here, so a parent attached before its own parent
        /// leaves stale values in its children.
        /// </summary>
        protected override void OnParentAttached()
        {
            // note if parent is ItemsControl, ItemsControl will handle the add as a special case, otherwise we have to handle it here
            if (!(_parent is FTreeNodeItemsControl))
                FTreeNode.AddChild(_parent, this);

            // Root = base case root, or inherit Root from our new parent
            Root = _parent.Root;

            // setup path to be dynamic if ItemsControl (paths may change per collection events
            if (_parent is FTreeNodeItemsControl)
                _dynamicPath = true;
            else
                Path = _parent.Path + "." + Name; // static path
        }

        /// <summary>
        /// Resets to a standalone state: no root, path equal to Name, static path.
        /// </summary>
        protected override void OnParentDetached(FTreeNode oldParent)
        {
            if (!(oldParent is FTreeNodeItemsControl))
                FTreeNode.RemoveChild(oldParent, this);
            Root = null;
            Path = Name;
            _dynamicPath = false;
        }

        #region Workarounds

        // to workaround problems with ComboBox where we don't have items loaded until the item containers are generated
        // WPF internal contract has us waiting until Loaded or OnApplyVisualTemplate, but the items are still not generated
        // at that time ....... so we have to wait until first clicked
        protected override void WireUpEvents()
        {
            // Click logging listens to both press and release; ClickMode decides which one logs,
            // so each click is written once.
            if (IsClickableElement)
            {
                Element.PreviewMouseLeftButtonDown += element_PreviewMouseLeftButtonDown;
                Element.PreviewMouseLeftButtonUp += element_PreviewMouseLeftButtonUp;
            }
            
            if (Element is Window)
            {
                ((Window)Element).Loaded += window_Loaded;
                ((Window)Element).Closed += window_Closed;
            }

            if (Element is ComboBox)
            {
                Element.PreviewMouseLeftButtonUp += comboBox_PreviewMouseLeftButtonUp;
            }
            if (Element is ToggleButton)
            {
                ((ToggleButton) Element).Checked += element_Checked;
                ((ToggleButton) Element).Unchecked += element_Unchecked;
            }
            if (Element is TextBox)
            {
                ((TextBox)Element).GotKeyboardFocus += textBox_GotKeyboardFocus;
                ((TextBox)Element).PreviewLostKeyboardFocus += textBox_PreviewLostKeyboardFocus;
            }
            // A PoppableTextBox gets its own focus handlers, which share _initialText with the
            // TextBox handlers.
            if (Element is EVTARA.FIT.DotNetCommons.WPFUtils.PoppableTextBox)
            {
                Element.GotKeyboardFocus += poppableTextBox_GotKeyboardFocus;
                Element.PreviewLostKeyboardFocus += poppableTextBox_PreviewLostKeyboardFocus;
            }
            // Only nullable double and nullable int up-down controls report value changes; other
            // value types log nothing.
            if (Element is Xceed.Wpf.Toolkit.Primitives.InputBase)
            {
                if (Element is Xceed.Wpf.Toolkit.Primitives.UpDownBase<double?>)
                    ((Xceed.Wpf.Toolkit.Primitives.UpDownBase<double?>)Element).ValueChanged += (o, e) => OnElementValueChanged(e.OldValue, e.NewValue);
                else if (Element is Xceed.Wpf.Toolkit.Primitives.UpDownBase<int?>)
                    ((Xceed.Wpf.Toolkit.Primitives.UpDownBase<int?>)Element).ValueChanged += (o, e) => OnElementValueChanged(e.OldValue, e.NewValue);
            }
            if (Element is NumericTextBox2)
            {
                ((NumericTextBox2)Element).ValueChanged += (o, e) => OnElementValueChanged(e.OldValue, e.NewValue);
            }
            if (Element is Expander)
            {
                ((Expander) Element).Expanded += expander_Expanded;
                ((Expander) Element).Collapsed += expander_Collapsed;
            }

            // A slider logs a single change per drag, comparing the value at mouse-down with the
            // value at mouse-up rather than logging each step.
            if (Element is Slider)
            {
                ((Slider) Element).PreviewMouseLeftButtonDown += (o, e) => _initialValue = ((Slider)Element).Value;
                ((Slider) Element).PreviewMouseLeftButtonUp += (o, e) =>
                {
                    if (_initialValue is double && ((Slider)Element).Value != (double)_initialValue)
                        OnElementValueChanged(_initialValue, ((Slider)Element).Value);
                };
            }
        }

        private void comboBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only combo boxes with a selection command log the chosen item here; OnElementClicked
            // skips their items so the click is not logged twice.
            if (((ComboBox)sender).GetSelectionChangeCommand() == null)
                return; // ignore if no command assigned

            DependencyObject dpoOriginalSource = e.OriginalSource as DependencyObject;
            if (dpoOriginalSource == null)
                return;

            // BETTER, we want to log what the ComboBoxItem that was selected has the node name!
            var cbi = dpoOriginalSource as ComboBoxItem;
            // The click usually lands on an element inside the item's template, so the walk goes
            // up to the enclosing ComboBoxItem.
            if (cbi == null)
                cbi = dpoOriginalSource.VisualAncestors().OfType<ComboBoxItem>().FirstOrDefault();
            if (cbi != null)
            {
                var cbiNode = FTreeProps.GetPeerNode(cbi);
                if (cbiNode != null)
                {
                    Logger.Info("Clicked {0}", cbiNode.Path);
                }
            }
        }

        private void element_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ClickMode == ClickMode.Press)
                OnElementClicked();
        }

        private void element_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ClickMode == ClickMode.Release)
                OnElementClicked();
        }

        /// <summary>
        /// Press or release, matching when the control itself acts on the click.
        /// </summary>
        protected virtual ClickMode ClickMode
        {
            get
            {
                if (Element is ButtonBase)
                    return (Element as ButtonBase).ClickMode;
                else if (Element is ListBoxItem && !(Element is ComboBoxItem))
                    return ClickMode.Press; // ListBoxItem/DataGridRow will handle press, and presumably handle 'release' wrongly (somehow they normally do anyway)
                return ClickMode.Release;
            }
        }


        protected virtual bool IsClickableElement
        {
            get 
            {
                // An explicit IsClickable setting overrides the type rules below.
                bool? clickable = FTreeProps.GetIsClickable(Element);
                if (clickable != null)
                    return clickable.Value;
                // Toggle buttons are logged through Checked and Unchecked instead, so clicks on
                // them are not also logged.
                if (Element is ToggleButton)
                    return false;
                if (Element is ButtonBase)
                    return true;
                if (Element is MenuItem)
                    return true;
                if (Element is ListBoxItem)
                    return true;
                if (Element is DataGridRow)
                    return true;
                return false;
            }
        }


        /// <summary>
        /// Writes one "Clicked" entry with the node path, unless one of the checks below applies.
        /// </summary>
        protected virtual void OnElementClicked()
        {
            // global "disconnect" buttons can get clicked before tree is built, so ignore all button clicks until Root is present
            if (Element is Button && Root == null)
                return;

            // skip top-level menus
            if (Element is MenuItem && ((MenuItem)Element).Role == MenuItemRole.TopLevelHeader)
                return;

            // skip comboboxes with commands, which get handled in comboBox_PreviewMouseLeftButtonUp
            if (Element is ComboBoxItem && Parent != null && Parent.Element is ComboBox && ((ComboBox)Parent.Element).GetSelectionChangeCommand() != null)
                return;


            Logger.Info( "Clicked {0}", Path);
        }

        private void element_Checked(object sender, RoutedEventArgs e)
        {
            // global "disconnect" buttons can get clicked before tree is built, so ignore all button clicks until Root is present
            if (Element is ButtonBase && Root == null)
                return;

            // ignore if not truely Checked
            if (!(Element.IsKeyboardFocused || Element.IsKeyboardFocusWithin))
                return;

            Logger.Info("Checked {0}", Path);
        }

        private void element_Unchecked(object sender, RoutedEventArgs e)
        {
            // global "disconnect" buttons can get clicked before tree is built, so ignore all button clicks until Root is present
            if (Element is ButtonBase && Root == null)
                return;

            // Ingore radiobutton unchecks
            if (Element is System.Windows.Controls.RadioButton)
                return;

            // ignore if not truely Checked
            if (!(Element.IsKeyboardFocused || Element.IsKeyboardFocusWithin))
                return;

            Logger.Info("Unchecked {0}", Path);
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            // Ensure window Path in its finals state as the peer/root node for all the children
            Path = Name;

            Logger.Info("Opened {0}", Path);
        }

        private void window_Closed(object sender, EventArgs e)
        {
            Logger.Info("Closed {0}", Path);
            // Closing removes the window from the root list; it is added again when it next loads.
            FunctionalTree.RootNodes.Remove(this);
        }

        private void textBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _initialText = ((TextBox)Element).Text;
        }

        /// <summary>
        /// Logs only when the text on leaving differs from the text on entering, so typing followed
        /// by undoing it logs nothing.
        /// </summary>
        private void textBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            string newText = ((TextBox) Element).Text;
            if (newText != _initialText)
            {
                Logger.Info("{0} Text changed from \"{1}\" to \"{2}\"", Path, _initialText, newText);
            }
        }


        private void poppableTextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            string newText = ((EVTARA.FIT.DotNetCommons.WPFUtils.PoppableTextBox)Element).Text;
            if (newText != _initialText)
            {
                Logger.Info("{0} Text changed from \"{1}\" to \"{2}\"", Path, _initialText, newText);
            }
        }
        private void poppableTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _initialText = ((EVTARA.FIT.DotNetCommons.WPFUtils.PoppableTextBox)Element).Text;
        }

        private string _initialText;
        private object _initialValue;

        /// <summary>
        /// Only user edits are logged: the element must be loaded and focused, so changes from code
        /// or bindings are dropped.
        /// </summary>
        private void OnElementValueChanged(object oldValue, object newValue)
        {
            if (Element.IsLoaded && (Element.IsKeyboardFocused || Element.IsKeyboardFocusWithin))
            {
                Logger.Info("{0} Value changed from {1} to {2}", Path, oldValue, newValue);
            }
        }

        private void expander_Expanded(object sender, RoutedEventArgs e)
        {
            Logger.Info("Expanded {0}", Path);

            // we set a BEGININVOKE because otherwise the IsExpanded binding hasn't been set yet!
            Element.Dispatcher.BeginInvoke((Action)RetryBuildTree, DispatcherPriority.Background);
        }

        private void expander_Collapsed(object sender, RoutedEventArgs e)
        {
            Logger.Info("Collapsed {0}", Path);
        }




        /// <summary>
        /// Gives a parent to nodes inside this element that loaded before any named ancestor
        /// existed.
        /// </summary>
        protected void RetryBuildTree()
        {
            var parentlessNodes = from el in Element.VisualChildren()
                                  let n = EVTARA.FIT.FiberChek.UI.FTreeProps.GetPeerNode(el)
                                  where n != null && n.Parent == null
                                  select n;
            // ToList takes a snapshot because SetParent changes the collections that the query is
            // still reading.
            foreach (var n1 in parentlessNodes.ToList()) // detach from Element, since we are in foreach (Element.ListBoxItem) loop and it causes InvalidOpException
            {
                // if we do not have a parent node, find the nearest peer ancestor
                FrameworkElement ancestor = GetVisualAncestors(n1.Element).FirstOrDefault(el => FTreeProps.GetNodeName(el) != null) as FrameworkElement;
                if (ancestor != null)
                {
                    FTreeNode parent = FTreeProps.GetPeerNode(ancestor);
                    FTreeNode.SetParent(n1, parent);
                }
            }
        }
        #endregion Workarounds
    }
}
