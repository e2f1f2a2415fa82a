/*
 * Navigates test grid cells as one flat sequence through a settable index, acting as a test label
 * provider and raising property change notifications.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using EVTARA.FIT.FiberChek.Application.Workflow;

namespace EVTARA.FIT.FiberChek.Application.Jobs
{
	public interface ILinearTestNavigator : ITestLabelProvider, INotifyPropertyChanged
	{
		int CurrentIndex { get; set; }
		ReadOnlyObservableCollection<ITestGridCell> Cells { get; }
	}
}
