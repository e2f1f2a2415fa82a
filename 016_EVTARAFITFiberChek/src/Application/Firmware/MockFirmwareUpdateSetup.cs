/*
 * Simulates a firmware updater for tests. Download and update each run on a thread-pool thread.
 * Each one waits one second, then reports ten progress steps 250 ms apart. Before every step it
 * checks a cancel flag. The final result is whatever was assigned to DownloadResult or
 * UpdateResult. Eleven cultures start out selected, and selecting or deselecting any of them
 * recomputes EstimatedUpdateTime as 1.5 per selected culture plus 0.5. The factory-reset members
 * do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EVTARA.FIT.DotNetCommons;
using System.ComponentModel;
using EVTARA.FIT.Devices.Firmware;
using EVTARA.FIT.Communication;
using System.Globalization;
using System.Collections.ObjectModel;

namespace EVTARA.FIT.FiberChek.Application.Firmware
{
    /// <summary>
    /// Mock firmware update setup scenarios for testing
    /// </summary>
	public class MockFirmwareUpdateSetup : IFirmwareUpdateSetup, INotifyPropertyChanged
	{
        private bool _cancelDownload;
        private double _estimatedUpdateTime;
        /// <summary>
        /// Set only through CancelUpdate, and only while SupportsCancelUpdate is true; read by the
        /// update loop.
        /// </summary>
        private bool _cancelUpdate;

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this,
                    new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Builds eleven culture selections, all initially selected, and subscribes to each so that
        /// selection changes update the time estimate.
        /// </summary>
        public MockFirmwareUpdateSetup()
        {
            List<ItemSelection<CultureInfo>> selections = new List<ItemSelection<CultureInfo>>();
            selections.Add(new ItemSelection<CultureInfo>(new CultureInfo("en-US"), true));
            selections.Add(new ItemSelection<CultureInfo>(new CultureInfo("de-DE"), true));
            selections.Add(new ItemSelection<CultureInfo>(new CultureInfo("es-ES"), true));
            selections.Add(new ItemSelection<CultureInfo>(new CultureInfo("fr-FR"), true));
            selections.Add(new ItemSelection<CultureInfo>(new CultureInfo("it-IT"), true));
            selections.Add(new ItemSelection<CultureInfo>(new CultureInfo("ja-JP"), true));
            selections.Add(new ItemSelection<CultureInfo>(new CultureInfo("ko-KR"), true));
            selections.Add(new ItemSelection<CultureInfo>(new CultureInfo("pt-BR"), true));
            selections.Add(new ItemSelection<CultureInfo>(new CultureInfo("ru-RU"), true));
            selections.Add(new ItemSelection<CultureInfo>(new CultureInfo("vi-VN"), true));
            selections.Add(new ItemSelection<CultureInfo>(new CultureInfo("zh-CHS"), true));
            foreach (var s in selections)
                s.PropertyChanged += new PropertyChangedEventHandler(langSelection_PropertyChanged);
            LanguageSelections = new ReadOnlyCollection<ItemSelection<CultureInfo>>(selections);
            // Same formula as langSelection_PropertyChanged with all eleven selected: 1.5 * 11 +
            // 0.5 = 17.
            EstimatedUpdateTime = 1.5 * 11 + 0.5;
        }

        public System.Version DeviceVersion { get; set; }
        public System.Version AvailableVersion { get; set; }

        public bool CanUpdateFirmware { get; set; }

        public FirmwareFamily FirmwareFamily { get; set; }

        public bool NeedsDownload { get; set; }

        public DownloadResult DownloadResult { get; set; }

        public void BeginDownload()
        {
            // Returns at once; DownloadProgress events arrive on a thread-pool thread.
            ThreadPool.QueueUserWorkItem(DownloadBackground);
        }

        public void CancelDownload()
        {
            _cancelDownload = true;
        }

        private void DownloadBackground(object o)
        {
            // The Started event carries no fraction. After a one-second pause, Running reports 0.
            RaiseDownloadProgressEvent(DownloadState.Started, null, DownloadResult.Unknown);
            Thread.Sleep(1000);
            RaiseDownloadProgressEvent(DownloadState.Running, 0, DownloadResult.Unknown);
            // Step i reports (i + 1) / 10, so 0.1 through 1.0, and an uncancelled run takes about
            // 1000 + 10 * 250 = 3500 ms. If the flag is seen at i = 3, Finished is sent with 0.4
            // and UserCancelled, and the loop exits without the final event.
            for (int i = 0; i < 10; i++)
            {
                Thread.Sleep(250);
                if (_cancelDownload)
                {
                    RaiseDownloadProgressEvent(DownloadState.Finished, (i + 1)/10.0, DownloadResult.UserCancelled);
                    return;
                }
                RaiseDownloadProgressEvent(DownloadState.Running, (i + 1) / 10.0, DownloadResult.Unknown);
            }
            // The outcome comes from the DownloadResult property, so a test sets it before
            // BeginDownload to choose the scenario.
            RaiseDownloadProgressEvent(DownloadState.Finished, 1, DownloadResult);
        }

		public event EventHandler<DownloadProgressEventArgs> DownloadProgress;
		
		/// <summary>
		/// Does nothing when no handler is attached.
		/// </summary>
		protected void RaiseDownloadProgressEvent(DownloadState state, double? fractionComplete, DownloadResult result)
		{
			if (DownloadProgress != null)
                DownloadProgress(this, new DownloadProgressEventArgs(state, fractionComplete, result));
		}

        public bool HasLanguagePacks { get; set; }

        public bool SupportsLanguagePackSelection { get; set; }

        public ReadOnlyCollection<ItemSelection<CultureInfo>> LanguageSelections { get; private set; }

        public double EstimatedUpdateTime 
        {
            get
            {
                return _estimatedUpdateTime;
            }
            // Private setter; PropertyChanged is raised only when the value actually changes.
            private set
            {
                if (_estimatedUpdateTime != value)
                {
                    _estimatedUpdateTime = value;
                    NotifyPropertyChanged("EstimatedUpdateTime");
                }
            }
        }

        private void langSelection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsSelected changes count. Example: deselecting two of the eleven leaves 9,
            // giving 1.5 * 9 + 0.5 = 14.
            if (e.PropertyName == "IsSelected")
            {
                int count = LanguageSelections.Count(s => s.IsSelected);
                EstimatedUpdateTime = 1.5 * count + 0.5;
            }
        }

        public FirmwareUpdateResult UpdateResult { get; set; }

        public void BeginUpdate()
        {
            ThreadPool.QueueUserWorkItem(UpdateBackground);
        }

        public void CancelUpdate()
        {
            // A cancel request is ignored unless SupportsCancelUpdate is true at the time of the
            // call.
            if (SupportsCancelUpdate)
            {
                _cancelUpdate = true;
            }
        }

        /// <summary>
        /// Same timing and cancel handling as DownloadBackground, but it reports through
        /// UpdateProgress and ends with UpdateResult.
        /// </summary>
        private void UpdateBackground(object o)
        {
            RaiseUpdateProgressEvent(FirmwareUpdateState.Started, null, FirmwareUpdateResult.Unknown);
            Thread.Sleep(1000);
            RaiseUpdateProgressEvent(FirmwareUpdateState.Running, 0, FirmwareUpdateResult.Unknown);
            for (int i = 0; i < 10; i++)
            {
                Thread.Sleep(250);
                if (_cancelUpdate)
                {
                    RaiseUpdateProgressEvent(FirmwareUpdateState.Finished, (i + 1) / 10.0, FirmwareUpdateResult.UserCancelled);
                    return;
                }
                RaiseUpdateProgressEvent(FirmwareUpdateState.Running, (i + 1) / 10.0, FirmwareUpdateResult.Unknown);
            }
            RaiseUpdateProgressEvent(FirmwareUpdateState.Finished, 1, UpdateResult);
        }

        public bool SupportsCancelUpdate { get; set; }

		public event EventHandler<FirmwareUpdateProgressEventArgs> UpdateProgress;
		
		protected void RaiseUpdateProgressEvent(FirmwareUpdateState state, double? fractionComplete, FirmwareUpdateResult result)
		{
			if (UpdateProgress != null)
                UpdateProgress(this, new FirmwareUpdateProgressEventArgs(state, fractionComplete, result));
		}

        public ConnectionType GetConnectionType()
        {
            // Always reports a USB connection, whatever the other properties hold.
            return ConnectionType.USB;
        }

        public System.Version FactoryResetVersion { get; set; }

        public bool SupportsFactoryReset { get; set; }

        public bool NeedsDownloadFRPackage { get; set; }

        public void BeginDownloadFRPackage()
        {
            
        }

        public void BeginFactoryReset()
        {
            
        }

        public event EventHandler<FirmwareUpdateProgressEventArgs> FactoryResetProgress;

        /// <summary>
        /// Only raises Closed; a download or update already queued keeps running.
        /// </summary>
        public void Close()
        {
            if (Closed != null)
                Closed(this, EventArgs.Empty);
        }
        public event EventHandler Closed;

        public event HandledEventHandler DeviceDisconnected;
	}
}
