namespace EVTARA.FIT.FiberChek.Inspection.PInvokeSupport
{
    /// <summary>
    /// Preset OPTICAL_SYSTEM values. Each pairs two numbers with one of the distortionMask
    /// constants below.
    /// </summary>
    public class CLibFocusSupportedOptics
    {
        #region field declarations

        // distortionMask values for FocusSoft.  Added to datasheets on a1760_10n.
        const int SCF_Bin1_Skip1 = 0x0;     // SCF binned, focus reported in both High-mag and Low-mag, Skip no line for distortion calc
        /// <summary>
        /// The mask values are 0, 1 and 2, and each name spells out the binning and skip setting it
        /// stands for.
        /// </summary>
        const int Legacy_Bin1_Skip0 = 0x1;  // Legacy binned, focus reported in both High-mag and Low-mag, Skip no line for distortion calc
        const int Legacy_Bin0_Skip0 = 0x2;  // Legacy NOT binned, focus reported in High-mag and Low-mag.  Skip no line for distortion calc

        /// <summary>
        /// These are public mutable static fields, so reassigning one changes it for every caller.
        /// </summary>
        public static OPTICAL_SYSTEM Probe_SCF = new OPTICAL_SYSTEM(602, 344, SCF_Bin1_Skip1);
        public static OPTICAL_SYSTEM Sturgeon_400X = new OPTICAL_SYSTEM(726, -130, SCF_Bin1_Skip1);
        public static OPTICAL_SYSTEM Sturgeon_400X_LONG = new OPTICAL_SYSTEM(659, 214, SCF_Bin1_Skip1);
        public static OPTICAL_SYSTEM Sturgeon_200X = new OPTICAL_SYSTEM(622, 368, SCF_Bin1_Skip1);
        public static OPTICAL_SYSTEM Sturgeon_80X = new OPTICAL_SYSTEM(611, 161, SCF_Bin1_Skip1);
        
        /// <summary>
        /// The same two numbers as Probe_SCF, differing only in the mask.
        /// </summary>
        public static OPTICAL_SYSTEM Probe_Legacy = new OPTICAL_SYSTEM(602, 344, Legacy_Bin0_Skip0);
        public static OPTICAL_SYSTEM Probe_Legacy_AB = new OPTICAL_SYSTEM(601, 344, Legacy_Bin1_Skip0);
        public static OPTICAL_SYSTEM Benchtop_400X = new OPTICAL_SYSTEM(726, -130, Legacy_Bin0_Skip0);
        public static OPTICAL_SYSTEM Benchtop_400X_LONG = new OPTICAL_SYSTEM(659, 214, Legacy_Bin0_Skip0);
        public static OPTICAL_SYSTEM Benchtop_200X = new OPTICAL_SYSTEM(622, 368, Legacy_Bin0_Skip0);
        public static OPTICAL_SYSTEM Benchtop_80X = new OPTICAL_SYSTEM(611, 161, Legacy_Bin0_Skip0);
        /// <summary>
        /// The AB variants use Legacy_Bin1_Skip0, while the plain Benchtop entries use
        /// Legacy_Bin0_Skip0.
        /// </summary>
        public static OPTICAL_SYSTEM Benchtop_AB_400X = new OPTICAL_SYSTEM(726, -130, Legacy_Bin1_Skip0);
        public static OPTICAL_SYSTEM Benchtop_AB_400X_LONG = new OPTICAL_SYSTEM(659, 213, Legacy_Bin1_Skip0);
        public static OPTICAL_SYSTEM Benchtop_AB_200X = new OPTICAL_SYSTEM(622, 368, Legacy_Bin1_Skip0);
        public static OPTICAL_SYSTEM Benchtop_AB_80X = new OPTICAL_SYSTEM(611, 161, Legacy_Bin1_Skip0);
        #endregion
    }
}
