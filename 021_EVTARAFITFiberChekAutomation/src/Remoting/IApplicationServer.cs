using System;

namespace EVTARA.FIT.FiberChek.Automation.Remoting
{
	/// <summary>
	/// The server side of an application reached through remoting. It adds what a client needs
	/// beyond IApplication: collection servers, process details, connection notices, remote
	/// message boxes and API-usage reports.
	/// </summary>
	public interface IApplicationServer : IApplication
	{
		/// <summary>
		/// Returns a server for the named collection property of a server-side object.
		/// </summary>
		IReadOnlyObservableCollectionServer<T> GetCollectionServer<T>( object serverSideObject, string collectionName );

		int ProcessID { get; }
		string ExePath { get; }

		void OnClientConnected();
		/// <summary>
		/// Tells the server which kind of application the client is (an AppType name).
		/// </summary>
		void OnClientConnected( string remoteAppType );
		void OnClientDisconnected();

		/// <summary>
		/// The remote form of PreviewMessageBoxShown; the handler writes its answer back into the args.
		/// </summary>
		event RemoteMessageBoxEventHandler PreviewMessageBoxShownRemote;

		/// <summary>
		/// Records a use of the automation API: "_APICALL_", interface, member, once flag, two caller
		/// kinds, then the call's arguments.
		/// </summary>
		void APICall( params string[] args );
	}
}
