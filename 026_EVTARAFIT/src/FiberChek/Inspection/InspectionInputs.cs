/*
 * Bundles what one inspection needs: a profile plus either a live microscope or stored low and
 * high magnification images or image files. Each public constructor rejects a null profile and
 * requires at least one image source. It then derives MagType from the sources that were given and
 * sets MicroscopeType, either by converting the microscope's own type or by fixing it to DOLPHIN
 * for stored images. Profile, source and MagType have protected setters, so only constructors or
 * subclasses change them, while the centration and view options stay settable by callers.
 */
using System;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Inspection.PInvokeSupport;
using EVTARA.FIT.FiberChek.Profiles;

namespace EVTARA.FIT.FiberChek.Inspection
{
    /// <summary>
    /// This class provides a simple interface to pass in all of the inputs for an inspection.
    /// </summary>
    public class InspectionInputs
    {
        /// <summary>
        /// Leaves every property at its default so a subclass can assign them through the protected
        /// setters.
        /// </summary>
        protected InspectionInputs()
        {
        }
        
        public InspectionInputs(InspectionProfile profile, IMicroscope microscope, InspectionMagType magType)
        {
            if (profile == null)
                throw new ArgumentNullException("The inspection profile cannot be null");
            if (microscope == null)
                throw new ArgumentNullException("The microscope cannot be null");

            Profile = profile;
            Microscope = microscope;
            MagType = magType;
            // MicroscopeType is converted once here from the microscope's own type; the
            // stored-image constructors never set Microscope, so it stays null there.
            MicroscopeType = CLibSupport.ConvertMicroscopeType(microscope.MicroscopeType);
        }

        /// <summary>
        /// Defaults to inspecting both magnifications.
        /// </summary>
        public InspectionInputs(InspectionProfile profile, IMicroscope microscope) : this(profile, microscope, InspectionMagType.Both)
        {
        }

        public InspectionInputs(InspectionProfile profile, MicroscopeFrameData lowMagImage, MicroscopeFrameData highMagImage)
        {
            if (profile == null)
                throw new ArgumentNullException("The inspection profile cannot be null");
            if (lowMagImage == null && highMagImage == null)
                throw new ArgumentNullException("The low mag and high mag images cannot both be null");

            Profile = profile;
            LowMagImage = lowMagImage;
            HighMagImage = highMagImage;
            // MagType is built with OR: a low image sets Low, and a high image adds High, so
            // passing only a high image leaves MagType as High alone.
            if (LowMagImage != null)
                MagType = InspectionMagType.Low;
            if (HighMagImage != null)
                MagType |= InspectionMagType.High;
            //Disable centration test for image comparison since the boundaries data is not reliable
            EnableCentrationTest = false;
            MicroscopeType = PInvokeSupport.MicroscopeType.DOLPHIN;
        }

        /// <summary>
        /// Mirrors the image constructor but keeps file paths instead; either path may be null as
        /// long as the other is not.
        /// </summary>
        public InspectionInputs(InspectionProfile profile, string lowMagFile, string highMagFile)
        {
            if (profile == null)
                throw new ArgumentNullException("The inspection profile cannot be null");
            if (lowMagFile == null && highMagFile == null)
                throw new ArgumentNullException("The low mag and high mag files cannot both be null.");

            Profile = profile;
            LowMagFile = lowMagFile;
            HighMagFile = highMagFile;
            if (LowMagFile != null)
                MagType = InspectionMagType.Low;
            if (HighMagFile != null)
                MagType |= InspectionMagType.High;
            //Disable centration test for image comparison since the boundaries data is not reliable
            EnableCentrationTest = false;
            MicroscopeType = PInvokeSupport.MicroscopeType.DOLPHIN;
        }

        public InspectionProfile Profile { get; protected set; }
        public IMicroscope Microscope { get; protected set; }
        public InspectionMagType MagType { get; protected set; }
        public MicroscopeFrameData LowMagImage { get; set; }
        public MicroscopeFrameData HighMagImage { get; set; }
        public string LowMagFile { get; protected set; }
        public string HighMagFile { get; protected set; }
        public bool GenerateScratchView { get; set; }
        public bool P5000iDoEntireFOV { get; set; }
        public bool EnableCentrationTest { get; set; }
        public double HorizontalCentrationLimit { get; set; }
        public double VerticalCentrationLimit { get; set; }
        public int? RadialCentrationLimitUM { get; set; }
        public PInvokeSupport.MicroscopeType MicroscopeType { get; set; }
    }
}
