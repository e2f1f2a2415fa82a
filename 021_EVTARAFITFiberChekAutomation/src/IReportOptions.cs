/*
 * Observable report settings: the archive folder, layout, file format, display, method and two
 * flags. They also hold an auto-naming pattern of field IDs joined by a FieldSeparator, with
 * FileNameExample as a read-only observable property.
 */
using System.ComponentModel;
using EVTARA.FIT.FiberChek.Automation.Inspection;

namespace EVTARA.FIT.FiberChek.Automation
{
	public interface IReportOptions : INotifyPropertyChanged
	{
		[ObservableProperty]
		string ArchiveDirectory { get; set; }

		[ObservableProperty]
		ReportLayout Layout { get; set; }

		[ObservableProperty]
		ReportFileFormat FileFormat { get; set; }

		[ObservableProperty]
		ReportDisplay DisplayAfterArchive { get; set; }

		[ObservableProperty]
		ReportingMethod Method { get; set; }

		[ObservableProperty]
		bool SaveSupportFiles { get; set; }

		[ObservableProperty]
		bool EnableScratchView { get; set; }

		IImmutableArray<string> AvailableAutoNamingFieldIDs { get; }
		/// <summary>
		/// The pattern is read and written as a whole string array. To change one field, get the
		/// array, edit it, and pass it back to SetAutoNamingPattern.
		/// </summary>
		string[] GetAutoNamingPattern();
		void SetAutoNamingPattern( string[] pattern );

		[ObservableProperty]
		FieldSeparator AutoNamingSeparator { get; set; }

		[ObservableProperty]
		string FileNameExample { get; }

	}
}
