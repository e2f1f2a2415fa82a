using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Microscopes;
using log4net;

namespace EVTARA.FIT.FiberChek.Calibrations.Calibrator
{
	/// <summary>
	/// Wrapper for the exposure finding algorithm.
	/// </summary>
	public class ExposureFinder : IDisposable
	{
        public event Action<LightingCalibrator.ProgressEventArgs> ProgressUpdated;
        private void NotifyProgressUpdated(double? value)
        {
            var e = new LightingCalibrator.ProgressEventArgs(value, LightingCalibrator.ProgressType.Exposure);

            if (this.ProgressUpdated != null)
            {
                this.ProgressUpdated(e);
            }

            // A handler can set Abort on the event args to stop the search; the value is read back
            // after the handlers run.
            m_Abort = e.Abort;
        }


		#region Private fields

		/// <summary>
		/// The whole search gives up after this many milliseconds and reports -1.
		/// </summary>
		private const int EXPOSURECOMPLETE_WAIT = 30000; // 30 seconds
		/// <summary>
		/// The number of bins just below m_LastBin checked for saturation.
		/// </summary>
		private const uint SATURATION_BINS = 5;

		/// <summary>
		/// The highest histogram bin treated as valid; the OV9120 sensor uses 235 instead.
		/// </summary>
		private uint m_LastBin = 255;
		private int m_ImageCount = 0;
		private int m_TargetBin = 0;
		private double m_UpperExposure = 0;
		private double m_LowerExposure = 0;
		private List<ExposureInfo> m_Exposures = new List<ExposureInfo>();

		private AutoResetEvent m_GotPicture = new AutoResetEvent(false);
		private ManualResetEvent m_ExposureComplete = new ManualResetEvent(false);

		private AdjustExposureType m_AdjustExposureType = AdjustExposureType.None;
		private double m_AllowedSaturationPercent = 0;
		private MicroscopeFrameData m_currentFrame = null;
		private ManualResetEvent m_ShutDownEvent = new ManualResetEvent(false);

		private bool m_Abort = false; // used to stop long loop
		private IMicroscope m_Microscope;

		#endregion Private fields
		public delegate double GetCameraExposure();
		public enum AdjustExposureType
		{
			None            //Abort
			, Saturation     //Stop when nice and saturated
			, SaturationPercent	//Stop when reaching certain percentages
			, Target          //Stop when mean is within a range
		}

		#region Private methods

		/// <summary>
		/// IS a given image saturated?
		/// </summary>
		public bool IsSaturated(uint[] bins, long lThreshold)
		{
			bool blRetVal = false;
			// With m_LastBin 255 this compares bins 250 to 255 in neighbouring pairs; m_LastBin
			// must be at least SATURATION_BINS + 1 because of the bins[i - 1] read below.
			for (uint i = m_LastBin - SATURATION_BINS; i < m_LastBin; i++)
			{
				int iBelow = (int)bins[i + 1];
				int iAbove = (int)bins[i];
				// An empty bin just below a filled one is skipped by comparing against the bin one
				// further down.
				if (iAbove == 0 && iBelow != 0)
				{
					iAbove = (int)bins[i - 1];
				}
				int iDiff = iBelow - iAbove;
				// Saturated when a bin holds more than lThreshold pixels above its lower
				// neighbour, i.e. a pile-up at the bright end.
				if (iDiff > lThreshold)
				{
					blRetVal = true;
					break;
				}
			}
			return blRetVal;
		}

