/*
 * Abstract base for the obsolete TCP client and server. It holds the endpoint settings and the
 * network stream that subclasses fill in, the DataReceived event and a blocking SendData.
 * Subclasses implement Start and Stop and route received bytes through OnDataReceived, which
 * raises the event.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Engineering.IP
{
    [Obsolete]
	public abstract class BasicTcpTransceiver
	{
		protected ILogger Logger;
		public event EventHandler<DataEventArgs> DataReceived;

		protected string _ipAddress;
		protected int _port;
		protected int _readBufferSize;
		protected int _writeBufferSize;

		protected Thread _readThread;
		protected NetworkStream _networkStream;

		public BasicTcpTransceiver()
		{
			// The logger is looked up by runtime type, so each subclass logs under its own type.
			Logger = LoggingService.GetLogger(this.GetType());
		}

		#region Public Method
		public abstract void Start(string ipAddress, int port, int readBufferSize, int writeBufferSize);
		public abstract void Stop();
		#endregion

		#region Public Properties
		public string IPAddress
		{
			get
			{
				return _ipAddress;
			}
		}

		public int Port
		{
			get
			{
				return _port;
			}
		}

		public bool IsRunning { get; protected set; }

		#endregion

		protected void NotifyDataReceived(byte[] data)
		{
			if (DataReceived != null)
			{
				DataReceived(this, new DataEventArgs(data));
			}
		}

		protected virtual void OnDataReceived(byte[] data)
		{
			NotifyDataReceived(data);
		}

		public virtual void SendData(byte[] data)
		{
			// Before a connection exists the stream is null and the data is dropped without error.
			if (_networkStream != null)
            {
				try
				{
					// Write blocks until the bytes are handed to the socket. An IOException is
					// printed and ends the session through Stop.
					_networkStream.Write(data, 0, data.Length);
				}
				catch (System.IO.IOException e)
				{
					Console.WriteLine(e.ToString());
					Stop();
				}
			}
		}
	}
}
