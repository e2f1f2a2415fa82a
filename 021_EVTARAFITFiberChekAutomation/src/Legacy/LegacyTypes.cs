using System;
using System.Runtime.InteropServices;
using EVTARA.FIT.FiberChek.Automation.OPM;

namespace EVTARA.FIT.FiberChek.Automation.Legacy
{
	/// <summary>
	/// The result reported to version 1 clients; -1 means there is none.
	/// </summary>
	[ComVisible( true )]
	public enum TestResult
	{
		Pass,
		Fail
	}

	/// <summary>
	/// The magnification seen by version 1 clients; -1 means none.
	/// </summary>
	[ComVisible( true )]
	public enum Magnification
	{
		Low,
		High
	}

	/// <summary>
	/// The inspected image shown to version 1 clients; NoImage when the image is not frozen.
	/// </summary>
	[ComVisible( true )]
	public enum InspectionImage
	{
		NoImage = -1,
		Low,
		High,
		HighScratchView
	}

	/// <summary>
	/// The autofocus progress and outcome reported to version 1 clients through OnFocusing.
	/// </summary>
	[ComVisible( true )]
	public enum AutoFocusStatus
	{
		Started,
		Passed,
		TimedOut,
		HardwareError,
		LowFocusValue,
		OutOfRange,
		Aborted
	}

	/// <summary>
	/// A power-meter reading with its settings, for version 1 clients.
	/// </summary>
	[Serializable]
	[ComVisible( true )]
	public struct OPMReading
	{
		public double PowerReading;
		public OPMReadingValueType ReadingType;
		public OPMPowerUnits Units;
		public int Wavelength;
		public bool IsAutoWavelength;
		public int Frequency;
	}
}
