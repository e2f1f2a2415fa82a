/*
 * Calibration with observable settings raised through INotifyPropertyChanged: a sort index, plus
 * an IsActive flag kept only for compatibility.
 */
using System;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	public interface IConfigurableCalibration : ICalibration, INotifyPropertyChanged
	{
		[ObservableProperty, Obsolete( "This is a no-op, and is no longer supported as of FiberChekPRO version 2.3" )]
		bool IsActive { get; set; }
		[ObservableProperty]
		int SortIndex { get; set; }

	}
}
