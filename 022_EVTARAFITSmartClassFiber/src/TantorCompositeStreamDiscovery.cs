using System;
using System.Linq;
using System.Text;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.SmartClassFiber
{
	/// <summary>
	/// Pairs USB and TCP streams by serial number into one TantorCompositeStream per unit. USB
	/// takes input and output whenever it is present.
	/// </summary>
	public class TantorCompositeStreamDiscovery: Communication.Discovery.DiscoveryBase<ISCFBinaryMsgStream, string>
	{
		private SCFBinaryMsgStreamDiscovery _comPortDisco;
		
		private SCFBinaryMsgStreamDiscovery _tcpDisco;
		
		public TantorCompositeStreamDiscovery(COMPortStreamDiscovery comPortDisco, TantorTCPStreamDiscovery tcpDisco, EventHandler unresponsiveDeviceHandler = null)
			: base(stream => stream.SerialNumber)
		{
			if (comPortDisco == null)
			{
				throw new ArgumentNullException("comPortDisco");
			}
			
			if (tcpDisco == null)
			{
				throw new ArgumentNullException("tcpDisco");
			}
			
			if (unresponsiveDeviceHandler != null)
			{
				UnresponsiveDeviceArrived += unresponsiveDeviceHandler;
			}
			
			// The existing items are loaded before subscribing. A stream that arrives between the
			// two steps is not seen.
			_comPortDisco = new SCFBinaryMsgStreamDiscovery(comPortDisco, null);
			_tcpDisco = new SCFBinaryMsgStreamDiscovery(tcpDisco, null);
			
			// Populate existing streams
			foreach (var comStream in _comPortDisco.GetAvailableItems())
			{
				OnComPortStreamAdded(comStream);
			}
			
			foreach (var tcpStream in _tcpDisco.GetAvailableItems())
			{
				OnTCPStreamAdded(tcpStream);
			}
			
			// Subscribe to notifications
			_comPortDisco.ItemArrived += comPortDisco_ItemArrived;
			_comPortDisco.ItemRemoved += comPortDisco_ItemRemoved;
			_tcpDisco.ItemArrived += tcpDisco_ItemArrived;
			_tcpDisco.ItemRemoved += tcpDisco_ItemRemoved;
		}
		
		#region COM port stream discovery notifications
		
		private void comPortDisco_ItemArrived(object sender, SCFBinaryMsgStream e)
		{
			OnComPortStreamAdded(e);
		}
		
		private void comPortDisco_ItemRemoved(object sender, SCFBinaryMsgStream e)
		{
			OnComPortStreamRemoved(e);
		}
		
		#endregion
		
		#region TCP stream discovery notifications

		private void tcpDisco_ItemArrived(object sender, SCFBinaryMsgStream e)
		{
			OnTCPStreamAdded(e);
		}
		
		private void tcpDisco_ItemRemoved(object sender, SCFBinaryMsgStream e)
		{
			OnTCPStreamRemoved(e);
		}
		
		#endregion
		
		#region Composite stream population
		
		/// <summary>
		/// A non-responding USB stream is reported and disposed, and it never reaches a composite.
		/// </summary>
		private void OnComPortStreamAdded(SCFBinaryMsgStream comPortStream)
		{
			// See if this is an "unresponsive device"
			if (comPortStream.IsNotResponding)
			{
				// Yes; fire event and close stream
				if (UnresponsiveDeviceArrived != null)
				{
					UnresponsiveDeviceArrived(this, EventArgs.Empty);
				}
				
				comPortStream.Dispose();
				return;
			}
			
			bool newlyDiscovered = false, existingComposite = false;
			
			// If there is already a device attached with the same serial number, add the COM stream to
			// its existing composite stream.  Otherwise, create a new composite stream
			TantorCompositeStream compositeStream;
			// A serial number already in Items means the TCP link came first, so USB is added
			// beside it and takes over both directions.
			if (Items.ContainsKey(comPortStream.SerialNumber))
			{
				compositeStream = (TantorCompositeStream)Items[comPortStream.SerialNumber];
				existingComposite = true;
			}
			else
			{
				compositeStream = NewCompositeStream(comPortStream);
				newlyDiscovered = true;
			}
				
			compositeStream.AddStream("USB", comPortStream);
			compositeStream.SetInput("USB");
			compositeStream.SetOutput("USB");
			
			// If there were previously more streams, go back to that state
			if (existingComposite)
			{
				// The "\rULK\r" command is sent only when another link already existed. It goes
				// out over USB, which was just selected.
				compositeStream.Send(new SCFBinaryMessage(null, Encoding.UTF8.GetBytes("\rULK\r")));
			}
			
			// If necessary, add the new composite stream
			if (newlyDiscovered)
			{
				AddItem(compositeStream);
			}
		}
		
		private static TantorCompositeStream NewCompositeStream(SCFBinaryMsgStream stream)
		{
			return new TantorCompositeStream() {
				DeviceType = stream.DeviceType,
				Model = stream.Model,
				SerialNumber = stream.SerialNumber,
				FirmwareVersion = stream.FirmwareVersion,
			};
		}
		
		private void OnComPortStreamRemoved(SCFBinaryMsgStream comPortStream)
		{
			// A stream may report a null serial number, and that would throw on the dictionary
			// lookup, so the null check comes first.
			if (comPortStream.SerialNumber != null && Items.ContainsKey(comPortStream.SerialNumber))
			{
				TantorCompositeStream compositeStream = (TantorCompositeStream)Items[comPortStream.SerialNumber];
				
				// Remove the COM stream from the composite stream.  If there remain no streams after 
				// removing the COM stream, remove the composite stream from the discovery
				compositeStream.RemoveStream("USB");
				// The composite is removed only when no link is left. Otherwise TCP takes over and
				// gets the same "\rULK\r" command.
				if (compositeStream.StreamCount == 0)
				{
					RemoveItem(compositeStream);
				}
				else
				{
					compositeStream.SetInput("TCP");
					compositeStream.SetOutput("TCP");
					
					compositeStream.Send(new SCFBinaryMessage(null, Encoding.UTF8.GetBytes("\rULK\r")));
				}
			}
		}
		
		private void OnTCPStreamAdded(SCFBinaryMsgStream tcpStream)
		{
			// See if this is an "unresponsive device"
			if (tcpStream.IsNotResponding)
			{
				// Don't fire if the device is already connected over USB
				var existingStream = Items.Values.OfType<TantorCompositeStream>().FirstOrDefault();
				if (existingStream == null || !existingStream.StreamNames.Contains("USB"))
				{
					// Yes; fire event and close stream
					if (UnresponsiveDeviceArrived != null)
					{
						UnresponsiveDeviceArrived(this, EventArgs.Empty);
					}
				}
				
				tcpStream.Dispose();
				return;
			}
			
			bool isNewStream = false;
			
			TantorCompositeStream compositeStream;
			if (Items.ContainsKey(tcpStream.SerialNumber))
			{
				compositeStream = (TantorCompositeStream)Items[tcpStream.SerialNumber];
			}
			else
			{
				compositeStream = NewCompositeStream(tcpStream);
				isNewStream = true;
			}
			
			// Enable heartbeat monitoring on the TCP stream (this also should mark the composite stream as heartbeat-
			// capable)
			tcpStream.IsHeartbeatEnabled = true;
				
			compositeStream.AddStream("TCP", tcpStream);
			
			// TCP is selected only when no USB link exists, so a TCP arrival never takes traffic
			// away from USB.
			if (!compositeStream.StreamNames.Contains("USB"))
			{
				compositeStream.SetInput("TCP");
				compositeStream.SetOutput("TCP");
			}
			
			// Only notify of new addition if a new stream is created
			if (isNewStream)
			{
				AddItem(compositeStream);
			}
		}
		
		private void OnTCPStreamRemoved(SCFBinaryMsgStream tcpStream)
		{
			if (tcpStream.SerialNumber != null && Items.ContainsKey(tcpStream.SerialNumber))
			{
				TantorCompositeStream compositeStream = (TantorCompositeStream)Items[tcpStream.SerialNumber];
				
				// Remove the TCP stream from the composite stream.  If there remain no streams after 
				// removing the TCP stream, remove the composite stream from the discovery
				compositeStream.RemoveStream("TCP");
				if (compositeStream.StreamCount == 0)
				{
					RemoveItem(compositeStream);
				}
			}
		}
		
		#endregion
		
		#region Events

		public event EventHandler UnresponsiveDeviceArrived;

		#endregion
	}
}
