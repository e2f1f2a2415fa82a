using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;

namespace EVTARA.FIT.FiberChek.Inspection
{
    /// <summary>
    /// Base for engines that turn a low and high magnification image pair into raw results;
    /// subclasses fill the results and high-mag glass values in Execute.
    /// </summary>
    public abstract class RawInspectionEngineBase
    {
        /// <summary>
        ///   Feature map region is the feature (particle and scratch (whole fiber) map)
        ///                   Fiber Outer Edge EOF----------------|
        ///                                                        | 
        ///                                        CORE BOF-----|  | 
        ///                                      cladding BOF--||--|  
        ///                                                   ||    | 
        ///                                                   XXXXXX--|
        ///                                   Coordinate (0,0)   |   |
        ///                                                      |   |
        ///                                        fiber feature |   v
        ///                                          map region  |  
        ///                                          ------------
        ///
        /// row,column
        /// the following data elements are not necessarily updated until this method is called
        /// 
        /// Glass Center X (pixels), Y (pixels)
        /// UMPerPixel
        /// HoleDiameter
        /// CoreSaturationPercent
        /// EpoxyRingGap
        /// 
        /// Features collection is updated
        /// </summary>
        public abstract void Execute();

        /// <summary>
        /// Stores the inputs only; result and glass properties keep their defaults until Execute
        /// runs.
        /// </summary>
        public RawInspectionEngineBase(InspectionProfile profile, MicroscopeFrameData lowMagImage, MicroscopeFrameData highMagImage)
        {
            Profile = profile;
            LowMagImage = lowMagImage;
            HighMagImage = highMagImage;
        }

        /// <summary>
        /// Gets the profile
        /// </summary>
        public InspectionProfile Profile { get; protected set; }

        /// <summary>
        /// Gets the low mag image
        /// </summary>
        public MicroscopeFrameData LowMagImage { get; protected set; }

        /// <summary>
        /// Gets the high mag image
        /// </summary>
        public MicroscopeFrameData HighMagImage { get; protected set; }

        /// <summary>
        /// Gets the low mag results
        /// </summary>
        public virtual RawInspectionResult LowMagResult { get; protected set; }

        /// <summary>
        /// Gets the high mag results
        /// </summary>
        public virtual RawInspectionResult HighMagResult { get; protected set; }

        /// <summary>
        /// Gets the high mag glass X center
        /// </summary>
        public double HighMagGlassXCenter { get; protected set; }

        /// <summary>
        /// Gets the high mag glass Y center
        /// </summary>
        public double HighMagGlassYCenter { get; protected set; }

        /// <summary>
        /// Gets the high mag glass radius
        /// </summary>
        public double HighMagGlassRadius { get; protected set; }

        /// <summary>
        /// Gets the scratch sensitivity value
        /// </summary>
        public double ScratchSensitivity { get; protected set; }
    }
}
