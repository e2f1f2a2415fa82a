/*
 * Extends the OLT wavelength-table PC setup with commands to copy tables between PC and device,
 * and an edit model for the device's table.
 */
using EVTARA.FIT.ENI;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public interface IOLTWavelengthTablesDeviceSetup : IOLTWavelengthTablesPCSetup
    {
        EVTARA.FIT.Applications.Commanding.ICATCommand CopyToPC { get; }
        EVTARA.FIT.Applications.Commanding.ICATCommand CopyToDevice { get; }
        IOLTWavelengthTableEditModel DeviceTableModel { get; }
    }
}
