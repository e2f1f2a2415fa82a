/*
 * Handler type of IApplicationServer.PreviewMessageBoxShownRemote.
 */
namespace EVTARA.FIT.FiberChek.Automation.Remoting
{
	public delegate void RemoteMessageBoxEventHandler( object sender, RemoteMessageBoxEventArgs e );
}
