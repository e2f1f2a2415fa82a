/*
 * Extends the device-profile setup with two additions: a microscope-type selection stored in the
 * inherited chooser, and a command that runs microscope association over the device profiles. When
 * the chooser's type changes, the change is re-announced on this object, and the profile
 * collections are rebuilt if the setup is loaded. Passing true to Obsolete makes any use of this
 * class a compile error.
 */
using System;

using EVTARA.FIT.Logging;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Microscopes;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.Application.ORCA;

namespace EVTARA.FIT.FiberChek.Application.VideoMicroscope.Setup
{
    [Obsolete("Use DeviceProfilesSetup", true)]
    public class SturgeonProfilesSetup : DeviceProfilesSetup
    {
        private CATActionCommand _associateMicroscopesCmd;
                                
        public SturgeonProfilesSetup(IProfileStore pcStore, 
                                 IProfileStore deviceStore, 
                                 MicroscopeType initialMicType,
                                 IUnityContainer container,
                                 IMessageBoxService msgBoxSvc, 
                                 IRuntimePropertyScope runtimeProperties,
                                 IEventScope eventSvc,
                                 ILoggerFactory loggerFactory)
            : base(pcStore, deviceStore, container, msgBoxSvc, runtimeProperties, eventSvc, loggerFactory)
        {
            // The starting type is written straight into the chooser, which is where
            // SelectedMicroscopeType reads and writes it.
            _chooser.SelectedMicroscopeType = initialMicType;

            // Falls back to a null logger factory so the command always gets a logger. The base
            // constructor still received the original argument, which may be null.
            loggerFactory = loggerFactory ?? new NullLoggerFactory();
            var logger = loggerFactory.CreateLogger("ProfilesSetup.Command");
            _associateMicroscopesCmd = new CATActionCommand(this, "AssociateMicroscopes", AssociateMicroscopesImpl, logger);
        }

        public MicroscopeType SelectedMicroscopeType
        {
            get { return _chooser.SelectedMicroscopeType; }
            set { _chooser.SelectedMicroscopeType = value; }
        }

        public ICATCommand AssociateMicroscopes
        {
            get { return _associateMicroscopesCmd; }
        }

        protected override void OnChooserPropertyChanged(string propertyName)
        {
            base.OnChooserPropertyChanged(propertyName);
            // Only this property is forwarded. It is re-raised under this class's own name so
            // bindings to SelectedMicroscopeType update, and collections are rebuilt only while
            // IsLoaded is true.
            if (propertyName == "SelectedMicroscopeType")
            {
                NotifyPropertyChanged("SelectedMicroscopeType");
                if (IsLoaded)
                {
                    RebuildCollections();
                }
            }
        }

        private void AssociateMicroscopesImpl()
        {
            // Only a true result refreshes the collections and sets _shouldCommitChanges. A false
            // result changes neither.
            if (PCProfilesSetup.DoAssociateMicroscopes(_deviceHelper.GetProfiles(), _container, Logger, "FVi Associate Microscopes"))
            {
                RebuildCollections();
                _shouldCommitChanges = true;
            }
        }
    }
}
