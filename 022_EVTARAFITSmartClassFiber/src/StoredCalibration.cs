/*
 * Holds one stored calibration's settings as settable properties. Only the constructor sets a
 * value, giving Name a placeholder so a calibration without a name still shows text.
 */
namespace EVTARA.FIT.SmartClassFiber
{
    public class StoredCalibration
    {
        /// <summary>
        /// Public constant, so other code can compare Name with the same placeholder text the
        /// constructor assigns.
        /// </summary>
        public const string EMPTY_CAL_NAME = "(No Name)";
        public StoredCalibration()
        {
            this.Name = EMPTY_CAL_NAME;
        }
        public int MemorySlot { get; set; }
        public bool Active { get; set; }
        public string Name { get; set; }
        public double UMPP { get; set; }
        public double LowMagExpLive { get; set; }
        public double LowMagExpStill { get; set; }
        public double HighMagExpLive { get; set; }
        public double HighMagExpStill { get; set; }
        public int SortIndex { get; set; }
        public int SupportedFibers { get; set; }
        public double MinFocus { get; set; }
        public double NominalFocus { get; set; }
        public double Gain { get; set; }
        public bool DynamicMPP { get; set; }
        public int AutoFocusOffset { get; set; }
    }
}
