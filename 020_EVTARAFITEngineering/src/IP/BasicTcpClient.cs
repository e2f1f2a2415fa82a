/*
 * Obsolete TCP client built on BasicTcpTransceiver. Start records the address, port and buffer
 * sizes, connects on the calling thread and then keeps one asynchronous read pending. Each
 * completed read copies the received bytes into a new array, raises DataReceived through
 * OnDataReceived, logs the bytes as UTF-8 text and starts the next read. A zero-byte read or an
 * IOException ends the session through Stop, which closes the client and the stream and clears
 * IsRunning. A read that finishes after Stop raises ObjectDisposedException, which is ignored.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace EVTARA.FIT.Engineering.IP
{
    [Obsolete]
    public class BasicTcpClient : BasicTcpTransceiver
    {
        private TcpClient _tcpClient;

        public override void Start(string ipAddress, int port, int readBufferSize, int writeBufferSize)
        {
            // Calling Start on a running client first tears down the old connection.
            if (IsRunning)
            {
                Stop();
            }

            _ipAddress = ipAddress;

            // A null, empty or whitespace address falls back to loopback.
            if (string.IsNullOrWhiteSpace(_ipAddress))
                _ipAddress = "127.0.0.1";

            _port = port;
            _readBufferSize = readBufferSize;
            _writeBufferSize = writeBufferSize;

            // If Connect throws, IsRunning is never set, so the client stays stopped.
            Connect();

            IsRunning = true;
        }

        #region Private/Protected Methods

        protected void Connect()
        {
            _tcpClient = new TcpClient();
            // IPAddress.Parse accepts only a literal address, so a host name throws
            // FormatException here.
            _tcpClient.Connect(System.Net.IPAddress.Parse(_ipAddress), _port);
            _tcpClient.ReceiveBufferSize = _readBufferSize;
            _tcpClient.SendBufferSize = _writeBufferSize;

            _networkStream = _tcpClient.GetStream();

            BeginAsyncRead();
        }

        private void BeginAsyncRead()
        {
            // Copying the field into a local keeps Stop from nulling it between the check and
            // BeginRead.
            var stream = _networkStream;
            if (stream != null)
            {
                // Each read gets a new buffer, passed as the async state so ReadCompleted can tell
                // which array was filled.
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
                    // A read of zero bytes means the remote side closed the connection.
                    if (numReadBytes == 0)
                    {
                        Stop();
                        return;
                    }
                    var buffer = (byte[])iResult.AsyncState;

                    // Only the bytes actually read are handed on. For example, 12 bytes read into
                    // a 1024-byte buffer give subscribers a 12-byte array.
                    byte[] data = new byte[numReadBytes];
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
                // The stream was closed by Stop; there is nothing left to read.
            }
        }

        #endregion Private/Protected Methods

        #region BasicTcpTransceiver Members

        public override void Stop()
        {
            if (!IsRunning)
                return;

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
            var str = Encoding.UTF8.GetString(data);
            Logger.Debug("Client Read: " + str);
        }

    }
}
