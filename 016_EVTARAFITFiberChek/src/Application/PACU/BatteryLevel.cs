/*
 * Six battery levels from zero to five bars; the underlying values 0 to 5 equal the bar count.
 */
namespace EVTARA.FIT.FiberChek.Application.PACU
{
	public enum BatteryLevel
	{
		_0Bars,
		_1Bars,
		_2Bars,
		_3Bars,
		_4Bars,
		_5Bars,
	}
}
