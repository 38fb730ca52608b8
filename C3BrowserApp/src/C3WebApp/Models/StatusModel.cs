/*
 * Pairs the host application state with the Ethernet connection state for status replies.
 */
using AppFrameWork;

namespace C3WebApp.Models
{
	public class StatusModel
	{
		public HostState AppState;
		public EthernetConnectionState ConnectionState;

		public StatusModel(HostState appState, EthernetConnectionState connectionState)
		{
			AppState = appState;
			ConnectionState = connectionState;
		}
	}
}
