/*
 * Flattens a managed inspection feature, either a scratch or a defect, into a fixed-layout struct
 * for passing to native code through P/Invoke. CopyFrom copies the radial extents and the per-kind
 * measurements, narrowing each double to Single. It also sets type to say which of the two
 * overlapping payloads holds valid data.
 */
using System;
using System.Runtime.InteropServices;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Inspection;

namespace EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport
{
    /// <summary>
    /// Explicit offsets fix the native layout: Passes sits at 0, three bytes are left unused, three
    /// 4-byte fields follow up to offset 16, and from 16 on the particle and scratch payloads
    /// overlap as a union.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 2)]
    public struct Feature
    {
        [FieldOffset(0)]
        public Byte Passes;

        [FieldOffset(4)]
        public Single MinRadiusUM;

        [FieldOffset(8)]
        public Single MaxRadiusUM;

        [FieldOffset(12)]
        [MarshalAs(UnmanagedType.I4)]
        public FeatureType type;

        [FieldOffset(16)]
        public ParticleData particleData;

        [FieldOffset(16)]
        public ScratchData scratchData;

        /// <summary>
        /// Scratch is tested before Defect, so an object that is both gets the scratch payload.
        /// Input of neither kind leaves type and both payloads as they were. Writing one payload
        /// overwrites the shared bytes of the other, so only the one named by type can be read
        /// back.
        /// </summary>
        public void CopyFrom(Inspection.Feature feature)
        {
            this.MaxRadiusUM = (float)feature.MaxRadialExtent;
            this.MinRadiusUM = (float)feature.MinRadialExtent;
            this.Passes = 0;

            if (feature is Scratch)
            {
                this.type = FeatureType.SCRATCH;
                Scratch scratch = feature as Scratch;
                this.scratchData.IntersectsCore = (byte)(scratch.IntersectsCore ? 1 : 0);
                this.scratchData.LengthUM = (float)scratch.Length;
                this.scratchData.Quality = (float)scratch.Quality;
                this.scratchData.WidthUM = (float)scratch.Width;
                this.scratchData.X1UM = (float)scratch.X1;
                this.scratchData.X2UM = (float)scratch.X2;
                this.scratchData.Y1UM = (float)scratch.Y1;
                this.scratchData.Y2UM = (float)scratch.Y2;
                this.scratchData.Polarity = scratch.ScratchType == Inspection.ScratchType.Dark ? ScratchType.DARK : ScratchType.LIGHT;
            }
            else if (feature is Defect)
            {
                this.type = FeatureType.PARTICLE;
                Defect defect = feature as Defect;
                this.particleData.AreaUM2 = (float)defect.Area;
                this.particleData.DiameterUM = (float)defect.Diameter;
                this.particleData.Kind = defect.DefectType == DefectType.Chip ? ParticleType.CHIP : ParticleType.DIRT;
                this.particleData.MaxRadiusHoleUM = (float)defect.MaxRadialExtent;
                this.particleData.MinRadiusHoleUM = (float)defect.MinRadialExtent;
                this.particleData.XCentroidUM = (float)defect.XCentroid;
                this.particleData.YCentroidUM = (float)defect.YCentroid;
            }
        }
    }
}
