/*
 * Enumerates four connection kinds; the enum itself carries no connection logic.
 */
namespace EVTARA.FIT.Logging.Viewer
{
	public enum ConnectionType
	{
		DotNetIPC,
		AndroidADB,
		UdpBinary,
		TcpBinary,
	}
}
