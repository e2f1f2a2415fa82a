/*
 * Extension methods that map the application's DefectType to the COM ParticleKindType and back.
 * Only Chip maps to chip in either direction. Every other value on either side becomes dirt, so
 * any kind other than chip or dirt does not survive a round trip.
 */
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.FiberChek.Inspection.COM;
using JalneTra;

namespace EVTARA.FIT.FiberChek.Inspection
{
    internal static class DefectTypeCOMConverter
    {
        internal static ParticleKindType ToCOM(this DefectType defectType)
        {
            if (defectType == DefectType.Chip)
            {
                return ParticleKindType.WSIParticleChip;
            }
            return ParticleKindType.WSIParticleDirt;
        }

        internal static DefectType FromCOM(this ParticleKindType particleKind)
        {
            if (particleKind == ParticleKindType.WSIParticleChip)
            {
                return DefectType.Chip;
            }
            return DefectType.Dirt;
        }
    }
}
