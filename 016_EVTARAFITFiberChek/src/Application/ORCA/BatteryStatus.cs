/*
 * Five battery states, used as nullable values by the ORCA and PACU device interfaces.
 */
namespace EVTARA.FIT.FiberChek.Application.ORCA
{
	public enum BatteryStatus
	{
		Charging,
		Discharging,
		ChargeComplete,
		NoBattery,
		Error,
	}
}
