/*
 * USB settings group for an SCF microscope. It reads the USB connect mode once on Load and exposes
 * it as a nullable, change-notifying property. On commit, it writes the mode back only when it is
 * set and differs from the loaded value.
 */
namespace EVTARA.FIT.FiberChek.Application.Settings
{
    using EVTARA.FIT.Applications.Setup;
    using EVTARA.FIT.DotNetCommons;
    using EVTARA.FIT.FiberChek.Microscopes;
    using EVTARA.FIT.SmartClassFiber;
    using EVTARA.FIT.DotNetCommons.Threading;
    using EVTARA.FIT.Logging;
    using EVTARA.FIT.Applications.Events;

    public class USBSettings : SetupGroup
    {
        private SCFMicroscope _microscope;
        private USBConnectMode _initConnectionMode;
        private USBConnectMode? _connectionMode;

        public USBSettings(SCFMicroscope microscope, IEventScope eventScope, ILoggerFactory loggerFactory)
            : base("USB Settings", eventScope, loggerFactory, EventIDs.Window.DeviceSetupPreviewClosed.FullName(), EventIDs.Window.DeviceSetupClosed.FullName())
        {
            _microscope = microscope;
            this.IsLoaded = false;
        }

        public override void Load()
        {
            if (this.IsLoaded == true)
                return;

            PseudoWaitHandle.RunAndWait(() =>
            {
                _connectionMode = _microscope.DolphinDevHost.USBConnectMode;
                // A null mode leaves _initConnectionMode at the enum default, and the property
                // stays null.
                if (_connectionMode != null)
                    _initConnectionMode = _connectionMode.Value;
            });
            this.NotifyPropertyChanged("ConnectionMode");
        
            this.IsLoaded = true;
        }

        public USBConnectMode? ConnectionMode
        {
            get { return _connectionMode; }
            set
            {
                // Notifies only on a real change.
                if (_connectionMode != value)
                {
                    _connectionMode = value;
                    this.NotifyPropertyChanged("ConnectionMode");
                }
            }
        }

        public override void CommitChanges()
        {
            // Skips null and unchanged values. If the mode loaded as null, choosing the enum
            // default is treated as unchanged and is not written.
            if (_connectionMode != null &&
                     _initConnectionMode != _connectionMode)
            {
                _microscope.DolphinDevHost.SetUSBConnectMode(_connectionMode.Value);
            }
        }
    }
}
