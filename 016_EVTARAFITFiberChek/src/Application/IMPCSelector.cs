/*
 * Combines microscope selection with selection of an inspection profile, a calibration and a
 * connector definition. Each choice follows the same pattern: a read-only selected value, a
 * command that sets it, and a read-only observable collection of the available choices for
 * binding. The interface also inherits ISelector for Calibration and for InspectionProfile.
 */
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.FiberChek.Connectors;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using System.Collections.ObjectModel;

namespace EVTARA.FIT.FiberChek.Application
{
    public interface IMPCSelector : IMicroscopeSelector, ISelector<Calibration>, ISelector<InspectionProfile>
    {
        #region IProfileSelector Properties

        InspectionProfile SelectedProfile { get; }

        ICATCommand<InspectionProfile> SetSelectedProfile { get; }

        ReadOnlyObservableCollection<InspectionProfile> AvailableProfiles { get; }

        #endregion IProfileSelector Properties

        #region ICalibrationSelector Properties

        Calibration SelectedCalibration { get; }

        ICATCommand<Calibration> SetSelectedCalibration { get; }

        ReadOnlyObservableCollection<Calibration> AvailableCalibrations { get; }

        #endregion ICalibrationSelector Properties

        #region IConnectorSelector Properties

        /// <summary>
        /// Connectors are selected only through these members, since no ISelector for
        /// IConnectorDefinition appears among the base interfaces.
        /// </summary>
        IConnectorDefinition SelectedConnector { get; }

        ICATCommand<IConnectorDefinition> SetSelectedConnector { get; }

        ReadOnlyObservableCollection<IConnectorDefinition> AvailableConnectors { get; }

        #endregion IConnectorSelector Properties
    }
}
