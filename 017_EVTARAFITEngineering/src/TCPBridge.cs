/*
 * Joins a source message stream to a TCP client connection through a StreamJoiner, and rebuilds
 * the connection whenever the TCP stream is disposed. Start records the address and port and sets
 * the running flag. Connect does nothing until a source stream is set and the bridge is running,
 * so SourceStream and Start can be called in either order. The TCP connection is made on a
 * thread-pool thread that retries every two seconds until it succeeds or Stop clears the flag.
 * Messages from the TCP side are also raised through ClientMessageReceived.
 */
using System;
using System.Threading;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Adapters;
using EVTARA.FIT.Communication.Streams;

namespace EVTARA.FIT.Engineering
{
    /// <summary>
    /// TCP bridge, connecting a client (TCP connection)
    /// to a source stream (any source stream).
    /// </summary>
    public class TCPBridge
    {
        #region Private fields

        string _ipAddress;
        int _port;
        /// <summary>
        /// Read by the background retry loop; clearing it in Stop ends any retrying.
        /// </summary>
        bool _isRunning;

        IMessageStream<byte[]> _srcStream;
        TCPClientStream _clientStream;
        StreamJoiner<byte[]> _joiner;

        #endregion

        public EventHandler45<byte[]> ClientMessageReceived;

        /// <summary>
        /// Starts this TCP bridge (connect source stream to the given address/port).
        /// </summary>
        /// <param name="ipAddress">IPV4 address of the client.</param>
        /// <param name="port">TCP port.</param>
        public void Start(string ipAddress, int port)
        {
            // Starting a running bridge tears down its previous connection first.
            Stop();

            _ipAddress = ipAddress;
            _port = port;
            _isRunning = true;

            Connect();
        }

        /// <summary>
        /// Stops this TCP bridge.
        /// </summary>
        public void Stop()
        {
            _isRunning = false;
            Disconnect();
        }

        /// <summary>
        /// Gets whether this bridge is running.
        /// </summary>
        public bool IsRunning { get { return _isRunning; } }

        /// <summary>
        /// Source stream that is to be connected to the server.
        /// </summary>
        public IMessageStream<byte[]> SourceStream
        {
            get { return _srcStream; }
            set
            {
                // Setting the same stream again does nothing. A new value drops the old connection
                // and connects only if running; setting null just disconnects.
                if (_srcStream != value)
                {
                    if (_srcStream != null)
                        Disconnect();

                    _srcStream = value;
                    Connect();
                }
            }
        }

        void Connect()
        {
            // Validate variables
            if (_srcStream == null || !_isRunning)
                return;

            // Each connect cycle builds a new client stream and joiner.
            _clientStream = new TCPClientStream(_ipAddress, _port);
            _clientStream.Disposed += clientStream_Disposed;
            _clientStream.MessageReceived += clientStream_MessageReceived;

            // The joiner is switched on in ConnectToServer only after the client stream has
            // started.
            _joiner = new StreamJoiner<byte[]>(_srcStream, _clientStream, false);

            // Connects asynchronously
            ThreadPool.QueueUserWorkItem(ConnectToServer);
        }

        void ConnectToServer(object unused)
        {
            while (_isRunning)
            {
                try
                {
                    // Disconnect can clear _clientStream while this loop runs; the loop then
                    // exits.
                    if (_clientStream == null) break;
                    _clientStream.Start();
                    _joiner.IsEnabled = true;
                }
                catch
                {
                    // A failed start, such as no server listening, waits 2000 ms and retries for
                    // as long as the bridge runs.
                    Thread.Sleep(2000);
                    continue;
                }

                break;
            }
        }

        void clientStream_Disposed(object sender, EventArgs e)
        {
            // A dropped connection triggers a full rebuild with a new client stream, a new joiner
            // and a new retry loop. Once stopped, Connect returns at once.
            Disconnect();
            Connect();
        }

        void Disconnect()
        {
            if (_joiner != null)
            {
                _joiner.Detach(true);
                _joiner = null;
            }

            if (_clientStream != null)
            {
                // Handlers are removed before Dispose, so disposing here does not re-enter
                // clientStream_Disposed.
                _clientStream.Disposed -= clientStream_Disposed;
                _clientStream.MessageReceived -= clientStream_MessageReceived;
                // When called from the Disposed event, the stream is already disposed and is not
                // disposed again.
                if (!_clientStream.IsDisposed)
                    _clientStream.Dispose();
                _clientStream = null;
            }
        }

        void clientStream_MessageReceived(object sender, byte[] data)
        {
            if (ClientMessageReceived != null)
                ClientMessageReceived(this, data);
        }
    }
}