		/// <summary>
		/// Is the image greater than a certain percentage saturated?
		/// </summary>
		private bool IsSaturatedPercent(uint[] bins)
		{
			uint i;
			uint iTotal = 0;
			for (i = 0; i <= m_LastBin; i++)
			{
				iTotal += bins[i];
			}
			uint iSaturationCount = 0;
			for (i = m_LastBin - SATURATION_BINS; i <= m_LastBin; i++)
			{
				iSaturationCount += bins[i];
				Logger.DebugFormat("Bin[{0}] = {1}", i, bins[i]);
			}
			// E.g. 2 percent of 300000 pixels gives a threshold of 6000 pixels in the top six
			// bins.
			long lThreshold = (long)(m_AllowedSaturationPercent * iTotal / 100.0);
			Logger.DebugFormat("Saturated Bins {0}, Bins Threshold {1}", iSaturationCount, lThreshold);
			if (m_currentFrame != null && m_currentFrame.Metadata != null && m_currentFrame.Metadata.FiberCircle != null)
			{
				Logger.DebugFormat("Circle X {0} Y {1} Rad {2}", m_currentFrame.Metadata.FiberCircle.XCenter, m_currentFrame.Metadata.FiberCircle.YCenter, m_currentFrame.Metadata.FiberCircle.Radius);
			}
			if (iSaturationCount > lThreshold)
			{
				return true;
			}
			return false;
		}
		private void OnAdjustExposureTarget(Histogram histogram)
		{
			try
			{
				bool bMeanIsTooBig = histogram.Mean > m_TargetBin;
				double dNewExpo = SetExposure(bMeanIsTooBig);
				bool bCanStop = true;
				// Stops only when the bracket has narrowed to 1 or less and the mean is not above
				// the target.
				if (m_UpperExposure - m_LowerExposure > 1)
				{
					bCanStop = false;
				}
				else
				{
					if (bMeanIsTooBig)
					{
						bCanStop = false;
					}
				}
				// A new exposure outside the open bracket means it can shrink no further, so the
				// search ends either way.
				if (m_LowerExposure < dNewExpo  // if dNewExpo is in between we are not saturating
					&& dNewExpo < m_UpperExposure)
				{
					if (!bCanStop)
					{
						m_ImageCount = 0; // go back to starting
					}
					else
					{
						m_ExposureComplete.Set();
						m_AdjustExposureType = AdjustExposureType.None;
					}
				}
				else
				{
					m_ExposureComplete.Set();
					m_AdjustExposureType = AdjustExposureType.None;
				}
				Logger.DebugFormat("Lower exposure {0:f2}, Upper exposure {1:f2}, Actual new exposure {2:f2}", m_LowerExposure, m_UpperExposure, dNewExpo);
				// Maps a bracket width of 100 to 0 and 0 to 100 on an exponential curve, so
				// progress speeds up as it narrows.
				var progress =
					100 * (Math.Exp((100.0 - (m_UpperExposure - m_LowerExposure)) / 100.0) - 1) / (Math.E - 1);
				this.NotifyProgressUpdated(progress);
				Logger.Debug("Progress = " + progress.ToString());
			}
			catch
			{ }
		}

		private void OnAdjustExposure(uint[] histogramBins)
		{
			try
			{
				bool bIsSaturated = IsSaturated(histogramBins, 500);
				double dNewExpo = SetExposure(bIsSaturated);
				// While nothing below saturation has been seen, the lower bound stays 0 and the
				// search keeps going.
				if (m_LowerExposure == 0 || (m_LowerExposure < dNewExpo  // if dNewExpo is in between we are not saturating
					&& dNewExpo < m_UpperExposure
					&& ((m_UpperExposure - m_LowerExposure) > 1)))
				{
					// Resetting the count makes the next ten frames be skipped, so the camera
					// settles at the new exposure.
					m_ImageCount = 0; // go back to starting
				}
				else
				{
					m_ExposureComplete.Set();
					m_AdjustExposureType = AdjustExposureType.None;
				}
				Logger.DebugFormat("Lower exposure {0:f2}, Upper exposure {1:f2}, Actual new exposure {2:f2}, IsSaturation {3}", m_LowerExposure, m_UpperExposure, dNewExpo, bIsSaturated);
				var progress = 100.0 - (m_UpperExposure - m_LowerExposure);
				this.NotifyProgressUpdated(progress);
				Logger.Warn("Progress = " + progress.ToString());
			}
			catch
			{ }
		}

		private void OnAdjustExposureSaturationPercent(uint[] bins)
		{
			try
			{
				bool bIsSaturated = IsSaturatedPercent(bins);
				if (bIsSaturated)
				{
					// A saturated frame within an already narrow bracket widens it, 5 down and 2
					// up, kept within 0 to 100, so the search can back off.
					if ((m_UpperExposure - m_LowerExposure) <= 1)
					{

						// expand the limits
						m_LowerExposure -= 5;
						if (m_LowerExposure < 0)
						{
							m_LowerExposure = 0;
						}
						m_UpperExposure += 2;
						if (m_UpperExposure > 100)
						{
							m_UpperExposure = 100;
						}
					}
				}
				double dNewExpo = SetExposure(bIsSaturated);
				Logger.DebugFormat("Lower exposure {0:f2}, Upper exposure {1:f2}, Actual new exposure {2:f2}", m_LowerExposure, m_UpperExposure, dNewExpo);

				// Only a non-saturated frame with a bracket of 1 or less ends the search.
				if (Math.Abs(m_UpperExposure - m_LowerExposure) > 1 || bIsSaturated)
				{
					m_ImageCount = 0; // go back to starting
				}
				else
				{
					m_AdjustExposureType = AdjustExposureType.None;
					m_ExposureComplete.Set();

				}
				var progress =
					100 * (Math.Exp((100.0 - (m_UpperExposure - m_LowerExposure)) / 100.0) - 1) / (Math.E - 1);
				this.NotifyProgressUpdated(progress);
				Logger.Debug("Progress = " + progress.ToString());
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}
		}
		#endregion Private methods

