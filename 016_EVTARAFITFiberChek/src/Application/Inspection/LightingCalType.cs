/*
 * Enumerates five lighting calibration kinds, Single through Quad plus Nominal, with underlying
 * values 0 to 4.
 */
using System;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	public enum LightingCalType
	{
		Single,
		Double,
		Triple,
		Quad,
		Nominal,
	}
}
