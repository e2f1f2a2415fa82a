/*
 * Names the firmware update wizard steps, from not started through download, info, language-pack
 * selection and update.
 */
namespace EVTARA.FIT.FiberChek.Application.Firmware
{
    public enum FirmwareUpdateWizardStep
    {
        NotStarted,
        NeedsDownload,
        Download,
        Info,
        SelectLanguagePacks,
        Update
    }
}
