/*
 * Builds a tree node for each element that receives a NodeName, choosing an items-control node
 * type for ItemsControl and a common type otherwise. It can also log a tree depth-first with
 * indentation. RootNodes is a shared static list, and Disabled switches node creation off
 * globally.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace EVTARA.FIT.FiberChek.UI
{
    public class FunctionalTree
    {
        private static IList<FTreeNode> _RootNodes = new List<FTreeNode>();

        public static IList<FTreeNode> RootNodes
        {
            get { return _RootNodes; }
        }

        internal static void OnNodeNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (Disabled)
            {
                return;
            }

            FrameworkElement fe = d as FrameworkElement;
            // Elements that are not FrameworkElements are ignored, and so are elements that
            // already have a peer node.
            if (fe != null && FTreeProps.GetPeerNode(fe) == null)
            {
                if (fe is ItemsControl)
                {
                    // The constructed node is not stored here; the constructor's result is
                    // discarded.
                    new FTreeNodeItemsControl((ItemsControl)fe);
                }
                else
                {
                    new FTreeNodeCommon(fe);
                }
            }
        }

        public static void PrintTree(FTreeNode rootNode)
        {
            PrintTree(rootNode, 0);
        }

        /// <summary>
        /// Indents two spaces per level, so a node at level 2 logs as four spaces then "Name :
        /// Path", followed by its children at level 3.
        /// </summary>
        private static void PrintTree(FTreeNode curNode, int level)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < level; i++)
            {
                sb.Append("  ");
            }
            sb.Append(curNode.Name + " : " + curNode.Path);
            App.Logger.Info(sb);
            foreach (var childNode in curNode.Children)
            {
                PrintTree(childNode, level + 1);
            }
        }

        public static bool Disabled
        {
            get;
            set;
        }
    }
}
