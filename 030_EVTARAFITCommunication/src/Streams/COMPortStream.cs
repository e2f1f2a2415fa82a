using System;
using System.IO.Ports;
using System.Threading;

namespace EVTARA.FIT.Communication.Streams
{
	/// <summary>
	/// A byte stream over a serial port (for USB devices, their virtual COM port). Received bytes
	/// are read on the port's DataReceived event, or with <see cref="UseReadLoop"/> by a loop of
	/// blocking reads. A disposed stream can be opened again.
	/// </summary>
	public class COMPortStream : ByteStreamBase
	{
		private readonly string _portName;
		private SerialPort _port;

		public COMPortStream(string portName)
		{
			_portName = portName;
			ConnectionType = ConnectionType.Serial;
			ReadLoopBufferSize = 4096;
		}

		public override string ConnectionString { get { return _portName; } }

		/// <summary>
		/// Reads with a loop of blocking reads instead of the DataReceived event.
		/// </summary>
		public bool UseReadLoop { get; set; }
		/// <summary>
		/// Runs the read loop on a thread of its own rather than on a pool thread.
		/// </summary>
		public bool UseReadLoopDedicatedThread { get; set; }
		public int ReadLoopBufferSize { get; set; }

		public override bool IsOpen
		{
			get { var p = _port; return p != null && p.IsOpen; }
		}

		/// <summary>
		/// Opens the port (8N1, DTR on); returns whether it is open.
		/// </summary>
		public override bool Open()
		{
			if (IsOpen)
				return true;
			try
			{
				var port = new SerialPort(_portName) { DtrEnable = true, RtsEnable = true };
				port.Open();
				_port = port;
				IsDisposed = false;
				if (UseReadLoop)
				{
					if (UseReadLoopDedicatedThread)
						new Thread(() => ReadLoop(port)) { IsBackground = true, Name = "COM read " + _portName }.Start();
					else
						ThreadPool.QueueUserWorkItem(o => ReadLoop(port));
				}
				else
					port.DataReceived += port_DataReceived;
			}
			catch (Exception ex)
			{
				Logger.Warn("Cannot open {0}: {1}", _portName, ex.Message);
			}
			return IsOpen;
		}

		private void port_DataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			var port = (SerialPort)sender;
			try
			{
				var n = port.BytesToRead;
				if (n <= 0)
					return;
				var buffer = new byte[n];
				n = port.Read(buffer, 0, n);
				RaiseMessageReceived(buffer, n);
			}
			catch (Exception ex)
			{
				Logger.Debug("Reading {0} failed: {1}", _portName, ex.Message);
			}
		}

		private void ReadLoop(SerialPort port)
		{
			var buffer = new byte[ReadLoopBufferSize];
			try
			{
				while (port.IsOpen)
				{
					var n = port.BaseStream.Read(buffer, 0, buffer.Length);
					if (n > 0)
						RaiseMessageReceived(buffer, n);
				}
			}
			catch (Exception ex)
			{
				Logger.Debug("Reading {0} stopped: {1}", _portName, ex.Message);
			}
		}

		public override void Send(byte[] msg)
		{
			var port = _port;
			if (port == null || !port.IsOpen)
				throw new InvalidOperationException("Port is not open: " + _portName);
			port.Write(msg, 0, msg.Length);
		}

		protected override void Close()
		{
			var port = _port;
			_port = null;
			if (port != null)
			{
				port.DataReceived -= port_DataReceived;
				port.Close();
			}
		}
	}
}
