/*
 * Base for the TCP classes: holds the address, port, buffer sizes and network stream that
 * subclasses fill in, a logger named after the concrete type, and the DataReceived event.
 * Subclasses implement Start and Stop; OnDataReceived is the override point and by default only
 * raises DataReceived. SendData writes synchronously to the stream and stops the transceiver on an
 * IOException.
 */
#region Using Directives

using System;
using System.Net.Sockets;
using EVTARA.FIT.Logging;
using System.Threading;
using System.IO;

#endregion

namespace EVTARA.FIT.Engineering.IP
{
    [Obsolete]
    public abstract class BasicTcpTransceiver
    {
        #region Declarations

        protected ILogger Logger;

        public BasicTcpTransceiver()
        {
            // GetType here returns the runtime subclass, so a BasicTcpClient logs under its own
            // type.
            Logger = LoggingService.GetLogger(GetType());            
        }

        protected string _ipAddress;
        protected int _port;
        protected int _readBufferSize, _writeBufferSize;
        protected Thread _readThread;
        protected NetworkStream _networkStream;   

        public event EventHandler<DataEventArgs> DataReceived;

        #endregion
        
        #region Properties        
        
        public string IPAddress
        {
            get { return _ipAddress; }
        }

        public int Port
        {
            get { return _port; }
        }

        public Boolean IsRunning
        {
            get;
            protected set;
        }
        #endregion

        #region Methods

        public abstract void Start(String ipAddress, int port, int readBufferSize, int writeBufferSize);
        public abstract void Stop();

        protected void NotifyDataReceived(byte[] data)
        {
            // With no subscribers the received data is dropped.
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
            // Before Start or after Stop there is no stream, and SendData does nothing.
            if (_networkStream != null)
            {
                try
                {
                    _networkStream.Write(data, 0, data.Length);
                }
                catch (IOException e)
                {               
                    Console.WriteLine(e.ToString());
                    Stop();
                }                
            }
        }

        #endregion
        
    }
}
