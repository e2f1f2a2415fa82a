/*
 * Holds accumulators for particle and scratch counts, each with a paired second accumulator, plus
 * a total count, all starting at zero.
 */
namespace EVTARA.FIT.FiberChek.Archive
{
    internal class ZoneStatistics
    {
        public double m_dParticleCountSum = 0;
        public double m_dParticleCountSum2 = 0;
        public double m_dScratchCountSum = 0;
        public double m_dScratchCountSum2 = 0;
        public long m_lTotalCount = 0;
    }
}
