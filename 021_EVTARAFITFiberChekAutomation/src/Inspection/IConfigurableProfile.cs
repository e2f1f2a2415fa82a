using System;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	/// <summary>
	/// Represents a Profile that can be added to or removed from a Microscope instance.
	/// </summary>
	public interface IConfigurableProfile : IProfile, INotifyPropertyChanged
	{
		/// <summary>
		/// This is a no-op, and is no longer supported as of FiberChekPRO version 2.3
		/// </summary>
		[ObservableProperty, Obsolete( "This is a no-op, and is no longer supported as of FiberChekPRO version 2.3" )]
		bool IsActive { get; set; }

		/// <summary>
		/// Sets the display order among the profiles.
		/// </summary>
		[ObservableProperty]
		int SortIndex { get; set; }

	}
}
