/*
 * Pairs replies from a device input stream with earlier requests, and keeps sending gated on a
 * handshake. Synchronize writes ":APPM:VER?" and waits for inStream_DataRead to see a reply line;
 * the first reply becomes the serial number and later handshakes must match it. inStream_DataRead
 * collects bytes into CRLF-terminated lines and matches each line first-in-first-out with messages
 * queued by SendDeviceMessage, raising DeviceMessageReceived. _syncLock guards the flags and the
 * input buffer, and _Qlock guards the sent queue. Adapt must be called before any input arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using System.Threading;

namespace EVTARA.FIT.ENI
{
    [Obsolete("Use IODeviceMsgSynchronizer2")]
    internal class IODeviceMsgSynchronizer : IInputStreamAdapter, IDeviceMessageReceived, ISendDeviceMessage
    {
        public IODeviceMsgSynchronizer(OutputMessageQueue outMsgQueue, IDeviceOutputStream outStream, int syncWaitTimeout)
        {
            _outMsgQueue = outMsgQueue;
            _outStream = outStream;
            outMsgQueue.SyncWaitTimedOut += new EventHandler(outMsgQueue_SyncWaitTimedOut);
            _syncWaitTimeout = syncWaitTimeout;
            _buildingMsgData = new List<byte>(256);
            _sentMsgQueue = new Queue<DeviceMessage>();
            _Qlock = new object();
            _syncLock = new object();
            _syncWaitHandle = new ManualResetEvent(false);
        }

        /// <summary>
        /// Marks the link unsynchronized, so sends are dropped and input is ignored, then
        /// resynchronizes on a pool thread. Failures there are only logged.
        /// </summary>
        private void outMsgQueue_SyncWaitTimedOut(object sender, EventArgs e)
        {
            Logger.Debug("SyncWait Timed Out!");
            _isSynchronized = false;
            ThreadPool.QueueUserWorkItem(delegate(object o)
            {
                try
                {
                    Synchronize();
                }
                catch(Exception ex)
                {
                    Logger.Error("Error re-synchronizing", ex);
                }
            });
        }

        /// <summary>
        /// Returns true only if a matching reply line arrived within 1000 ms. On success, output
        /// buffers, partial input and both message queues are cleared, so no reply from before the
        /// handshake gets paired with a later request.
        /// </summary>
        public bool Synchronize()
        {
            lock(_syncLock)
            {
                _isSynchronizing = true;
                _syncWaitHandle.Reset();

                bool syncDone = false;
                PseudoWaitHandle handle = new PseudoWaitHandle();
                ThreadPool.QueueUserWorkItem(delegate(object o)
                {
                    byte[] serialNoRequest = Encoding.ASCII.GetBytes(":APPM:VER?" + Environment.NewLine);
                    _outStream.Write(serialNoRequest, 0, serialNoRequest.Length);
                    // syncDone is written on the pool thread and read below only after handle
                    // signals.
                    syncDone = _syncWaitHandle.WaitOne(1000);
                    handle.Set();
                });
                // The outer thread releases _syncLock while it waits here; inStream_DataRead needs
                // that lock to finish the handshake.
                Monitor.Exit(_syncLock);
                try
                {
                    handle.WaitOne();
                }
                finally
                {
                    Monitor.Enter(_syncLock);
                }
                if(syncDone)
                {
                    _outStream.FlushBuffers();
                    _buildingMsgData.Clear();
                    _sentMsgQueue.Clear();
                    _outMsgQueue.Clear();
                }
                return syncDone;
            }
        }

        #region IInputStreamAdapter Members

        /// <summary>
        /// Only one stream feeds this object at a time; the previous stream's handler is removed
        /// first.
        /// </summary>
        public void Adapt(IDeviceInputStream inStream)
        {
            if(inStream == null)
            {
                throw new ArgumentNullException("inStream");
            }

            if(_inStream != null)
            {
                _inStream.DataRead -= new EventHandler<DataEventArgs>(inStream_DataRead);
            }
            _inStream = inStream;

            if(_inStream != null)
            {
                _inStream.DataRead += new EventHandler<DataEventArgs>(inStream_DataRead);
            }
        }

        /// <summary>
        /// Runs under _syncLock. Bytes arriving while neither synchronized nor synchronizing are
        /// discarded, not buffered.
        /// </summary>
        private void inStream_DataRead(object sender, DataEventArgs e)
        {
            lock(_syncLock)
            {
                if(!_isSynchronized && !_isSynchronizing) return;
                _buildingMsgData.AddRange(e.Bytes);
                int i;
                // Handles every complete line in the buffer and keeps any partial tail. Buffer
                // "OK\r\nAB" gives i = 4, takes "OK\r\n" and leaves "AB" for the next read.
                while((i = FindTerminatorEnd()) > 0)
                {
                    if(_buildingMsgData[i - 2] == 13 && _buildingMsgData[i - 1] == 10) // \r\n terminator
                    {
                        byte[] msgData = _buildingMsgData.GetRange(0, i).ToArray();
                        _buildingMsgData.RemoveRange(0, i);

                        if(_isSynchronizing)
                        {
                            string response = Encoding.UTF8.GetString(msgData).Trim(new char[] { '\r', '\n' });
                            // While synchronizing, reply lines that don't match the recorded
                            // serial number are discarded and the handshake keeps waiting.
                            if(_serialNo == null)
                            {
                                _serialNo = response;
                                _isSynchronizing = false;
                                _isSynchronized = true;
                                _syncWaitHandle.Set();
                            }
                            else
                            {
                                if(response == _serialNo)
                                {
                                    _isSynchronizing = false;
                                    _isSynchronized = true;
                                    _syncWaitHandle.Set();
                                }
                            }
                        }
                        else
                        {
                            // The oldest queued request takes this line. Its wait handle is set
                            // before the event is raised, and the reply carries the request's
                            // TypeCode.
                            DeviceMessage sentMsg = null;
                            lock(_Qlock) // very quick locking here
                            {
                                if(_sentMsgQueue.Count > 0)
                                {
                                    sentMsg = _sentMsgQueue.Dequeue();
                                }
                            }

                            if(sentMsg != null)
                            {
                                if(sentMsg.WaitHandle != null)
                                {
                                    sentMsg.WaitHandle.Set();
                                }

                                DeviceMessage receivedMsg = new DeviceMessage(sentMsg.TypeCode, msgData);

                                if(DeviceMessageReceived != null)
                                {
                                    DeviceMessageReceived(this, new DeviceMessageEventArgs(receivedMsg));
                                }
                            }
                            else
                            {
                                Logger.Debug("Recieved unexpected DeviceMessage!");
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the index just past the first CR LF pair, or -1 if there is none. For "A\r\n"
        /// this is 3.
        /// </summary>
        private int FindTerminatorEnd()
        {
            for(int k = 1; k < _buildingMsgData.Count; k++)
            {
                if(_buildingMsgData[k - 1] == 13 && _buildingMsgData[k] == 10)
                {
                    return k + 1;
                }
            }
            return -1;
        }
        #endregion

        #region IDeviceMessageReceived Members

        public event EventHandler<DeviceMessageEventArgs> DeviceMessageReceived;

        #endregion

        #region IDeviceMessageSender Members

        /// <summary>
        /// The trace is logged even for messages dropped below. Only messages with a WaitHandle
        /// join _sentMsgQueue, so only they are matched with reply lines.
        /// </summary>
        public void SendDeviceMessage(DeviceMessage msg)
        {
            if (Logger.IsTraceEnabled)
            {
                string msgString = Encoding.UTF8.GetString(msg.Data).Trim(new char[] { '\r', '\n' });
                Logger.Trace("Write: " + msgString);
            }

            if(!_isSynchronized)
            {
                return;
            }

            if(msg.WaitHandle != null)
            {
                lock(_Qlock) // very quick locking here
                {
                    _sentMsgQueue.Enqueue(msg);
                }
            }
            _outMsgQueue.SendDeviceMessage(msg);
        }

        #endregion


        #region Private Members

        OutputMessageQueue _outMsgQueue;
        IDeviceInputStream _inStream;
        IDeviceOutputStream _outStream;
        Queue<DeviceMessage> _sentMsgQueue;
        List<byte> _buildingMsgData;
        object _Qlock;
        object _syncLock;
        /// <summary>
        /// Starts true, so messages go out before any Synchronize call. _serialNo stays null until
        /// the first successful handshake.
        /// </summary>
        bool _isSynchronized = true;
        int _syncWaitTimeout;
        bool _isSynchronizing;
        ManualResetEvent _syncWaitHandle;

        string _serialNo;
        #endregion

        #region Logger
        static ILogger Logger = LoggingService.GetLogger("IODeviceMsgSynchronizer");
        #endregion
    }
}