		/// <summary>
		/// Callback from microscopes
		/// </summary>
		/// <param name="obj"></param>
		public void m_Microscope_NewVideoFrame(MicroscopeFrameData obj)
		{
			// trying to get past washed out images
			if (m_ImageCount++ > 10)
			{
				m_currentFrame = obj;
				m_GotPicture.Set();
			}
		}

		public double GetExposure()
		{
			return m_Microscope.Exposure;
		}

		/// <summary>
		/// Record history, calculate and set the new exposure in the microscope
		/// </summary>
		private double SetExposure(bool IsSaturated)
		{
			double dActualExpo = GetExposure();
			m_Exposures.Add(new ExposureInfo(dActualExpo, 0, IsSaturated));
			if (IsSaturated)
			{
				// A saturated reading of 0 would collapse the bracket, so 100 is used instead.
				m_UpperExposure = dActualExpo > 0 ? dActualExpo : 100;
			}
			else
			{
				m_LowerExposure = dActualExpo;
			}

			double dNewExpo = (m_LowerExposure + m_UpperExposure) / 2;
			// Once the bracket is 1 or less, the new exposure steps just above the lower bound
			// rather than the midpoint.
			if (m_UpperExposure - m_LowerExposure <= 1)
			{
				dNewExpo = m_LowerExposure + .1;
			}

			m_Microscope.Exposure = dNewExpo;
			// The value read back may differ from the one set, and the bracket checks use the
			// read-back value.
			return m_Microscope.Exposure;
		}

		/// <summary>
		/// Calculates a more reasonable guess
		/// </summary>
		public double GuessStartExposure(double dExposure)
		{
			double dNewExpo = (m_LowerExposure + m_UpperExposure) / 2;

			// Try to pick between the last exposure and this new value to get
			// the best convergence
			// Ideally, this would open a window, and the new dStartExposure would be
			// in the middle, but that seems to be not the case. Maybe the dStartExpure value we get
			// is screwed.
			if (m_UpperExposure - dExposure > dExposure - m_LowerExposure)
			{
				// closer to the bottom half, so we make this one half farther away to get more even look
				dNewExpo = Math.Min(dExposure * 1.1, m_LowerExposure + .9 * (m_UpperExposure - m_LowerExposure));
			}
			else
			{
				// go back half the distance in between
				dNewExpo = Math.Max(dExposure * 0.9, m_LowerExposure + .1 * (m_UpperExposure - m_LowerExposure));
			}

			return dNewExpo;
		}

		/// <summary>
		/// Start the finder in auto mode.
		/// </summary>
		/// <param name="exposure"></param>
		public void StartAdjustExposure(ref double exposure)
		{
			StartAdjustExposure(ref exposure, AdjustExposureType.Saturation);
		}

