/*
 * Builds an editable view of one microscope's calibrations and device profiles for automation and
 * writes changes back in CommitChanges. Calibrations come from a CalibrationManagementHelper.
 * Profiles come from a DeviceProfilesSetup that is resolved from the Unity container only when the
 * ORCA device map finds a physical device for the microscope. Each collection is built on first
 * access and cached. AddProfileOnDevice and RemoveProfileOnDevice drive the setup's chooser
 * commands and set a flag. CommitChanges commits calibrations only when a wrapped calibration
 * reports changes, and profiles only when that flag is set or a profile on the device reports
 * changes.
 */
using System;
using System.Linq;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Automation.Remoting;
using Microsoft.Practices.Unity;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Profiles;
using System.Collections.ObjectModel;
using System.Windows;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Analytics;

namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
    internal class MicroscopeConfigImpl : MarshalByRefObject, IMicroscopeConfiguration
    {
        EVTARA.FIT.FiberChek.Microscopes.IMicroscope _source;
        CalibrationManagementHelper _calSetup;
        ImmutableArray<IConfigurableCalibration> _cals;

        /// <summary>
        /// The device lookup happens once here; when it finds nothing, every profile member falls
        /// back to empty collections or does nothing.
        /// </summary>
        public MicroscopeConfigImpl(EVTARA.FIT.FiberChek.Microscopes.IMicroscope source, IUnityContainer container)
        {
            _source = source;
            _calSetup = new CalibrationManagementHelper(source);
            _container = container;
            _orcaDevice = _container.Resolve<IOrcaDeviceMap>().TryFindPhysicalDevice(source);
            _supportsProfileSetup = _orcaDevice != null;
        }

        /// <summary>
        /// The first call builds the list and later calls return the same cached array. Active
        /// calibrations come first, then inactive ones, each ordered by SortIndex and then Name;
        /// e.g. active A(2), active B(1) and inactive C(0) give B, A, C.
        /// </summary>
        public IImmutableArray<IConfigurableCalibration> GetCalibrations()
        {
            if (_cals == null)
            {
                var calsNotActive = from c in _calSetup.Calibrations
                                    where !c.Metadata.IsActive
                                    orderby c.Metadata.SortIndex ascending, c.Name ascending
                                    select c;

                var calsResult = from c in _calSetup.Calibrations
                                 where c.Metadata.IsActive
                                 orderby c.Metadata.SortIndex ascending, c.Name ascending
                                 select c;

                // Each calibration is wrapped in CalibrationImpl, which CommitChanges later casts
                // back to in order to read HasChanges.
                var newCalsResult = calsResult.Concat(calsNotActive).Select(c => new CalibrationImpl(c)).Cast<IConfigurableCalibration>();

                _cals = new ImmutableArray<IConfigurableCalibration>(newCalsResult);
            }

            return _cals;
        }


        /// <summary>
        /// Wrappers for the chooser's left-hand items, which AvailableProfiles exposes and from
        /// which AddProfileOnDevice copies.
        /// </summary>
        IImmutableArray<IConfigurableProfile> _leftProfiles;
        ReadOnlyObservableCollection<IConfigurableProfile> _rightProfiles;
        IUnityContainer _container;
        DeviceProfilesSetup _profSetup;

        public IImmutableArray<IConfigurableProfile> AvailableProfiles
        {
            get 
            {
                // Built once; without a device the empty array is cached as well, so a later
                // ProfileSetup is never consulted.
                if (_leftProfiles == null)
                {
                    if (ProfileSetup != null)
                    {
                        var leftResult = from p in _profSetup.Chooser.LeftItems
                                         select new ProfileImpl(p) as IConfigurableProfile;
                        _leftProfiles = new ImmutableArray<IConfigurableProfile>(leftResult);
                    }
                    else
                    {
                        _leftProfiles = new ImmutableArray<IConfigurableProfile>(new IConfigurableProfile[] { });
                    }
                }
                
                return _leftProfiles;
            }
        }

        IOrcaDevice _orcaDevice;
        ReadOnlyObservableCollectionBinder<InspectionProfile, IConfigurableProfile> _rightProfilesBinder;

        bool _supportsProfileSetup;

        public ReadOnlyObservableCollection<IConfigurableProfile> ProfilesOnDevice
        {
            get
            {
                if (_rightProfiles == null)
                {
                    if (ProfileSetup != null)
                    {
                        // The binder mirrors the chooser's RightItems, wrapping each
                        // InspectionProfile in a ProfileImpl.
                        _rightProfilesBinder = new ReadOnlyObservableCollectionBinder<InspectionProfile, IConfigurableProfile>(
                            _profSetup.Chooser.RightItems, p => new ProfileImpl(p)
                        );

                        // The dispatcher is set only when a WPF Application exists; otherwise the
                        // binder keeps its default.
                        if (System.Windows.Application.Current != null)
                            _rightProfilesBinder.Dispatcher = System.Windows.Application.Current.Dispatcher;

                        _rightProfiles = _rightProfilesBinder.Target;
                    }
                    else
                    {
                        // Without a device an empty read-only collection is returned and cached.
                        _rightProfiles = new ReadOnlyObservableCollection<IConfigurableProfile>(
                            new ObservableCollection<IConfigurableProfile>()
                        );
                    }
                    
                }
                return _rightProfiles;
            }
        }

        private DeviceProfilesSetup ProfileSetup
        {
            get
            {
                // Created once, on first access, and only when a physical device was found.
                if (_orcaDevice != null && _profSetup == null)
                {
                    // The overrides supply the database store and the device store to the
                    // DeviceProfilesSetup constructor.
                    _profSetup = _container.Resolve<DeviceProfilesSetup>(
                        new ParameterOverride("pcStore", FCProCore.DB),
                        new ParameterOverride("deviceStore", _orcaDevice)
                    );

                    ((ProfileChooser2)_profSetup.Chooser).SelectedMicroscopeType = _source.MicroscopeType;

                    // sets everything up
                    _profSetup.Load();
                    // Set after Load, so loading is already done before the automation flag is
                    // applied.
                    _profSetup.IsAutomationControlled = true;
                }

                return _profSetup;
            }
        }


        public void AddProfileOnDevice(IConfigurableProfile profile)
        {
            AutomationUstats.RecordAPICall(profile==null ? null : profile.Name);

            if (ProfileSetup != null)
            {
                ProfileSetup.Chooser.LeftSelectedItem = ((ProfileImpl)profile).Source;
                ProfileSetup.Chooser.CopyRight.ExecuteNow();
                _profileChanges = true;
            }
            
        }

        public void RemoveProfileOnDevice(IConfigurableProfile profile)
        {
            AutomationUstats.RecordAPICall(profile == null ? null : profile.Name);

            if (ProfileSetup != null)
            {
                // Selects the wrapped profile on the device side so DeleteProfile removes that
                // item.
                ProfileSetup.Chooser.RightSelectedItem = ((ProfileImpl)profile).Source;
                ProfileSetup.DeleteProfile.ExecuteNow();
                _profileChanges = true;
            }
        }

        /// <summary>
        /// Set by add or remove so CommitChanges writes even when no profile reports HasChanges.
        /// </summary>
        bool _profileChanges;

        public void CommitChanges()
        {
            // Calibrations are committed only if GetCalibrations was called and at least one
            // wrapper has changes.
            if (_cals != null)
            {
                if ((from CalibrationImpl c in _cals
                     where c.HasChanges
                     select c).Any())
                {
                    _calSetup.CommitChanges();
                }
            }

            // Profiles are considered only when the device list was read or an add or remove
            // happened; reading ProfilesOnDevice in the query builds it if needed.
            if (ProfileSetup != null && (_rightProfiles != null || _profileChanges))
            {
                if ((from ProfileImpl p in ProfilesOnDevice
                     where p.HasChanges
                     select p).Any() || _profileChanges)
                {
                    // Per the inline note, CommitChanges does not write without this flag.
                    ProfileSetup.ShouldCommitChanges = true; // IMPORTANT! Otherwise commit won't write changes.
                    ProfileSetup.CommitChanges();
                }

                // if automation leaves app running, clean up instance
                _rightProfilesBinder.Source = null;
            }

        }
    }
}
