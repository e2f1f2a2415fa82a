using EVTARA.FIT.FiberChek.Microscopes;
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    public interface IMicroscope : INotifySettingChanged, ITreeSettingsNode
    {
        IAutoFocus AutoFocus { get; }

        /// <summary>
        /// Whether the CAPTURE button captures an image from the microscope, or if it presents a menu to choose the image.
        /// </summary>
        CaptureButtonBehavior CaptureButtonBehavior { get; set; }

        /// <summary>
        /// Whether to automatically center the image upon capture.
        /// </summary>
        bool IsAutoCenterOn { get; set; }

        IP5000i P5000i { get; }
        ICentration Centration { get; }

        bool EnableFocusLimitsEditor { get; set; }

        /// <summary>
        /// Delay used together with TestOnMFMode.
        /// </summary>
        int TestOnMFDelay { get; set; }
        TestOnMFMode TestOnMFMode { get; set; }

        bool ShowNumberOnFQM { get; set; }
    }

    /// <summary>
    /// Disabled is 0, so it is the default mode.
    /// </summary>
    public enum TestOnMFMode
    {
        Disabled,
        TestBtn,
        TestBtnOrInsertion,
        TestBtnOrRedFocus,
        None = Disabled,
        Off = Disabled,
        TestBtnOnly = TestBtn
    }
}
