/*
 * Presents one device reached over several named links as a single binary message stream, with
 * routing done by the StreamRouter base it extends. Links are added and removed by name. For each
 * link that is itself an ISCFBinaryMsgStream, its exception and heartbeat events are subscribed on
 * add, unsubscribed on remove, and re-raised from this object with the link as sender. Device
 * type, model, serial number and firmware are assigned from inside the assembly. Family, hardware
 * ID, detach and diagnostics are read from, or passed on to, the links.
 */
using System;
using System.ComponentModel;
using System.Linq;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Adapters;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.SmartClassFiber
{
	public class TantorCompositeStream: StreamRouter<SCFBinaryMessage>,
		ISCFBinaryMsgStream
	{
		public TantorCompositeStream()
		{
		}

		#region ISCFDeviceInfo properties

		public SCFDeviceType DeviceType { get; internal set; }

		public string Model { get; internal set; }

		public string SerialNumber { get; internal set; }

		public Version FirmwareVersion { get; internal set; }

		#endregion

		#region ISCFDeviceInfo explicit properties

		/// <summary>
		/// A composite has no calibration date of its own, so any read throws
		/// NotSupportedException.
		/// </summary>
		Nullable<DateTime> Devices.IDeviceInfo.CalibrationDate
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		
		#endregion

		#region Message stream implementation

		public override void AddStream(string name, IMessageStream<SCFBinaryMessage> stream)
		{
			base.AddStream(name, stream);
				
			// Subscribe to notifications
			ISCFBinaryMsgStream binaryStream = stream as ISCFBinaryMsgStream;
			// Links that are not ISCFBinaryMsgStream are still routed, but they raise no events
			// through this object.
			if (binaryStream != null)
			{
				binaryStream.OutputProcException += stream_OutputProcException;
				binaryStream.InputProcException += stream_InputProcException;
				binaryStream.LostHeartbeat += stream_LostHeartbeat;
				binaryStream.RegainedHeartbeat += stream_RegainedHeartbeat;
			}
		}

		public override bool RemoveStream(string name)
		{
			// Unsubscribes while the name still maps to the link in StreamMap, that is, before the
			// base removal. An unknown name goes straight to the base call and returns its result.
			if (StreamMap.ContainsKey(name))
			{
				// Unsubscribe from notifications
				ISCFBinaryMsgStream binaryStream = StreamMap[name] as ISCFBinaryMsgStream;
				if (binaryStream != null)
				{
					binaryStream.OutputProcException -= stream_OutputProcException;
					binaryStream.InputProcException -= stream_InputProcException;
					binaryStream.LostHeartbeat -= stream_LostHeartbeat;
					binaryStream.RegainedHeartbeat -= stream_RegainedHeartbeat;
				}
			}

			return base.RemoveStream(name);
		}
		
		public override string ConnectionString
		{
			// The serial number identifies the composite, so this is null until SerialNumber is
			// assigned.
			get { return this.SerialNumber; }
		}

		public override ConnectionType ConnectionType
		{
			get
			{
				ConnectionType type = base.ConnectionType;
				// For example, a base value of Network becomes Network | Heartbeat, and a value
				// without Network is returned unchanged.
				if (type.HasFlag(ConnectionType.Network))
				{
					type |= ConnectionType.Heartbeat;
				}
				
				return type;
			}
		}

		#endregion
		
		#region Exceptions
		
		public event EventHandler<ExceptionEventArgs> InputProcException;

		public event EventHandler<ExceptionEventArgs> OutputProcException;

		private void stream_InputProcException(object sender, ExceptionEventArgs e)
		{
			if (InputProcException != null)
			{
				// Re-raised with the link, not this composite, as sender, so handlers can tell
				// which link failed.
				InputProcException(sender, e);
			}
		}
		
		private void stream_OutputProcException(object sender, ExceptionEventArgs e)
		{
			if (OutputProcException != null)
			{
				OutputProcException(sender, e);
			}
		}
		
		#endregion
		
		#region Notifications
		
		public event CancelEventHandler LostHeartbeat;
		
		public event EventHandler RegainedHeartbeat;
		
		public event EventHandler ConnectionTypeChanged;
		
		/// <summary>The device family of the first link (Unknown when there is none).</summary>
		public EVTARA.FIT.Devices.DeviceFamily DeviceFamily
		{
			get { return StreamMap.Values.OfType<ISCFBinaryMsgStream>().Select(s => s.DeviceFamily).FirstOrDefault(); }
		}
		
		/// <summary>The hardware ID of the first link (default when there is none).</summary>
		public EVTARA.FIT.Devices.HardwareID HardwareID
		{
			get { var stream = StreamMap.Values.OfType<ISCFBinaryMsgStream>().FirstOrDefault(); return stream != null ? stream.HardwareID : default(EVTARA.FIT.Devices.HardwareID); }
		}
		
		private void stream_LostHeartbeat(object sender, CancelEventArgs e)
		{
			if (LostHeartbeat != null)
			{
				// The same CancelEventArgs is passed on, so a Cancel set by a subscriber here is
				// seen by the link that raised it.
				LostHeartbeat(sender, e);
			}
		}
		
		private void stream_RegainedHeartbeat(object sender, EventArgs e)
		{
			if (RegainedHeartbeat != null)
			{
				RegainedHeartbeat(sender, e);
			}
		}
		
		#endregion
		
		/// <summary>Detaches every link (and, if recursive, the streams below them).</summary>
		public void Detach(bool recursive = true)
		{
			// Only links that implement IDetachable are detached; any other link is left as it is.
			foreach (var binaryStream in StreamMap.Values.OfType<IDetachable>())
				binaryStream.Detach(recursive);
		}
		
		public void ShowDiagWindow(bool show)
		{
			foreach (var binaryStream in StreamMap.Values.OfType<ISCFBinaryMsgStream>())
			{
				binaryStream.ShowDiagWindow(show);
			}
		}
	}
}
