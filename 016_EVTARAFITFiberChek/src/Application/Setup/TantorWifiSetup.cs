/*
 * Setup page for pairing Wi-Fi access points. It keeps two observable lists, paired SSIDs taken
 * from the manager's auto-connect list and available SSIDs that are not paired, exposed read-only
 * for binding. Manager arrival and removal events keep the available list current, and the pair
 * and unpair commands move SSIDs between the lists, edit the manager's auto-connect list directly
 * and record an analytics event. The constructor starts the manager, and DoDispose detaches the
 * handlers and may stop it.
 */
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EVTARA.FIT.SmartClassFiber;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    public class TantorWifiSetup : SetupGroup
    {
        /// <summary>
        /// Static and created by the first instance, so every instance's commands log through the
        /// same logger.
        /// </summary>
        private static ILogger CommandLogger;

        private SCFWAPManager _wifiMgr;
        private ObservableCollection<string> _availableUnpairedWAPs;
        private ObservableCollection<string> _allPairedWAPs;

        private CATActionCommand<string> _pairAndConnectCmd;
        private CATActionCommand<string> _unpairWAPCmd;

        public TantorWifiSetup(SCFWAPManager wifiMgr, IEventScope eventScope, ILoggerFactory loggerFactory)
            : base(new LocalizedString("Wi-Fi"),
                   eventScope, loggerFactory,
                   EventIDs.Window.SoftwareSetupPreviewClosed.FullName(),
                   EventIDs.Window.SoftwareSetupClosed.FullName())
        {
            if (CommandLogger == null)
            {
                CommandLogger = loggerFactory.CreateLogger("TantorWifiSetup.Command");
            }

            _wifiMgr = wifiMgr;
            _pairAndConnectCmd = new CATActionCommand<string>(this, "PairAndConnect", PairAndConnectImpl, CommandLogger);
            _unpairWAPCmd = new CATActionCommand<string>(this, "UnpairWAP", UnpairWAPImpl, CommandLogger);

            _allPairedWAPs = new ObservableCollection<string>(_wifiMgr.AutoConnectSSIDs);
            AllPairedWAPs = new ReadOnlyObservableCollection<string>(_allPairedWAPs);

            // The available list starts as every SSID the manager currently sees minus those
            // already paired.
            _availableUnpairedWAPs = new ObservableCollection<string>(_wifiMgr.GetAvailableSSIDs().Except(_wifiMgr.AutoConnectSSIDs));
            AvailableUnpairedWAPs = new ReadOnlyObservableCollection<string>(_availableUnpairedWAPs);

            _wifiMgr.SSIDArrived += wifiMgr_TantorArrived;
            _wifiMgr.SSIDRemoved += wifiMgr_TantorRemoved;
            _wifiMgr.ForceStart();
        }

        /// <summary>
        /// Paired SSIDs are left out, since they are shown in the paired list instead.
        /// </summary>
        void wifiMgr_TantorArrived(object sender, string e)
        {
            if (!_allPairedWAPs.Contains(e))
            {
                _availableUnpairedWAPs.Add(e);
            }
        }

        void wifiMgr_TantorRemoved(object sender, string e)
        {
            if (!_allPairedWAPs.Contains(e))
            {
                _availableUnpairedWAPs.Remove(e);
            }
        }

        /// <summary>
        /// Read-only views over the private lists, so only this class changes their contents.
        /// </summary>
        public ReadOnlyObservableCollection<string> AvailableUnpairedWAPs { get; private set; }
        public ReadOnlyObservableCollection<string> AllPairedWAPs { get; private set; }

        public ICATCommand<string> PairAndConnect
        {
            get
            {
                return _pairAndConnectCmd;
            }
        }

        public ICATCommand<string> UnpairWAP
        {
            get
            {
                return _unpairWAPCmd;
            }
        }

        /// <summary>
        /// Changes reach the manager's auto-connect list immediately, which is why CommitChanges
        /// has nothing to do.
        /// </summary>
        private void PairAndConnectImpl(string ssid)
        {
            _availableUnpairedWAPs.Remove(ssid);
            _allPairedWAPs.Add(ssid);
            _wifiMgr.AutoConnectSSIDs.Add(ssid);

            Dictionary<string, string> analyticsData = new Dictionary<string, string>();
            analyticsData.Add("ssid", ssid);
            ActivityMonitor.Instance.TrackEvent("Software Setup", "Pair and Connect WAP", analyticsData);
        }

        /// <summary>
        /// The SSID is not added back to the available list here.
        /// </summary>
        private void UnpairWAPImpl(string ssid)
        {
            _allPairedWAPs.Remove(ssid);
            _wifiMgr.AutoConnectSSIDs.Remove(ssid);

            Dictionary<string, string> analyticsData = new Dictionary<string, string>();
            analyticsData.Add("ssid", ssid);
            ActivityMonitor.Instance.TrackEvent("Software Setup", "Unpair WAP", analyticsData);
        }


        public override void CommitChanges()
        {
        }

        protected override void DoDispose()
        {
            base.DoDispose();

            _wifiMgr.SSIDArrived -= wifiMgr_TantorArrived;
            _wifiMgr.SSIDRemoved -= wifiMgr_TantorRemoved;

            // The manager is stopped when a connection exists or nothing is paired; otherwise it
            // is left running after the page closes.
            if ( _wifiMgr.CurrentConnection != null || _wifiMgr.AutoConnectSSIDs.Count == 0)
                _wifiMgr.ForceStop();
        }
    }
}
