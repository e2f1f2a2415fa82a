using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Communication.Streams
{
	/// <summary>
	/// A byte stream over one TCP connection: a reader thread raises each block of received
	/// bytes, or each whole message when <see cref="MessageLength"/> is set; the stream disposes
	/// itself when the other side closes the connection.
	/// </summary>
	public abstract class TCPStreamBase : ByteStreamBase
	{
		private TcpClient _client;
		private NetworkStream _stream;
		private readonly object _writeLock = new object();

		protected TCPStreamBase(string ipAddress, int port)
		{
			IPAddress = ipAddress;
			Port = port;
			ReceiveBufferSize = 8192;
			SendBufferSize = 8192;
			ConnectionType = ConnectionType.TCP;
		}

		public string IPAddress { get; set; }
		public int Port { get; set; }
		public int ReceiveBufferSize { get; set; }
		public int SendBufferSize { get; set; }

		/// <summary>
		/// When set, gives the length of the whole message at the start of the first count bytes
		/// received (0: it has not all arrived yet); each message is then raised whole, as the sender
		/// framed it, however the reads split or join them.
		/// </summary>
		public Func<byte[], int, int> MessageLength { get; set; }

		/// <summary>
		/// Raised when reading fails (then the stream is disposed).
		/// </summary>
		public event EventHandler<ExceptionEventArgs> ReadExceptionThrown;
		/// <summary>
		/// Raised when sending fails.
		/// </summary>
		public event EventHandler<ExceptionEventArgs> WriteExceptionThrown;

		public override string ConnectionString
		{
			get { return IPAddress + ":" + Port; }
		}

		public override bool IsOpen
		{
			get { var c = _client; return !IsDisposed && c != null && c.Connected; }
		}

		/// <summary>
		/// Starts reading from a connected client.
		/// </summary>
		protected void Attach(TcpClient client)
		{
			client.ReceiveBufferSize = ReceiveBufferSize;
			client.SendBufferSize = SendBufferSize;
			client.NoDelay = true;
			_client = client;
			_stream = client.GetStream();
			new Thread(ReadLoop) { IsBackground = true, Name = "TCP read " + ConnectionString }.Start();
		}

		private void ReadLoop()
		{
			var buffer = new byte[ReceiveBufferSize];
			var pending = new MemoryStream();
			try
			{
				while (!IsDisposed)
				{
					var n = _stream.Read(buffer, 0, buffer.Length);
					if (n <= 0)
						break;
					if (MessageLength == null)
					{
						RaiseMessageReceived(buffer, n);
						continue;
					}
					pending.Write(buffer, 0, n);
					int length;
					while (pending.Length > 0 && (length = MessageLength(pending.GetBuffer(), (int)pending.Length)) > 0)
					{
						RaiseMessageReceived(pending.GetBuffer(), length);
						var rest = (int)pending.Length - length;
						Buffer.BlockCopy(pending.GetBuffer(), length, pending.GetBuffer(), 0, rest);
						pending.SetLength(rest);
					}
				}
			}
			catch (Exception ex)
			{
				if (!IsDisposed)
					Raise(ReadExceptionThrown, ex);
			}
			Dispose();
		}

		private void Raise(EventHandler<ExceptionEventArgs> handler, Exception ex)
		{
			Logger.Debug("{0}: {1}", ConnectionString, ex.Message);
			if (handler != null)
				handler(this, new ExceptionEventArgs(ex));
		}

		public override void Send(byte[] msg)
		{
			var stream = _stream;
			if (stream == null)
				throw new InvalidOperationException("Not connected: " + ConnectionString);
			try
			{
				lock (_writeLock)
					stream.Write(msg, 0, msg.Length);
			}
			catch (Exception ex)
			{
				Raise(WriteExceptionThrown, ex);
			}
		}

		protected override void Close()
		{
			var client = _client;
			if (client != null)
				client.Close();
		}
	}

	/// <summary>
	/// A TCP stream where this machine listens and the device connects: <see cref="Start"/>
	/// listens on the address and port, takes the first client and raises <see cref="Connected"/>.
	/// </summary>
	public class TCPServerStream : TCPStreamBase
	{
		private TcpListener _listener;

		public TCPServerStream(string ipAddress, int port)
			: base(ipAddress, port)
		{
		}

		/// <summary>
		/// Raised when the device has connected.
		/// </summary>
		public event EventHandler Connected;

		public void Start()
		{
			_listener = new TcpListener(string.IsNullOrEmpty(IPAddress) ? System.Net.IPAddress.Any : System.Net.IPAddress.Parse(IPAddress), Port);
			_listener.Start();
			_listener.BeginAcceptTcpClient(OnAccept, _listener);
		}

		private void OnAccept(IAsyncResult ar)
		{
			var listener = (TcpListener)ar.AsyncState;
			TcpClient client;
			try
			{
				client = listener.EndAcceptTcpClient(ar);
			}
			catch (Exception ex)
			{
				// The listener was stopped by Dispose.
				Logger.Debug("{0}: {1}", ConnectionString, ex.Message);
				return;
			}
			finally
			{
				listener.Stop();
			}
			if (IsDisposed)
			{
				client.Close();
				return;
			}
			Attach(client);
			var handler = Connected;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		/// <summary>
		/// The device opens the connection; returns whether it has.
		/// </summary>
		public override bool Open()
		{
			return IsOpen;
		}

		public override void Send(byte[] msg)
		{
			base.Send(msg);
		}

		protected override void Close()
		{
			var listener = _listener;
			if (listener != null)
				listener.Stop();
			base.Close();
		}
	}

	/// <summary>
	/// A TCP stream that connects to a listening device or program.
	/// </summary>
	public class TCPClientStream : TCPStreamBase
	{
		public TCPClientStream(string ipAddress, int port)
			: base(ipAddress, port)
		{
		}

		/// <summary>
		/// Connects to the address and port.
		/// </summary>
		public void Start()
		{
			var client = new TcpClient();
			client.Connect(IPAddress, Port);
			Attach(client);
		}

		public override bool Open()
		{
			if (!IsOpen && !IsDisposed)
			{
				try
				{
					Start();
				}
				catch (SocketException ex)
				{
					Logger.Debug("{0}: {1}", ConnectionString, ex.Message);
				}
			}
			return IsOpen;
		}
	}
}
