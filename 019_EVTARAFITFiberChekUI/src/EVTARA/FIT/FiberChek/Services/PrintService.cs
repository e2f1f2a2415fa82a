/*
 * Keeps the application's print settings and helps code act on Prism regions that may not exist
 * yet. PrintService loads a PrintTicket once from a base64 string in the UI settings and hands out
 * copies of it. It also accepts a replacement and writes it back as base64 only when
 * SyncToUISettings is called. RegionFinder watches a region manager until a named region appears,
 * then raises RegionFound. FindRegion returns an existing region at once, or parks a finder in a
 * static dictionary with a weak reference to the callback and calls that callback when the finder
 * reports the region.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Printing;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application;
using MC = System.Collections.Generic;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Logging;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Print = System.Windows.Controls.PrintDialog;
using System.Windows.Controls;

namespace EVTARA.FIT.FiberChek.Services
{
    public class PrintService
    {
        /// <summary>
        /// Unity injects the logger registered under the name ExceptionLogger.
        /// </summary>
        public PrintService(IFCProUISettings settings, [Dependency("ExceptionLogger")] ILogger exceptionLogger)
        {
            _uiSettings = settings;
            Logger = exceptionLogger;
        }

        private IFCProUISettings _uiSettings;

        /// <summary>
        /// Cached ticket, null until the first read or after PutPrintSettings stores null.
        /// </summary>
        private PrintTicket _printTicket;

        private ILogger Logger;

        public PrintTicket GetPrintSettings()
        {
            // A missing or empty stored string falls back to a new landscape ticket, and so does
            // an unreadable one after being logged. After this block the cache is never null.
            if (_printTicket == null)
            {
                try
                {
                    string base64 = _uiSettings.PrintSettings;
                    if (!base64.IsNullOrEmpty())
                    {
                        _printTicket = new PrintTicket(MiscUtils.Base64ToStream(base64));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.ToString());
                }
                if (_printTicket == null)
                {
                    _printTicket = new PrintTicket();
                    _printTicket.PageOrientation = PageOrientation.Landscape;
                }
            }
            // Callers get a clone, so editing the returned ticket leaves the cache unchanged until
            // they pass it to PutPrintSettings.
            return _printTicket.Clone();
        }

        public void PutPrintSettings(PrintTicket printTicket)
        {
            // Stored as given, and nothing is persisted until SyncToUISettings. Passing null makes
            // the next GetPrintSettings reload from the UI settings.
            _printTicket = printTicket;
        }

        public void SyncToUISettings()
        {
            if (_printTicket != null)
            {
                string base64 = null;
                try
                {
                    MemoryStream ms = new MemoryStream();
                    _printTicket.SaveTo(ms);
                    base64 = ms.StreamToBase64();
                    // An empty result leaves the previously stored string in place; errors are
                    // only logged.
                    if (!base64.IsNullOrEmpty())
                    {
                        _uiSettings.PrintSettings = base64;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.ToString());
                }
            }
        }


    }


    public class RegionFinder
    {
        IRegionManager _regionMgr;

        IRegion _region;

        string _regionName;

        public RegionFinder(IRegionManager regionMgr, string regionName)
        {
            _regionMgr = regionMgr;
            _regionName = regionName;
            // Subscribing before the first check means a region added later still triggers
            // TryFindRegion.
            _regionMgr.Regions.CollectionChanged += regions_CollectionChanged;
            TryFindRegion();
        }

        void TryFindRegion()
        {
            // Once the region is found, the handler is removed, so collection changes raise
            // RegionFound at most once. If the region already exists while the constructor runs,
            // the event fires before anyone can subscribe.
            if (_regionMgr.Regions.ContainsRegionWithName(_regionName))
            {
                _region = _regionMgr.Regions[_regionName];
                _regionMgr.Regions.CollectionChanged -= regions_CollectionChanged;
                if (RegionFound != null)
                {
                    RegionFound(this, EventArgs.Empty);
                }
            }
        }

        void regions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            TryFindRegion();
        }

        public event EventHandler RegionFound;

        public IRegionManager RegionManager { get { return _regionMgr; } }

        public IRegion Region { get { return _region; } }

        public string RegionName { get { return _regionName; } }
    }


    public static class RegionExtensions
    {
        public static IRegion FindRegion(this IRegionManager regionMgr, string regionName, Action<IRegion> regionCreatedCallback)
        {
            IRegion region = null;
            bool contains = false;
            // fix issue where console shows exception for UpdateRegionsException, still not caught by exception handler
            // so we keep trying if Microsoft Prism Deferred Regions throws that exception, need better solution but this works for now
            try
            {
                contains = regionMgr.Regions.ContainsRegionWithName(regionName);
            }
            catch (UpdateRegionsException)
            {
                // A second UpdateRegionsException from this retry is not caught and propagates to
                // the caller.
                contains = regionMgr.Regions.ContainsRegionWithName(regionName);
            }
            // When the region exists, the callback runs before this method returns. Otherwise the
            // method returns null and the callback can run only later, through finder_RegionFound.
            if (contains)
            {
                region = regionMgr.Regions[regionName];
                if (regionCreatedCallback != null)
                {
                    regionCreatedCallback(region);
                }
            }
            else if (regionCreatedCallback != null)
            {
                RegionFinder finder = new RegionFinder(regionMgr, regionName);
                finder.RegionFound += finder_RegionFound;
                // Flags callbacks whose target type carries CompilerGeneratedAttribute, such as a
                // lambda's closure class, and passes the flag to WeakDelegateReference.
                bool isCompilerGenerated = regionCreatedCallback.Target != null && regionCreatedCallback.Target.GetType().GetCustomAttributes(true)
                    .Where(o => o is System.Runtime.CompilerServices.CompilerGeneratedAttribute).FirstOrDefault() != null;
                    // The static dictionary keeps the finder alive while it listens; the callback
                    // is kept through the WeakDelegateReference.
                    _RegionFinders[finder] = new WeakDelegateReference(regionCreatedCallback, isCompilerGenerated);
            }
            return region;
        }

        static void finder_RegionFound(object sender, EventArgs e)
        {
            RegionFinder finder = sender as RegionFinder;
            Debug.Assert(finder != null);
            if (_RegionFinders.ContainsKey(finder))
            {
                // When Target yields no Action<IRegion>, nothing is called, but the entry is still
                // removed.
                var callback = _RegionFinders[finder].Target as Action<IRegion>;
                if (callback != null)
                {
                    callback(finder.Region);
                }
                _RegionFinders.Remove(finder);
            }
        }

        /// <summary>
        /// Shared by all calls. An entry leaves it only when its finder reports the region.
        /// </summary>
        static Dictionary<RegionFinder, WeakDelegateReference> _RegionFinders = new Dictionary<RegionFinder, WeakDelegateReference>();
    } 

}