		/// <summary>
		/// Waits for one full calibration to complete
		/// </summary>
		private bool StartAdjustExposure(ref double exposure, AdjustExposureType exposureType)
		{
			var exposureIsComplete = false;
			try
			{
				this.NotifyProgressUpdated(0);
				if (m_Abort)
				{
					exposure = -1;
					return exposureIsComplete;
				}

				m_LowerExposure = 0;
				m_UpperExposure = 100;

				m_Microscope.Exposure = GuessStartExposure(exposure);
				// A short pause so the new exposure takes effect before frames are counted.
				Thread.Sleep(100);

				m_ImageCount = 0; // go back to starting
				m_AdjustExposureType = exposureType;

				m_Exposures.Clear();

				uint[] bins = null;
				m_ExposureComplete.Reset();

				if (m_Microscope != null)
				{
					m_Microscope.NewVideoFrame += m_Microscope_NewVideoFrame;
				}
				DateTime dtStart = DateTime.Now;

				while (!m_Abort)
				{
					if (m_GotPicture.WaitOne(100, false) && m_currentFrame != null)
					{
						// Frames arrive through the event while this loop runs, so the message
						// queue is pumped to keep the UI responsive.
						Application.DoEvents();

						bins = m_currentFrame.RawBins;

						switch (m_AdjustExposureType)
						{
							case AdjustExposureType.Saturation:
								OnAdjustExposure(bins);
								break;
							case AdjustExposureType.SaturationPercent:
								OnAdjustExposureSaturationPercent(bins);
								break;
							case AdjustExposureType.Target:
								OnAdjustExposureTarget(new Histogram(bins));
								break;
							default:
								break;
						}
						if (m_ExposureComplete.WaitOne(10, false))
						{
							Application.DoEvents();
							exposureIsComplete = true;
							exposure = m_Microscope.Exposure;
							break;
						}
						// The frame is cleared so the same image is not processed twice.
						m_currentFrame = null;
						bins = null;
						if (m_ShutDownEvent.WaitOne(10))
						{
							break;
						}
					}
					else
					{
						Application.DoEvents();
						if (m_ShutDownEvent.WaitOne(10))
						{
							break;
						}
					}

					if ((DateTime.Now - dtStart).TotalMilliseconds > EXPOSURECOMPLETE_WAIT)
					{
						m_Abort = true;
						exposure = -1;
						break;
					}

					if (m_Abort)
					{
						exposure = -1;
					}

					Application.DoEvents();
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}
			finally
			{
				// Always unhooks, so later frames do not reach a finished finder.
				m_Microscope.NewVideoFrame -= m_Microscope_NewVideoFrame;
			}
			return exposureIsComplete;
		}

		/// <summary>
		/// Waits for one full calibration to complete
		/// </summary>
		/// <param name="dAllowedSaturationPercent">Allowed Saturated Percentage</param>
		/// <param name="exposure"></param>
		public void StartAdjustExposure(double dAllowedSaturationPercent, ref double exposure)
		{
			try
			{
				this.NotifyProgressUpdated(0);
				if (m_Abort)
				{
					exposure = -1;
					return;
				}

				m_AllowedSaturationPercent = dAllowedSaturationPercent;
				m_LowerExposure = 0;
				m_UpperExposure = 100;
				m_ImageCount = 0; // go back to starting
				m_Exposures.Clear();

				// Exposure comes back as -1 when the search was aborted or timed out.
				if (StartAdjustExposure(ref exposure, AdjustExposureType.SaturationPercent) && exposure != -1)
				{
					exposure = m_Microscope.Exposure;
				}
			}
			catch
			{ }
		}

		public void StartAdjustExposure(int targetBin, ref double exposure)
		{
			try
			{
				this.NotifyProgressUpdated(0);
				if (m_Abort)
				{
					exposure = -1;
					return;
				}

				m_TargetBin = targetBin;
				m_LowerExposure = 0;
				m_UpperExposure = 100;
				double dStartExpo = GuessStartExposure(exposure);

				m_Microscope.Exposure = dStartExpo;

				m_ImageCount = 0; // go back to starting
				m_Exposures.Clear();

				if (StartAdjustExposure(ref exposure, AdjustExposureType.Target) && exposure != -1)
				{
					exposure = m_Microscope.Exposure;
				}
			}
			catch
			{ }
		}

		#region IDisposable Members

		public void Dispose()
		{
			m_Abort = true;
			// Releasing both events lets a waiting loop exit without waiting out the timeout.
			m_ExposureComplete.Set(); //so that thread can be released to run to completion
			m_ShutDownEvent.Set();
		}

		#endregion IDisposable Members

		#region Construction/initialization

		/// <summary>
		/// Sets the microscope.  Reads the last bin on the
		/// microscope.
		/// </summary>
		/// <param name="microscope"></param>
		public ExposureFinder(IMicroscope microscope)
		{
			m_Microscope = microscope;

			if (m_Microscope != null)
			{
				if (m_Microscope.Sensor == "OV9120")
				{
					m_LastBin = 235;
				}
			}
		}
		#endregion Construction/initialization

		/// <summary>
		/// Our own logger.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(ExposureFinder));

	}
}
