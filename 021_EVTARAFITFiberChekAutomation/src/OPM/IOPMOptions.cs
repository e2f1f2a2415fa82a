using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Automation.OPM
{
	/// <summary>
	/// The application's power-meter options.
	/// </summary>
	public interface IOPMOptions : INotifyPropertyChanged
	{
		/// <summary>
		/// Whether power readings are stored with the fiber inspection results.
		/// </summary>
		bool LinkReadingsWithFiberAnalysis { get; set; }
	}
}
