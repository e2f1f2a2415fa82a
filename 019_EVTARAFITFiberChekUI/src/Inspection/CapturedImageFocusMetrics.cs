/*
 * Provides one fixed set of focus metrics taken from a captured image or a microscope frame: both
 * constructors read its ImageMetadata once, and the values never change afterwards.
 */
namespace EVTARA.FIT.FiberChek.UI.Inspection
{
	using System;
	using EVTARA.FIT.FiberChek.Application;
	using EVTARA.FIT.FiberChek.Graphix;
	using EVTARA.FIT.FiberChek.Microscopes;

	internal class CapturedImageFocusMetrics : IFocusMetricsSource
	{
        public CapturedImageFocusMetrics(FCProImage image)
		{
            if (image != null)
            {
                Init(image.Metadata);
            }
            else
            {
                Init(null);
            }
		}

        public CapturedImageFocusMetrics(MicroscopeFrameData frame)
        {
            if (frame != null)
            {
                Init(frame.Metadata);
            }
            else
            {
                Init(null);
            }
        }

	    /// <summary>
	    /// A null image, frame or metadata gives quality NaN and region Center, so readers must
	    /// test for NaN rather than zero.
	    /// </summary>
	    private void Init(ImageMetadata metadata)
	    {
	        if (metadata != null)
	        {
	            CurrentFocusQuality = metadata.FocusQuality;
	            CurrentFocusRegion = metadata.FocusRegion;
	        }
	        else
	        {
	            CurrentFocusQuality = Double.NaN;
	            CurrentFocusRegion = FocusRegion.Center;
	        }
	    }

		#pragma warning disable 67
		public event EventHandler<FocusMetricsEventArgs> NewFocusMetrics;
		#pragma warning restore 67

		public double CurrentFocusQuality { get; private set; }
		/// <summary>
		/// No maximum is available for a stored image, so this is NaN for every instance.
		/// </summary>
		public double CurrentFocusQualityMax { get { return Double.NaN; } }
		public FocusRegion CurrentFocusRegion { get; private set; }
	}
}
