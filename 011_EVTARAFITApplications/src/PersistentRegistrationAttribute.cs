/*
 * Marker attribute that carries no data and applies only to interfaces.
 */
using System;

namespace EVTARA.FIT.Applications
{
	[AttributeUsage(AttributeTargets.Interface)]
	public class PersistentRegistrationAttribute : Attribute
	{
		public PersistentRegistrationAttribute()
		{
		}
	}
}
