/*
 * Listens for log4net events serialized with BinaryFormatter over a TCP server stream and raises
 * LoggingEventReceived for each one. The stream splits incoming bytes into messages using
 * EventLength. Each message is then deserialized again in tcpServer_MessageReceived. While
 * running, a disposed server stream is replaced by a new one on the same address and port; Stop
 * clears the running flag first, so that disposal is final.
 */
using System;
using log4net.Core;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Diagnostics;
using EVTARA.FIT.Communication.Streams;

namespace EVTARA.FIT.Logging.Viewer
{
    class TcpBinAppenderServer
    {
        private TCPServerStream _tcpServer;
        /// <summary>
        /// Shared by framing and decoding; its binder throws for any type outside the set
        /// MySerializationBinder allows.
        /// </summary>
        private BinaryFormatter _deserializer;
        private int _readExceptionCount;
        private string _ipAddress;
        private int _port;
        private bool _running;

        public event Action<LoggingEvent> LoggingEventReceived;

        public TcpBinAppenderServer()
        {
            _deserializer = new BinaryFormatter();
            _deserializer.Binder = new MySerializationBinder();
        }

        public void Start(string ipAddress, int port)
        {
            _ipAddress = ipAddress;
            _port = port;

            _readExceptionCount = 0;
            _running = true;

            _tcpServer = new TCPServerStream(_ipAddress, _port) { MessageLength = EventLength };
            _tcpServer.MessageReceived += tcpServer_MessageReceived;
            _tcpServer.Disposed += tcpServer_Disposed;
            _tcpServer.Start();
        }

        void tcpServer_Disposed(object sender, EventArgs e)
        {
            _tcpServer.MessageReceived -= tcpServer_MessageReceived;
            _tcpServer.Disposed -= tcpServer_Disposed;

            // if not closed manually
            if (_running)
            {
                _tcpServer = new TCPServerStream(_ipAddress, _port) { MessageLength = EventLength };
                _tcpServer.MessageReceived += tcpServer_MessageReceived;
                _tcpServer.Disposed += tcpServer_Disposed;
                _tcpServer.Start();
            }
        }

        public void Stop()
        {
            // Must come before Dispose, since the Disposed handler checks this flag to decide
            // whether to restart.
            _running = false;
            if (_tcpServer != null)
            {
                _tcpServer.Dispose();
            }
        }

        /// <summary>
        /// The sender writes each event as one serialized graph, back to back: a graph that reads
        /// is one event; one cut short (the read ran to the end) waits for more bytes; bytes that
        /// do not read are handed on whole, so that the handler reports them.
        /// </summary>
        private int EventLength(byte[] bytes, int count)
        {
            var stream = new MemoryStream(bytes, 0, count);
            try
            {
                _deserializer.Deserialize(stream);
                return (int)stream.Position;
            }
            catch (Exception)
            {
                // Suppose only 50 bytes of an 80-byte graph are present: the read hits position
                // 50, which equals count, so 0 is returned and the stream waits. A failure at
                // position 10 of 50 returns 50 instead.
                return stream.Position < count ? count : 0;
            }
        }

        private void tcpServer_MessageReceived(object sender, byte[] bytes)
        {
            try
            {
                var evt = _deserializer.Deserialize(new MemoryStream(bytes)) as LoggingEvent;
                if (evt != null && LoggingEventReceived != null)
                {
                    LoggingEventReceived(evt);
                }
            }
            catch (Exception ex)
            {
                // Only the first ten failures are traced, but the counter keeps counting; Start
                // resets it.
                if (_readExceptionCount < 10)
                {
                    Trace.WriteLine(ex.ToString());
                }
                _readExceptionCount++;
            }
        }
    }
}
