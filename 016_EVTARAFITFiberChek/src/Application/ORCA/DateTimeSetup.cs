/*
 * Sets a device's clock to the PC's local time and then checks the result. SyncDateTime exposes
 * this as a command. Its implementation writes the time, reads the device clock back, and shows a
 * success message or a warning depending on whether the two differ by under five seconds.
 */
using System;
using System.ComponentModel.Composition;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Communication;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    public class DateTimeSetup : SetupGroup
    {
        private IMessageBoxService _msgBoxSvc;
        private IOrcaDevice _device;
        private CATActionCommand _syncDateTimeCmd;


        public DateTimeSetup(
            IOrcaDevice device,
            IEventScope eventScope,
            IMessageBoxService msgBoxSvc,
            ILoggerFactory loggerFactory)
            : base((LocalizedString)"Date and Time", 
                    eventScope, 
                    loggerFactory,
                    MiscUtils.FullName(EventIDs.Window.DeviceSetupPreviewClosed),
                    MiscUtils.FullName(EventIDs.Window.DeviceSetupClosed))
        {                       
            _msgBoxSvc = msgBoxSvc;
            _device = device;
            // The command runs SyncDateTimeImpl and gets its own logger, created from the factory.
            _syncDateTimeCmd = new CATActionCommand(this, "SyncDateTime", SyncDateTimeImpl, loggerFactory.CreateLogger("DateTimeSetup.Command"));
        }

        public ICATCommand SyncDateTime
        {
            get { return _syncDateTimeCmd; }
        }

        private void SyncDateTimeImpl()
        {
            // With no device, nothing is written and no message is shown.
            if(_device != null)
            {
                var pcTime = DateTime.Now; // Get pc time

                _device.SetDateTime.ExecuteNow(pcTime); // Write to orca

                var orcaTime = _device.CurrentDateTime; // Get orca time
                // PC time is taken before the write, so the delta also includes the time the write
                // and read-back took.
                var delta = orcaTime - pcTime; // Calculate delta

                // Duration makes the check symmetric. For example, against 10:00:00 a device
                // reading of 10:00:03 gives 3 s and passes, while 09:59:52 gives 8 s and fails.
                if(delta.Duration().TotalSeconds < 5) // Compare
                {
                    _msgBoxSvc.Show("Synchronization successful.".Localize());                    
                }
                else
                {
                    _msgBoxSvc.Show(
                        "Synchronization failed.".Localize(), 
                        MessageBoxResponse.Ok, 
                        MessageBoxType.Warning);
                }
            }

        }

        /// <summary>
        /// Nothing to commit, because the sync writes to the device as soon as the command runs.
        /// </summary>
        public override void CommitChanges()
        {
        }
    }

}
