/*
 * Sets up a setup group titled "ORL Wavelength Tables" that is wired to the same preview-closed
 * and closed window event IDs as the device setup window. It implements
 * IORLWavelengthTablesPCSetup.
 */
using System.Collections.ObjectModel;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.ENI;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public class ORLWavelengthTablesPCSetup : SetupGroup, IORLWavelengthTablesPCSetup
    {
        public ORLWavelengthTablesPCSetup(IEventScope eventScope, ILoggerFactory loggerFactory) : base("ORL Wavelength Tables", eventScope, loggerFactory, EventIDs.Window.DeviceSetupPreviewClosed.FullName(), EventIDs.Window.DeviceSetupClosed.FullName())
        {
        }


        public ReadOnlyObservableCollection<ORLWavelengthTable> AvailablePCItems
        {
            get { return null; }
        }

        /// <summary>
        /// An auto-property that keeps whatever item was assigned last, with no change
        /// notification.
        /// </summary>
        public ORLWavelengthTable SelectedPCItem { get; set; }

        public ICATCommand NewPCItem
        {
            get { return null; }
        }

        public ICATCommand DuplicatePCItem
        {
            get { return null; }
        }

        public ICATCommand EditPCItem
        {
            get { return null; }
        }

        public ICATCommand DeletePCItem
        {
            get { return null; }
        }

        public override void CommitChanges()
        {
        }
    }
}
