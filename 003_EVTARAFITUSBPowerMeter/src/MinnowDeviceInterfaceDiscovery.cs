/*
 * Turns HID streams from another discovery into device interfaces keyed by connection path, and
 * only MinnowStream streams are turned into them. Stream arrival and removal events are mirrored
 * into AddItem and RemoveItem. A path registered as a resurrection candidate instead keeps its
 * interface when its stream goes away: the interface is disconnected, and it is reconnected to the
 * new stream if the path comes back. RemoveResurrectionCandidate finishes any removal held back
 * this way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Logging;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.USBPowerMeter
{
	public class MinnowDeviceInterfaceDiscovery : DiscoveryBase<IOPMDeviceInterface, string>, ISupportResurrection
	{
		private IDiscovery<HIDIOStream> _hidStreamDisco;

		private Set<String> _resurrectionCandidates = new Set<string>();
		private Set<String> _actuallyRemovedResCandidates = new Set<string>();

		private static ILogger Logger = LoggingService.GetLogger("MinnowDeviceInterfaceDiscovery");

		public MinnowDeviceInterfaceDiscovery(IDiscovery<HIDIOStream> hidStreamDisco)
			: base(di => (string)((IDeviceInterface)di).ConnectionPathID)
		{
			_hidStreamDisco = hidStreamDisco;

			// Streams that already exist are fed through OnItemArrived before subscribing, so the
			// interface list starts in step with the stream discovery.
			foreach (HIDIOStream stream in _hidStreamDisco.GetAvailableItems())
			{
				OnItemArrived(stream);
			}

			_hidStreamDisco.ItemArrived += new EventHandler45<HIDIOStream>(hidStreamDisco_ItemArrived);
			_hidStreamDisco.ItemRemoved += new EventHandler45<HIDIOStream>(hidStreamDisco_ItemRemoved);
		}

		private void hidStreamDisco_ItemArrived(object sender, HIDIOStream e)
		{
			OnItemArrived(e);
		}

		private void hidStreamDisco_ItemRemoved(object sender, HIDIOStream e)
		{
			OnItemRemoved(e);
		}

		private void OnItemArrived(HIDIOStream stream)
		{
			MinnowStream minnowStream = stream as MinnowStream;
			if (minnowStream == null) return;
			// A candidate path that already has an interface reuses it instead of getting a second
			// interface under the same key.
			if (!_resurrectionCandidates.Contains(stream.Path))
			{
				AddItem(new MinnowDeviceInterface(minnowStream, this));
			}
			else
			{
				// Bring it back to life.
				DefaultDeviceInterface dDi = Items[stream.Path] as DefaultDeviceInterface;
				// If the held item is not a DefaultDeviceInterface, nothing is reconnected and the
				// path stays a candidate.
				if (dDi != null)
				{
					dDi.Reconnect(stream);
					_resurrectionCandidates.Remove(stream.Path);
					_actuallyRemovedResCandidates.Remove(stream.Path);
				}
			}
		}

		private void OnItemRemoved(HIDIOStream stream)
		{
			// A path never added here (a non-Minnow HID stream, say) is ignored.
			if (!Items.ContainsKey(stream.Path)) return;
			IOPMDeviceInterface mdi = Items[stream.Path];
			mdi.Disconnect();
			// The interface is disconnected in both cases. Only paths that are not candidates are
			// dropped at once.
			if (!_resurrectionCandidates.Contains(stream.Path))
			{
				RemoveItem(mdi);
			}
			else
			{
				// Just mark it for removal.  We'll do this ourselves when handling RemoveResurrectionCandidate.
				_actuallyRemovedResCandidates.Add(stream.Path);
			}
		}

		#region ISupportResurrection Members

		public bool AddResurrectionCandidate(object connectionPathID)
		{
			return _resurrectionCandidates.Add(connectionPathID.ToString());
		}

		/// <summary>
		/// Finishes a held-back removal first: an interface whose stream already left is removed
		/// now. An interface whose stream is still attached stays in Items.
		/// </summary>
		public bool RemoveResurrectionCandidate(object connectionPathID)
		{
			String cpidStr = connectionPathID.ToString();
			if (_actuallyRemovedResCandidates.Contains(cpidStr))
			{
				MinnowDeviceInterface mdi = (MinnowDeviceInterface)Items[cpidStr];
				RemoveItem(mdi);
				_actuallyRemovedResCandidates.Remove(cpidStr);
			}
			return _resurrectionCandidates.Remove(connectionPathID.ToString());
		}

		public IEnumerable<Object> ResurrectionCandidates
		{
			// Returns a snapshot array, so callers are not affected by later candidate changes.
			get { return _resurrectionCandidates.Cast<Object>().ToArray(); }
		}

		#endregion
	}
}
