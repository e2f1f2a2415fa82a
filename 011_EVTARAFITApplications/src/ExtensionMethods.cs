/*
 * Prism region helpers that add or activate a view even before its target region exists, plus a
 * visual-tree walk that collects region names. When the region manager already has the named
 * region, TryAddToRegion adds the view and optionally activates it at once. Otherwise it leaves an
 * AddToRegionHelper subscribed to the manager's region collection. The helper completes the add
 * when a region with that name appears, then unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using EVTARA.FIT.Logging;
using System.Windows;
using System.Windows.Media;
using System.Collections.Specialized;
using System.Windows.Markup; 
using Microsoft.Practices.Prism.Regions;
using EVTARA.FIT.DotNetCommons; 
using EVTARA.FIT.Applications;
using System.Collections;

namespace EVTARA.FIT.Applications
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Returns the string, or an empty string in place of null.
        /// </summary>
        public static string NotNull(string s)
        {
            return s ?? string.Empty;
        }

        /// <summary>
        /// The Contains check keeps a view that is already in the region from being added twice;
        /// activation still happens in that case.
        /// </summary>
        public static void TryAddToRegion(this IRegionManager regionManager, string regionName, object view, bool activateInRegion)
        {
            IRegion region = null;
            if (regionManager.Regions.ContainsRegionWithName(regionName))
            {
                region = regionManager.Regions[regionName];
            }
            if (region != null)
            {
                if (!region.Views.Contains(view))
                {
                    region.Add(view);
                }
                if (activateInRegion)
                {
                    region.Activate(view);
                }
            }
            else
            {
                // The helper is not stored anywhere; the region collection's CollectionChanged
                // subscription keeps it reachable until a matching region arrives.
                new AddToRegionHelper(regionManager, regionName, view, activateInRegion);
            }            
        }

        public static void TryAddToRegion(this IRegionManager regionManager, string regionName, object view)
        {
            TryAddToRegion(regionManager, regionName, view, false);
        }

        public static void TryActivateAndAddToRegion(this IRegionManager regionManager, string regionName, object view)
        {
            TryAddToRegion(regionManager, regionName, view, true);
        }

        public static void Activate(this IRegion region, object view, bool addToRegionIfNecessary)
        { 
            // When addToRegionIfNecessary is false, the view is passed to Activate whether or not
            // the region holds it.
            if (addToRegionIfNecessary && !region.Views.Contains(view))
                region.Add(view);
            region.Activate(view);            
        }

        public static void TryDeactivate(this IRegion region, object view)
        {
            // Does nothing for a view the region does not hold.
            if (region.Views.Contains(view))
                region.Deactivate(view);
        }

        public static IEnumerable<string> GetContainedRegionNames(this DependencyObject dpo)
        {
            var result = new List<string>();
            GetContainedRegionNamesHelper(dpo, result);
            return result;
        }

        /// <summary>
        /// Pre-order depth-first walk: a node's own region name is listed before its descendants'
        /// names. Nodes without a name are skipped but their children are still searched, and a
        /// null node ends that branch.
        /// </summary>
        static private void GetContainedRegionNamesHelper(DependencyObject dpo, List<string> names)
        {
            if (dpo == null)
                return;
            var name = RegionManager.GetRegionName(dpo);
            if (!string.IsNullOrEmpty(name))
            {
                names.Add(name);
            }
            int countChildren = VisualTreeHelper.GetChildrenCount(dpo);
            for (int i = 0; i < countChildren; i++)
            {
                GetContainedRegionNamesHelper(VisualTreeHelper.GetChild(dpo, i), names);
            }
        }

        private class AddToRegionHelper
        {
            public AddToRegionHelper(IRegionManager regionMgr, string regionName, object view, bool activateInRegion)
            {
                _regionName = regionName;
                _view = view;
                _activateInRegion = activateInRegion;
                regionMgr.Regions.CollectionChanged += new NotifyCollectionChangedEventHandler(Regions_CollectionChanged);
            }

            /// <summary>
            /// Runs on any change to the region collection and searches the whole collection by
            /// name, so the first change after the named region exists completes the work.
            /// Unsubscribing and clearing _view make the add happen only once.
            /// </summary>
            private void Regions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                var region = (sender as IRegionCollection).FirstOrDefault(r => r.Name == _regionName);
                if (region != null)
                {
                    if (!region.Views.Contains(_view))
                    {
                        region.Add(_view);
                    }
                    if (_activateInRegion)
                    {
                        region.Activate(_view);
                    }
                    (sender as IRegionCollection).CollectionChanged -= new NotifyCollectionChangedEventHandler(Regions_CollectionChanged);
                    _view = null;
                }
            }

            private string _regionName;
            private object _view;
            private bool _activateInRegion;
        }
    }
}
