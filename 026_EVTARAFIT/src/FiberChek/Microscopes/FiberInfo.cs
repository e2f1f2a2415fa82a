namespace EVTARA.FIT.FiberChek.Microscopes
{
    /// <summary>
    /// The kind and size of fiber a microscope is set up for; focus settings depend on it.
    /// Diameters are in micrometers, 0 when not known.
    /// </summary>
    public class FiberInfo
    {
        /// <summary>
        /// A simplex fiber of 125 micrometers cladding and 9 micrometers core.
        /// </summary>
        public static readonly FiberInfo Simplex = new FiberInfo(FiberType.Simplex, 125.0, 9.0);

        public FiberInfo(FiberType fiberType, double claddingDiameter, double coreDiameter)
        {
            FiberType = fiberType;
            CladdingDiameter = claddingDiameter;
            CoreDiameter = coreDiameter;
        }

        public FiberType FiberType { get; private set; }

        public double CladdingDiameter { get; private set; }

        public double CoreDiameter { get; private set; }

        public override bool Equals(object obj)
        {
            FiberInfo other = obj as FiberInfo;
            return other != null && other.FiberType == FiberType && other.CladdingDiameter == CladdingDiameter && other.CoreDiameter == CoreDiameter;
        }

        public override int GetHashCode()
        {
            return FiberType.GetHashCode() ^ CladdingDiameter.GetHashCode() ^ CoreDiameter.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0} ({1}/{2})", FiberType, CladdingDiameter, CoreDiameter);
        }
    }
}
