using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.ENI;
using EVTARA.FIT.Logging;
using System.Collections.ObjectModel;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
      /// <summary>
      /// This setup group shows the OLT table title, but every list and command below returns null,
      /// so a view bound to it gets no items and no working buttons.
      /// </summary>
      public class OLTWavelengthTablesPCSetup : SetupGroup, IOLTWavelengthTablesPCSetup
    {
        public OLTWavelengthTablesPCSetup(EVTARA.FIT.Applications.Events.IEventScope eventScope, ILoggerFactory loggerFactory)
            : base((LocalizedString)"OLT Wavelength Tables", eventScope, loggerFactory,
            EVTARA.FIT.DotNetCommons.MiscUtils.FullName(EventIDs.Window.DeviceSetupPreviewClosed), EVTARA.FIT.DotNetCommons.MiscUtils.FullName(EventIDs.Window.DeviceSetupClosed))
        {
        }

        /// <summary>
        /// The collection of available PC API Items
        /// </summary>
        public ReadOnlyObservableCollection<OLTWavelengthTable> AvailablePCItems
        {
            // Callers must handle a null collection here, since no list is ever built.
            get {return null;}
        }

        /// <summary>
        /// Gets or sets the selected PC API Item
        /// </summary>
        public OLTWavelengthTable SelectedPCItem
        {
            // Nothing reads this selection, so setting it has no effect on the commands.
            get ;set;
        }

        /// <summary>
        /// Gets the command to, well, you know...
        /// </summary>
        public EVTARA.FIT.Applications.Commanding.ICATCommand NewPCItem
        {
            get 
            {
                // A null command leaves a bound button without an action.
                return null; ;
            }
        }

        /// <summary>
        /// Command to duplicate the selected item
        /// </summary>
        public EVTARA.FIT.Applications.Commanding.ICATCommand DuplicatePCItem
        {
            get {return null;}
        }

        /// <summary>
        /// Gets the command to edit the selected item
        /// </summary>
        public EVTARA.FIT.Applications.Commanding.ICATCommand EditPCItem
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the command to delete the selected item
        /// </summary>
        public EVTARA.FIT.Applications.Commanding.ICATCommand DeletePCItem
        {
            get { return null; }
        }

        /// <summary>
        /// Commit Changes to this Setup View Model
        /// </summary>
        public override void CommitChanges()
        {
        }
    }
}
