using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace InterProcCom
{
    /// <summary>
    /// A named end point for passing objects between processes on one machine, over a local named
    /// pipe of the node's name (e.g. "FCProLogging", where the log viewer receives the events of
    /// <see cref="EVTARA.FIT.Logging.IPCAppender"/>).
    /// </summary>
    /// <remarks>
    /// <see cref="Connect"/> makes the node receive: it serves the pipe and raises
    /// <see cref="MessageReceived"/> on a background thread for each object sent to its name.
    /// <see cref="Send"/> hands an object to the node that receives under the name. Each message is an
    /// int32 (little-endian) length and that many bytes of a BinaryFormatter graph.
    /// </remarks>
    public class ComNode : IDisposable
    {
        private static readonly TimeSpan _reconnectInterval = TimeSpan.FromSeconds(1);
        private const int _connectTimeoutMs = 100;

        private readonly string _name;
        private readonly object _sync = new object();
        private readonly List<NamedPipeServerStream> _servers = new List<NamedPipeServerStream>();
        private bool _receiving;
        private NamedPipeClientStream _client;
        private DateTime _nextConnectAttempt = DateTime.MinValue;

        /// <summary>
        /// Raised on a background thread with each object received while connected.
        /// </summary>
        public event Action<object> MessageReceived;

        public ComNode(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Starts receiving the objects sent to this node's name.
        /// </summary>
        public void Connect()
        {
            lock (_sync)
            {
                if (_receiving)
                {
                    return;
                }
                _receiving = true;
            }
            var thread = new Thread(AcceptLoop) { IsBackground = true, Name = "ComNode " + _name };
            thread.Start();
        }

        /// <summary>
        /// Stops receiving and closes the pipes of this node.
        /// </summary>
        public void Disconnect()
        {
            lock (_sync)
            {
                _receiving = false;
                foreach (var server in _servers)
                {
                    server.Dispose();
                }
                _servers.Clear();
                if (_client != null)
                {
                    _client.Dispose();
                    _client = null;
                }
            }
        }

        /// <summary>
        /// Sends <paramref name="message"/> (serializable) to the node receiving under this name.
        /// </summary>
        /// <returns>false when no node receives (a new connection is then tried after a second).</returns>
        public bool Send(object message)
        {
            var buffer = new MemoryStream();
            buffer.Write(new byte[4], 0, 4);
            new BinaryFormatter().Serialize(buffer, message);
            byte[] bytes = buffer.ToArray();
            BitConverter.GetBytes(bytes.Length - 4).CopyTo(bytes, 0);

            lock (_sync)
            {
                if (_client == null)
                {
                    if (DateTime.UtcNow < _nextConnectAttempt)
                    {
                        return false;
                    }
                    var client = new NamedPipeClientStream(".", _name, PipeDirection.Out);
                    try
                    {
                        client.Connect(_connectTimeoutMs);
                    }
                    catch (Exception ex) when (ex is TimeoutException || ex is IOException)
                    {
                        client.Dispose();
                        _nextConnectAttempt = DateTime.UtcNow + _reconnectInterval;
                        return false;
                    }
                    _client = client;
                }
                try
                {
                    _client.Write(bytes, 0, bytes.Length);
                    _client.Flush();
                    return true;
                }
                catch (IOException)
                {
                    // The receiving node has gone; the next message connects again.
                    _client.Dispose();
                    _client = null;
                    return false;
                }
            }
        }

        public void Dispose()
        {
            Disconnect();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                NamedPipeServerStream server;
                lock (_sync)
                {
                    if (!_receiving)
                    {
                        return;
                    }
                    // Asynchronous, so that Disconnect's Dispose ends a wait for a sender.
                    server = new NamedPipeServerStream(_name, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances,
                                                       PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    _servers.Add(server);
                }
                try
                {
                    server.EndWaitForConnection(server.BeginWaitForConnection(null, null));
                }
                catch (Exception ex) when (ex is ObjectDisposedException || ex is IOException)
                {
                    RemoveServer(server);
                    continue;
                }
                // Each sender is read on its own thread, so several processes can send at once.
                var reader = new Thread(() => ReadLoop(server)) { IsBackground = true, Name = "ComNode " + _name + " reader" };
                reader.Start();
            }
        }

        private void ReadLoop(NamedPipeServerStream server)
        {
            var formatter = new BinaryFormatter();
            var lengthBytes = new byte[4];
            try
            {
                while (ReadFully(server, lengthBytes))
                {
                    var bytes = new byte[BitConverter.ToInt32(lengthBytes, 0)];
                    if (!ReadFully(server, bytes))
                    {
                        break;
                    }
                    object message = formatter.Deserialize(new MemoryStream(bytes));
                    var handler = MessageReceived;
                    if (handler != null)
                    {
                        handler(message);
                    }
                }
            }
            catch (Exception ex) when (ex is ObjectDisposedException || ex is IOException || ex is System.Runtime.Serialization.SerializationException)
            {
                // The sender has gone, or sent what is not a message: its connection ends.
            }
            RemoveServer(server);
        }

        private static bool ReadFully(Stream stream, byte[] buffer)
        {
            int offset = 0;
            while (offset < buffer.Length)
            {
                int read = stream.Read(buffer, offset, buffer.Length - offset);
                if (read <= 0)
                {
                    return false;
                }
                offset += read;
            }
            return true;
        }

        private void RemoveServer(NamedPipeServerStream server)
        {
            lock (_sync)
            {
                _servers.Remove(server);
            }
            server.Dispose();
        }
    }
}
