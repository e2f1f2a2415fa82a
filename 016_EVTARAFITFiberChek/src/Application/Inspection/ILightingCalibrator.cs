/*
 * Contract for a live calibrator bound to one microscope. It exposes the circle finder, histogram
 * calculator, histogram processor and exposure finder it works with, raises an event for each
 * processed video frame and, through ILiveHistogramSource, for each live histogram. Live
 * processing can be switched on or off, and WaitForNextLiveFrame takes a timeout and returns a
 * bool. It is disposable.
 */
using System;
using Graphix = EVTARA.FIT.FiberChek.Graphix;
using Microscopes = EVTARA.FIT.FiberChek.Microscopes;



namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	/// <summary>
	/// Interface for an object that allows manual setting of the microscope settings.
	/// </summary>
	public interface ILightingCalibrator : ILiveHistogramSource, IDisposable
	{
		Microscopes.IMicroscope Microscope { get; }

		ICircleFinder CircleFinder { get; }

		IHistogramCalculator HistogramCalculator { get; }

		IHistogramProcessor HistogramProcessor { get; }

		IExposureFinder ExposureFinder { get; }

		event Action<Microscopes.MicroscopeFrameData> NewVideoFrameProcessed;

		bool IsLiveProcessingEnabled { get; set; }

		Microscopes.MicroscopeFrameData LastLiveFrameRaw { get; }

		bool WaitForNextLiveFrame(int timeout);

	}
}
