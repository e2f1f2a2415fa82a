/*
 * Distinguishes integer from decimal numbers, with underlying values 0 and 1.
 */
using System;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
	public enum NumberType
	{
		Integer,
		Decimal,
	}
}
