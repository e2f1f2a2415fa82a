/*
 * Obsolete TCP server built on BasicTcpTransceiver that accepts a single connection. Start stores
 * the settings, sets IsRunning at once and queues Connect on the thread pool. There a listener
 * waits for one client, applies the buffer sizes and starts the same chain of asynchronous reads
 * the client uses. Received bytes are raised through DataReceived and logged as UTF-8 text. Stop
 * stops the listener first, which makes a blocked accept throw, and then closes the client and the
 * stream.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace EVTARA.FIT.Engineering.IP
{
    [Obsolete]
    public class BasicTcpServer : BasicTcpTransceiver
    {
        private TcpClient _tcpClient;
        private TcpListener _tcpListener;

        public override void Start(string ipAddress, int port, int readBufferSize, int writeBufferSize)
        {
            if (IsRunning)
            {
                Stop();
            }

            _ipAddress = ipAddress;

            if (string.IsNullOrWhiteSpace(_ipAddress))
                _ipAddress = "127.0.0.1";

            _port = port;
            _readBufferSize = readBufferSize;
            _writeBufferSize = writeBufferSize;

            // IsRunning is true while the server is still waiting for a client, so Stop can cancel
            // the wait. A failed listen clears it again in Connect.
            IsRunning = true;

            // Accepting blocks, so it runs on a pool thread and Start returns at once. Listen
            // errors show up only in the log.
            ThreadPool.QueueUserWorkItem(o => Connect());
        }

        #region Private/Protected Methods

        protected void Connect()
        {
            TcpListener listener = null;
            try
            {
                listener = new TcpListener(System.Net.IPAddress.Parse(_ipAddress), _port);
                // The listener is stored before it starts so that Stop can stop it and unblock
                // AcceptTcpClient.
                _tcpListener = listener;
                listener.Start();
                // No second accept is made. The listener stays open until Stop.
                _tcpClient = listener.AcceptTcpClient(); //blocked until connected

                _tcpClient.ReceiveBufferSize = _readBufferSize;
                _tcpClient.SendBufferSize = _writeBufferSize;

                _networkStream = _tcpClient.GetStream();

                BeginAsyncRead();
            }
            catch (Exception ex) when (ex is SocketException || ex is FormatException)
            {
                Logger.Debug("Server listen failed: " + ex.Message);
                // If Stop or a restart has already cleared or replaced the listener, this failure
                // belongs to an older session, and calling Stop here would end the newer one.
                if (_tcpListener == listener)
                    Stop();
            }
        }

        private void BeginAsyncRead()
        {
            var stream = _networkStream;
            if (stream != null)
            {
                var recBuf = new byte[_readBufferSize];
                stream.BeginRead(recBuf, 0, _readBufferSize, ReadCompleted, recBuf);
            }
        }

        protected void ReadCompleted(IAsyncResult iResult)
        {
            try
            {
                var stream = _networkStream;
                if (stream != null)
                {
                    int numReadBytes = stream.EndRead(iResult);
                    // A read of zero bytes means the client closed the connection.
                    if (numReadBytes == 0)
                    {
                        Stop();
                        return;
                    }

                    // The buffer handed to BeginRead comes back as the async state.
                    var buffer = (byte[])iResult.AsyncState;

                    var data = new byte[numReadBytes];
                    Array.Copy(buffer, data, numReadBytes);

                    OnDataReceived(data);

                    // The next read is started only from this callback, so at most one read is
                    // pending at a time.
                    BeginAsyncRead();
                }
            }
            catch (System.IO.IOException)
            {
                Stop();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        #endregion Private/Protected Methods

        #region BasicTcpTransceiver Members

        public override void Stop()
        {
            if (!IsRunning)
                return;

            // The listener is stopped first so that a pending AcceptTcpClient in Connect throws
            // and its work item ends.
            if (_tcpListener != null)
            {
                _tcpListener.Stop();
                _tcpListener = null;
            }

            if (_tcpClient != null)
            {
                _tcpClient.Close();
                _tcpClient = null;
            }

            if (_networkStream != null)
            {
                _networkStream.Close();
                _networkStream = null;
            }

            IsRunning = false;
        }

        #endregion BasicTcpTransceiver Members

        protected override void OnDataReceived(byte[] data)
        {
            base.OnDataReceived(data);

            //debug code to dump received data to debug window
            string str = Encoding.UTF8.GetString(data);
            Logger.Debug("Server Read: " + str);
        }
    }
}
