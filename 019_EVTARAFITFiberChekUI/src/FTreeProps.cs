using System.Windows;
using System.Windows.Data;
using EVTARA.FIT.DotNetCommons.WPFUtils;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Defines attached properties that tag UI elements for the functional tree. NodeName is the
    /// only property with a change callback: setting it hands the element to FunctionalTree, which
    /// builds a tree node for it. The others are plain storage. PeerNode holds the node built for
    /// an element, and FunctionalTree checks it so that it does not build a second one.
    /// </summary>
    public class FTreeProps
    {
        #region  NodeName (string)

        /// <summary>
        /// Default is null; the callback runs whenever the value changes, including the first set
        /// in XAML.
        /// </summary>
        public static readonly DependencyProperty NodeNameProperty = DependencyProperty.RegisterAttached(
            "NodeName",
            typeof(string),
            typeof(FTreeProps),
            new FrameworkPropertyMetadata(default(string), OnNodeNameChanged));

        public static string GetNodeName(DependencyObject d)
        {
            return (string)d.GetValue(NodeNameProperty);
        }

        public static void SetNodeName(DependencyObject d, string value)
        {
            d.SetValue(NodeNameProperty, value);
        }
        #endregion

        private static void OnNodeNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // In the designer no tree nodes are built, so design-time XAML creates none.
            if (DesignerSupport.IsInDesignMode)
            {
                return;
            }

            FunctionalTree.OnNodeNameChanged(d, e);
        }

        #region  IsRootNode (bool)

        /// <summary>
        /// Defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsRootNodeProperty = DependencyProperty.RegisterAttached(
            "IsRootNode",
            typeof(bool),
            typeof(FTreeProps),
            new FrameworkPropertyMetadata(default(bool)));

        public static bool GetIsRootNode(DependencyObject d)
        {
            return (bool)d.GetValue(IsRootNodeProperty);
        }

        public static void SetIsRootNode(DependencyObject d, bool value)
        {
            d.SetValue(IsRootNodeProperty, value);
        }
        #endregion

        #region  PeerNode (FTreeNode)

        /// <summary>
        /// FunctionalTree builds a node only for elements where this is still null.
        /// </summary>
        public static readonly DependencyProperty PeerNodeProperty = DependencyProperty.RegisterAttached(
            "PeerNode",
            typeof(FTreeNode),
            typeof(FTreeProps),
            new FrameworkPropertyMetadata(default(FTreeNode)));

        public static FTreeNode GetPeerNode(DependencyObject d)
        {
            return (FTreeNode)d.GetValue(PeerNodeProperty);
        }

        public static void SetPeerNode(DependencyObject d, FTreeNode value)
        {
            d.SetValue(PeerNodeProperty, value);
        }
        #endregion

        #region  ItemsNodeNameBinding (Binding)

        public static readonly DependencyProperty ItemsNodeNameBindingProperty = DependencyProperty.RegisterAttached(
            "ItemsNodeNameBinding",
            typeof(BindingBase),
            typeof(FTreeProps),
            new FrameworkPropertyMetadata(default(BindingBase)));

        public static BindingBase GetItemsNodeNameBinding(DependencyObject d)
        {
            return (BindingBase)d.GetValue(ItemsNodeNameBindingProperty);
        }

        public static void SetItemsNodeNameBinding(DependencyObject d, BindingBase value)
        {
            d.SetValue(ItemsNodeNameBindingProperty, value);
        }
        #endregion

        #region  IsClickable (bool?)

        /// <summary>
        /// Nullable so that null, meaning not set, is distinct from an explicit false.
        /// </summary>
        public static readonly DependencyProperty IsClickableProperty = DependencyProperty.RegisterAttached(
            "IsClickable",
            typeof(bool?),
            typeof(FTreeProps),
            new FrameworkPropertyMetadata(default(bool?)));

        public static bool? GetIsClickable(DependencyObject d)
        {
            return (bool?)d.GetValue(IsClickableProperty);
        }

        public static void SetIsClickable(DependencyObject d, bool? value)
        {
            d.SetValue(IsClickableProperty, value);
        }
        #endregion
    }
}
