/*
 * Builds one PacuDeviceHost for each binary message stream reported by an inner discovery and
 * republishes the TCP device streams those hosts find as a single flat discovery of message
 * streams. Adding a host configures it, unlocks it, attaches its events, registers it and then
 * starts its connections. Removing a host disposes it, detaches its events, unregisters it and
 * raises removal for the streams it still lists.
 */
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Communication.Streams;
using EVTARA.FIT.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.SmartClassFiber
{
	public class PacuDevHostDiscovery : DiscoveryBase<PacuDeviceHost, string>, IDiscovery<IMessageStream<byte[]>>
	{
		private ILogger Logger = LoggingService.GetLogger(typeof(PacuDevHostDiscovery));

		private IDiscovery<ISCFBinaryMsgStream> _msgStreamDisco;
		private WifiIPAddressWatcher _ipAddressWatcher;
        
		private int _bufferSize;
		private bool _useByteArrayPool;

		public PacuDevHostDiscovery(IDiscovery<ISCFBinaryMsgStream> msgStreamDisco, WifiIPAddressWatcher ipAddressWatcher = null)
			: this(msgStreamDisco, ipAddressWatcher, 0, TCPDeviceStreamDiscovery.UseByteArrayPool)
		{
		}

		/// <param name="bufferSize">Receive and send buffer size of the module streams (0 keeps the default).</param>
		/// <param name="useByteArrayPool">Whether the module streams read into pooled arrays.</param>
		public PacuDevHostDiscovery(IDiscovery<ISCFBinaryMsgStream> msgStreamDisco, WifiIPAddressWatcher ipAddressWatcher, int bufferSize, bool useByteArrayPool)
			: base((PacuDeviceHost d) => (string)d.ConnectionPathID)
		{
			_bufferSize = bufferSize;
			_useByteArrayPool = useByteArrayPool;
			_msgStreamDisco = msgStreamDisco;
			_ipAddressWatcher = ipAddressWatcher;

			// Streams found by these hosts before anyone subscribes are not announced by event and
			// show up only through GetAvailableItems.
			foreach (var stream in msgStreamDisco.GetAvailableItems())
			{
				AddMsgStream(stream);
			}

			msgStreamDisco.ItemArrived += new EventHandler45<ISCFBinaryMsgStream>(msgStreamDisco_ItemArrived);
			msgStreamDisco.ItemRemoved += new EventHandler45<ISCFBinaryMsgStream>(msgStreamDisco_ItemRemoved);
		}

		private void msgStreamDisco_ItemArrived(object sender, ISCFBinaryMsgStream e)
		{
			AddMsgStream(e);
		}

		private void msgStreamDisco_ItemRemoved(object sender, ISCFBinaryMsgStream e)
		{
			RemoveMsgStream(e);
		}

		private void AddMsgStream(ISCFBinaryMsgStream msgStream)
		{
			if (!Items.ContainsKey(msgStream.ConnectionString))
			{
				// GetIPAddress is passed as a delegate, so the host gets the address current at
				// the moment it calls it.
				var devHost = new PacuDeviceHost(new SCFDeviceInterfaceBase(msgStream), GetIPAddress);
				// Options and handlers are set before InitConnections so that streams found while
				// connecting get these settings and are reported.
				devHost.SetModuleStreamOptions(_bufferSize, _useByteArrayPool);
				devHost.TryUnlock();
				devHost.ItemArrived += new EventHandler45<TCPDeviceStream>(devHost_ItemArrived);
				devHost.ItemRemoved += new EventHandler45<TCPDeviceStream>(devHost_ItemRemoved);
				AddItem(devHost);
				devHost.InitConnections();
			}
		}

		private void RemoveMsgStream(ISCFBinaryMsgStream msgStream)
		{
			if (Items.ContainsKey(msgStream.ConnectionString))
			{
				var devHost = Items[msgStream.ConnectionString];

				// The counts before and after Dispose are only logged.
				var count = devHost.GetAvailableItems().Count();
				Logger.Debug("Disposing PacuDeviceHost, device count = {0}...", count);
				devHost.Dispose();
				count = devHost.GetAvailableItems().Count();
				Logger.Debug("Disposed PacuDeviceHost, device count = {0}", count);
				devHost.ItemArrived -= new EventHandler45<TCPDeviceStream>(devHost_ItemArrived);
				devHost.ItemRemoved -= new EventHandler45<TCPDeviceStream>(devHost_ItemRemoved);
				// Captured before RemoveItem, after the host's handlers are detached, so the loop
				// below is the only path by which these streams reach this class's ItemRemoved.
				var devStreams = devHost.GetAvailableItems().ToArray();
				RemoveItem(devHost);

				//trigger ItemRemoved event if it hasn't already been raised
				foreach (var stream in devStreams)
				{
					devHost_ItemRemoved(this, stream);
				}
			}
		}

		public event EventHandler45<IMessageStream<byte[]>> ItemArrived;

		private void devHost_ItemArrived(object sender, TCPDeviceStream e)
		{
			Logger.Debug("devHost_ItemArrived");
			if (ItemArrived != null)
			{
				ItemArrived(this, e);
			}
		}

		public event EventHandler45<IMessageStream<byte[]>> ItemRemoved;

		private void devHost_ItemRemoved(object sender, TCPDeviceStream e)
		{
			Logger.Debug("devHost_ItemRemoved");
			if (ItemRemoved != null)
			{
				ItemRemoved(this, e);
			}
		}

		/// <summary>
		/// Collects the streams of every host into a new list; with no hosts it returns an empty
		/// sequence.
		/// </summary>
		public IEnumerable<IMessageStream<byte[]>> GetAvailableItems()
        {
			if (Items.Count == 0)
			{
				return Enumerable.Empty<IMessageStream<byte[]>>();
			}
			else
			{
				List<IMessageStream<byte[]>> streams = new List<IMessageStream<byte[]>>();
				foreach (var pacuDH in Items.Values)
				{
					streams.AddRange(pacuDH.GetAvailableItems());
				}
				return streams;
			}
        }

		private string GetIPAddress()
		{
			// Without a watcher, a fixed default address is returned; otherwise the watcher's
			// current value.
			if (_ipAddressWatcher == null)
				return "192.168.0.100";
            else
			    return _ipAddressWatcher.IPAddress;
		}
	}
}
