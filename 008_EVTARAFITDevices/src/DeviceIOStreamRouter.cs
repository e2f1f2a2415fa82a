/*
 * Presents several named device streams as one stream. Writes, flushes and ConnectionPathID go to
 * the stream named by SetOutput. DataRead events from every added stream are subscribed, but only
 * those from the stream named by SetInput are passed on. Open, Close and Dispose apply to every
 * stream present, and IsOpen is true while any one is open. The name table is locked, but stream
 * calls run on copies taken outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Joins several named streams to one device into one stream: data is written to the output
	/// stream and read from the input stream. The router is open while any stream is.
	/// </summary>
	public class DeviceIOStreamRouter : IDeviceIOStream
	{
		private readonly object _lock = new object();
		private readonly Dictionary<string, IDeviceIOStream> _streams = new Dictionary<string, IDeviceIOStream>();
		private string _input;
		private string _output;

		public event EventHandler<DataEventArgs> DataRead;
		public event EventHandler Closed;

		public void AddStream(string name, IDeviceIOStream stream)
		{
			// Unsubscribes any stream already held under this name, so a replaced stream stops
			// raising DataRead through the router.
			RemoveStream(name);
			lock (_lock)
				_streams[name] = stream;
			stream.DataRead += stream_DataRead;
		}

		public bool RemoveStream(string name)
		{
			IDeviceIOStream stream;
			lock (_lock)
			{
				if (!_streams.TryGetValue(name, out stream))
					return false;
				_streams.Remove(name);
			}
			stream.DataRead -= stream_DataRead;
			return true;
		}

		public IDeviceIOStream GetStream(string name)
		{
			IDeviceIOStream stream;
			lock (_lock)
				return _streams.TryGetValue(name, out stream) ? stream : null;
		}

		public void SetInput(string name)
		{
			lock (_lock)
				_input = name;
		}

		public void SetOutput(string name)
		{
			lock (_lock)
				_output = name;
		}

		private void stream_DataRead(object sender, DataEventArgs e)
		{
			var input = GetStream(_input);
			// If no stream is registered under the input name, data from every stream is
			// forwarded; otherwise only the input stream's data is.
			if (input != null && !ReferenceEquals(input, sender))
				return;
			var handler = DataRead;
			if (handler != null)
				handler(this, e);
		}

		private IDeviceIOStream[] Streams
		{
			// Returns a copy, so streams are opened, closed or disposed without holding the lock.
			get { lock (_lock) return _streams.Values.ToArray(); }
		}

		public void Write(byte[] bytes, int startIndex, int length)
		{
			var output = GetStream(_output);
			if (output == null)
				throw new InvalidOperationException("No output stream.");
			output.Write(bytes, startIndex, length);
		}

		public void FlushBuffers()
		{
			var output = GetStream(_output);
			if (output != null)
				output.FlushBuffers();
		}

		public void Open()
		{
			foreach (var s in Streams)
				s.Open();
		}

		public void Close()
		{
			foreach (var s in Streams)
				s.Close();
			var handler = Closed;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		public bool IsOpen
		{
			get { return Streams.Any(s => s.IsOpen); }
		}

		public bool IsDisposed { get; private set; }

		/// <summary>
		/// The output stream's connection path.
		/// </summary>
		public virtual object ConnectionPathID
		{
			get { var output = GetStream(_output); return output == null ? null : output.ConnectionPathID; }
		}

		public void Dispose()
		{
			if (IsDisposed)
				return;
			// Set before the streams are disposed, so a repeated call returns at once.
			IsDisposed = true;
			foreach (var s in Streams)
				s.Dispose();
		}
	}
}
