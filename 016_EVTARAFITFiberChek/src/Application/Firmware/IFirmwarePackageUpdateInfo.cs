using EVTARA.FIT.Devices.Firmware;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.Firmware
{
    /// <summary>
    /// Represents an <see cref="IFirmwarePackage"/>, is update available,
    /// wants user consent to skip, etc.
    /// </summary>
    public interface IFirmwarePackageUpdateInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// The family this entry describes.
        /// </summary>
        FirmwareFamily Family { get; }

        string DisplayName { get; }

        string LocalDisplayVersion { get; }

        string CloudDisplayVersion { get; }

        /// <summary>
        /// Package size as display text, not a number.
        /// </summary>
        string Size { get; }

        /// <summary>
        /// True when the cloud version has not been downloaded yet.
        /// </summary>
        bool NeedsDownload { get; }

        /// <summary>
        /// Set by the user to leave this package out of the download.
        /// </summary>
        bool Skip { get; set; }
    }
}
