using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Automation
{
	/// <summary>
	/// Represents fields to automatically label a fiber.
	/// This is to be used to populate the UserInfo.FiberID property,
	/// and the results show up in generated reports.
	/// </summary>
	public interface IFiberID : INotifyPropertyChanged
	{
		/// <summary>
		/// Name, Index and Increment together give an automatic fiber label. Each change raises
		/// PropertyChanged.
		/// </summary>
		[ObservableProperty]
		string Name { get; set; }

		[ObservableProperty]
		int Index { get; set; }

		[ObservableProperty]
		int Increment { get; set; }

	}
}
