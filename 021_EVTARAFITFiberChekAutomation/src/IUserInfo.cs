using System.Collections.Generic;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Automation
{
	/// <summary>
	/// Represents test information about the environment, operators, connections, etc.
	/// </summary>
	public interface IUserInfo : INotifyPropertyChanged
	{
		/// <summary>
		/// Every observable field raises PropertyChanged when it is set.
		/// </summary>
		[ObservableProperty]
		string Company { get; set; }
		[ObservableProperty]
		string Address { get; set; }

		// The document says this is the file path of the logo.
		// But its actually the base 64 encoding of the JPEG image.
		// (as of v1.2.0.290)
		[ObservableProperty]
		string CompanyLogo { get; set; }
		[ObservableProperty]
		string Customer { get; set; }
		[ObservableProperty]
		string Location { get; set; }
		[ObservableProperty]
		string Operator { get; set; }
		[ObservableProperty]
		string OperatorID { get; set; }
		[ObservableProperty]
		string JobID { get; set; }
		[ObservableProperty]
		string CableID { get; set; }
		[ObservableProperty]
		string ConnectorID { get; set; }
		[ObservableProperty]
		string JobComments { get; set; }
		IFiberID FiberID { get; }

		/// <summary>
		/// Custom fields are addressed by name. Use AddCustomField to create a field and
		/// SetCustomFieldValue to change an existing one.
		/// </summary>
		IEnumerable<string> GetCustomFieldNames();
		string GetCustomFieldValue( string fieldName );
		void SetCustomFieldValue( string fieldName, string fieldValue );
		void AddCustomField( string fieldName, string fieldValue );
		void RemoveCustomField( string fieldName );
	}
}
