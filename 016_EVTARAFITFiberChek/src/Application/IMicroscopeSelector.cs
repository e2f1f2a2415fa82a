using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.Application
{
    /// <summary>
    /// Owns which microscope is active; the selected one is read-only and changed only through
    /// commands.
    /// </summary>
    public interface IMicroscopeSelector : ISelector<IMicroscope>, INotifyPropertyChanged
    {
        #region IMicroscopeSelector Properties

        /// <summary>
        /// The selected microscope
        /// </summary>
        IMicroscope SelectedMicroscope { get; }

        /// <summary>
        /// Sets the selected microscope
        /// </summary>
        ICATCommand<IMicroscope> SetSelectedMicroscope { get; }

        /// <summary>
        /// Gets the available microscopes list.
        /// </summary>
        /// <value>The available microscopes</value>
        ReadOnlyObservableCollection<IMicroscope> AvailableMicroscopes { get; }

        /// <summary>
        /// Sets the selected microscope up.
        /// </summary>
        ICATCommand<IMicroscope> SetupMicroscope { get; }

        /// <summary>
        /// Selects the next microscope in AvailableMicroscopes.
        /// The parameter indicates whether the result switches the camera on/off.
        /// </summary>
        IParameterizedCATCommand<bool> SelectNextAvailableMicroscope { get; }

        #endregion IMicroscopeSelector Properties

        #region IMicroscopeSelector Events

        /// <summary>
        /// Raised once the selected microscope is initialized, which can be later than the moment
        /// it is selected.
        /// </summary>
        event EventHandler SelectedMicroscopeInitialized;

        #endregion IMicroscopeSelector Events
    }
}
