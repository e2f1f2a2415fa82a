/*
 * Edits a named threshold set that holds one thresholds model per wavelength. ChangeWavelengths
 * takes a new wavelength list, and CanChangeWavelengths is exposed beside it. Thresholds is a
 * ReadOnlyCollection, so callers cannot add or remove rows through it directly.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public interface IPONThresholdSetEditModel : INotifyPropertyChanged
    {
        string Name { get; set; }

        ReadOnlyCollection<IPONWavelengthThresholdsEditModel> Thresholds { get; }


        bool CanChangeWavelengths { get; }

        void ChangeWavelengths(IEnumerable<int> wavelengths);

        bool ShouldValidateHasName { get; set; }
    }
}
