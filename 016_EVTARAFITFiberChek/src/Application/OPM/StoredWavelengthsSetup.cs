using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.Logging;
using EVTARA.FIT.USBPowerMeter;
using Microsoft.Practices.Unity;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    public class StoredWavelengthsSetup : SetupGroup, IValidateInputs
    {
        private IOPMDevice _device;
        private IMessageBoxService _msgBoxSvc;

        public StoredWavelengthsSetup(IOPMDevice device, 
                               IEventScope eventScope,
                               ILoggerFactory loggerFactory,
                            IMessageBoxService msgBoxSvc
            )
            : base("OPM Stored Wavelengths", eventScope, loggerFactory,
            MiscUtils.FullName(EventIDs.Window.DeviceSetupPreviewClosed),
            MiscUtils.FullName(EventIDs.Window.DeviceSetupClosed))
        {
            // Each stored wavelength is cloned, so edits in this screen never touch the device's
            // own objects until CommitChanges pushes them.
            _device = device;
            DefaultWavelengths = OPMDeviceHost.DefaultWavelengths;
            StoredWavelengths = new ObservableCollection<StoredWavelength>(
                _device.StoredWavelengthInfo
                    .Select(w => w.Clone())
                );
            _msgBoxSvc = msgBoxSvc;
        }

        public ObservableCollection<StoredWavelength> StoredWavelengths { get; private set; }
        public ReadOnlyCollection<int> DefaultWavelengths { get; private set; }

        /// <summary>
        /// Compare the tenative list of wavelengths set by the user with the current wavelengths in the power meter
        /// and tell the power meter to update accordingly.
        /// 
        /// We differentiate between new, deleted, and changed wavelengths, but we only tell the power meter:
        ///     1) Delete values.
        ///     2) Add values
        ///     3) Update all values (both changed and added)
        ///     
        /// The reason for this is because there's no actual need to delete a value that gets changed.  That would be doing it
        /// twice, and doing it in a naive way may result unintended results if simply updating.
        /// For example, User deletes value "X" but then adds it back with a different calibration value (one of the available singular values for USB1).
        /// If we just did an additive action, the power meter would do nothing since it would still be direct mismatch with the USB1.
        /// Best to do things this way:
        ///     1) Delete value "X"
        ///     2) Add value "X"
        ///     3) Update value "X" (to ensure the correct calibration value and flags are applied)
        ///     
        ///     Note:   All values are still written to DB as USB2 8300d, regardless.  So best to let the logic in OPMDeviceHost handle the actual DB writes.
        /// </summary>
        public override void CommitChanges()
        {
            // Here oldValues holds the user's edited list and newValues holds what the device
            // currently reports. ToDictionary throws if either list has the same wavelength twice.
            var oldValues = StoredWavelengths.ToDictionary(w => w.Wavelength);
            var newValues = _device.StoredWavelengthInfo.ToDictionary(w => w.Wavelength);

            // Determine what's been added, removed, and updated by ID.
            int[] addedValues = oldValues.Keys.Except(newValues.Keys).ToArray();
            // These are keys the device has but the edited list no longer has, so they are the
            // ones to delete.
            int[] removedValues = newValues.Keys.Except(oldValues.Keys).ToArray();
            // Keys present on both sides only go to the device if their contents differ. For
            // example, device {850, 1310} and edited {1310, 1550} give added 1550, removed 850,
            // and 1310 only if its contents changed.
            int[] updatedValues = newValues.Keys.Intersect(oldValues.Keys).ToArray();

            // If any values now differ from the stock values we must put on the "updated list."
            List<int> userUpdatedValues = new List<int>();
            foreach(int id in updatedValues)
            {
                // This relies on StoredWavelength.Equals comparing contents. A reference
                // comparison would mark every shared key as updated, because the edited side holds
                // clones.
                if(!oldValues[id].Equals(newValues[id]))
                {
                    userUpdatedValues.Add(id);
                }
            }

            Logger.Debug("User added: " +    string.Join(", ", addedValues.Select(i => i.ToString()).ToArray()));
            Logger.Debug("User removed: " +  string.Join(", ", removedValues.Select(i => i.ToString()).ToArray()));
            Logger.Debug("User updated: " +  string.Join(", ", userUpdatedValues.Select(i => i.ToString()).ToArray())); 

            // Perform updates on the power meter as follows
            _device.RemoveStoredWavelengths.ExecuteNow(removedValues);
            _device.AddStoredWavelengths.ExecuteNow(addedValues);
            // Both added and updated values must be told to update in the power meter.
            // Here we concatenate enumerators (newly added has demands but no real data until now.)
            var updatedStoredWaveLengths = new List<StoredWavelength>();
            // Newly added wavelengths are included here because adding creates only the entry;
            // their calibration and flags arrive only through this update.
            foreach(int id in addedValues.Concat(userUpdatedValues))
            {
                updatedStoredWaveLengths.Add(oldValues[id]);
            }
            _device.UpdateWavelengthInfo.ExecuteNow(updatedStoredWaveLengths);

            // Sanity check (not sure if we want this)
            var deviceVals = _device.StoredWavelengthInfo.OrderBy(w => w.Wavelength).ToArray();
            var localVals = StoredWavelengths.OrderBy(w => w.Wavelength).ToArray();

            if(deviceVals.Length != localVals.Length)
            {
                Logger.Warn("Counts are not equal.");
            }
            // The item comparison runs only when the counts match, so a count mismatch logs just
            // one warning.
            if((deviceVals.Length == localVals.Length) && (!deviceVals.SequenceEqual(localVals)))
            {
                Logger.Warn("Items are not equal.");
            }
        }

        #region IValidateInputs Members

        public event EventHandler<ValidationFailedEventArgs> ValidationFailed;
        /// <summary>
        /// An empty list and a list longer than the device maximum are both rejected. The event
        /// fires only if something is subscribed, but the return value reports the failure either
        /// way.
        /// </summary>
        public bool ValidateInputs()
        {
            bool ret = true;
            if (StoredWavelengths.Count == 0)
            {
                string msg = "ZeroStoredWavelengthsError".Localize();
                ret = false;
                if (ValidationFailed != null)
                    ValidationFailed(this, new ValidationFailedEventArgs("StoredWavelengths.Count", msg));
            }
            else if (StoredWavelengths.Count > _device.MaxAllowableStoredWavelengths)
            {
                ret = false;
                if (ValidationFailed != null)
                    ValidationFailed(this, new ValidationFailedEventArgs("StoredWavelengths.Count",
                        MiscUtils.FormatAux("MaxStoredWavelengthError".Localize(), _device.MaxAllowableStoredWavelengths)));
            }
            return ret;
        }

        #endregion
    }
}
