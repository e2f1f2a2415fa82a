/*
 * Moves device messages through two worker queues: one sends, the other raises
 * DeviceMessageReceived. Incoming bytes from the message stream are split into CRLF-terminated
 * lines under _lock. In synchronous mode the send worker sends a query, blocks on
 * _completeInMsgQueue for its reply line, and passes that line to the receive worker tagged with
 * the query's TypeCode. In asynchronous mode each query's TypeCode goes into _msgHeaderQueue when
 * it is sent, and each arriving line takes the next header in order. Only ENIDeviceMessage
 * instances with IsQuery set expect a reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Communication;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using System.Threading;

namespace EVTARA.FIT.ENI
{
    // This class assumes application inter-device message protocol defined by the
    // ENI Device FIT API.
    internal class IODeviceMsgSynchronizer2 : ISendDeviceMessage, IDeviceMessageReceived
    {
        // Incoming messages will be synchronous, just set this directly if you want sync/Async op
        public bool Asynchronous { get; set;  }

        /// <summary>
        /// Both workers are started before the stream handler is attached, so the first incoming
        /// bytes already have a running consumer.
        /// </summary>
        public IODeviceMsgSynchronizer2(IMessageStream<byte[]> ioStream)
        {
            _sendMsgQueue = new ThreadProcQueue<DeviceMessage>(SendMsgProc);
            _msgReceivedQueue = new ThreadProcQueue<DeviceMessage>(MsgReceivedProc);

            _sendMsgQueue.Start();
            _msgReceivedQueue.Start();

            _completeInMsgQueue = new BlockingQueue<byte[]>();
            _partialInMsg = new List<byte>();
            _msgHeaderQueue = new Queue<object>();
			_lock = new object();

            _ioStream = ioStream;

            _ioStream.MessageReceived += new EventHandler45<byte[]>(ioStream_DataRead);
        }

        // Separate into individual messages, this is the "Input Adapter", device-specific
        private void ioStream_DataRead(object sender, byte[] msg)
        {
			// _lock also covers SendMsgProc's header enqueue and queue replacement, so those never
			// interleave with line splitting.
			lock(_lock)
			{
                // Loop over ioStream_DataRead logic for every byte, concatenating chunks
                for(int index = 0; index < msg.Length; index++)
                {
                    _partialInMsg.Add(msg[index]);

				    int i = _partialInMsg.Count;
				    // The check runs after every byte, so a terminator split across chunks is
				    // still found. Chunks "12\r" and "\n" yield the message "12".
				    if(i >= 2 && _partialInMsg[i - 2] == 13 && _partialInMsg[i - 1] == 10)
				    {
					    // remove last 2 bytes, this is the terminator for our protocol
					    byte[] copyParMsg = _partialInMsg.Take(i - 2).ToArray();
					    _partialInMsg.Clear();
	
                        // Handle differently based on Sync vs Async
                        if(!Asynchronous)
                        {
                            // A line that arrives with no synchronous query waiting stays queued
                            // until the next query replaces the queue.
                            _completeInMsgQueue.Enqueue(copyParMsg);
                        }
                        else
                        {
                            if(_msgHeaderQueue.Count > 0)
                            {
                                object msgHeader = null;

                                if(Logger.IsTraceEnabled)
                                {
                                    string msgString = Encoding.UTF8.GetString(copyParMsg);
                                    Logger.Trace("Read: " + msgString);
                                }

                                // Pairing is by position: the Nth line received takes the header
                                // of the Nth query sent.
                                msgHeader = _msgHeaderQueue.Dequeue();
                                _msgReceivedQueue.Enqueue(new DeviceMessage(msgHeader, copyParMsg));
                            }
                            else
                            {
                                Logger.Warn("Message header queue empty. Unexpected device data received.");
                            }
                        }
				    }
                }
			}
        }

        private bool SendMsgProc(DeviceMessage msg)
        {
            if(Logger.IsTraceEnabled)
            {
                string msgString = Encoding.UTF8.GetString(msg.Data).Trim(new char[]{'\r', '\n'});
                Logger.Trace("Write: " + msgString);
            }

            // Messages of any other type are sent without waiting for a reply.
            bool msgExpectsResponse = msg is ENIDeviceMessage ? ((ENIDeviceMessage)msg).IsQuery : false;

            if(Asynchronous && msgExpectsResponse)
            {
                lock(_lock)
                {
                    // Queued before Send, so a reply that arrives quickly already finds its
                    // header.
                    _msgHeaderQueue.Enqueue(msg.TypeCode);
                }
            }

            if(!Asynchronous && msgExpectsResponse)
            {
                // Replies left over from an earlier query that timed out are discarded before
                // this query is sent.
                lock(_lock)
                {
                    _completeInMsgQueue = new BlockingQueue<byte[]>();
                }
            }

            _ioStream.Send(msg.Data);

            if(!Asynchronous && msgExpectsResponse)
            {
                // A synchronous query blocks the send thread for up to 30 seconds, so later
                // messages wait behind it. A query left unanswered by then passes no reply on.
                byte[] responseMsg = _completeInMsgQueue.Dequeue(30000);
                if(responseMsg == null) return true;

                if(Logger.IsTraceEnabled)
                {
                    string msgString = Encoding.UTF8.GetString(responseMsg);
                    Logger.Trace("Read:  " + msgString);
                }

                // The reply takes the query's TypeCode and is raised on the receive worker, not on
                // this send thread.
                _msgReceivedQueue.Enqueue(new DeviceMessage(msg.TypeCode, responseMsg));
            }

            return true;
        }

        /// <summary>
        /// Runs on the receive worker's thread, one message at a time in queue order.
        /// </summary>
        private void MsgReceivedProc(DeviceMessage msg)
        {
            if(DeviceMessageReceived != null)
            {
                DeviceMessageReceived(this, new DeviceMessageEventArgs(msg));
            }
        }

        #region ISendDeviceMessage Members

        #region Public Members

        /// <summary>
        /// Subscribers are attached to the send worker's ExceptionThrown event; OutputProcException
        /// below uses the receive worker's.
        /// </summary>
        public event EventHandler<ExceptionEventArgs> InputProcException
        {
            add { _sendMsgQueue.ExceptionThrown += value; }
            remove { _sendMsgQueue.ExceptionThrown -= value; }
        }

        public event EventHandler<ExceptionEventArgs> OutputProcException
        {
            add { _msgReceivedQueue.ExceptionThrown += value; }
            remove { _msgReceivedQueue.ExceptionThrown -= value; }
        }

        // Pass timeout in milleseconds
        public bool WaitForSendQueueEmpty(int timeout)
        {
            return _sendMsgQueue.WaitForQueueEmpty(timeout);
        }

        /// <summary>
        /// Returns at once; the message is written later on the send worker's thread.
        /// </summary>
        public void SendDeviceMessage(DeviceMessage msg)
        {
            _sendMsgQueue.Enqueue(msg);
        }

        #endregion

        #region Private Members

        private ThreadProcQueue<DeviceMessage> _sendMsgQueue;

        #endregion

        #endregion

        #region IDeviceMessageReceived Members

        #region Public Members

        public event EventHandler<DeviceMessageEventArgs> DeviceMessageReceived;

        #endregion

        #region Private Members

        private ThreadProcQueue<DeviceMessage> _msgReceivedQueue;
        private static ILogger Logger = LoggingService.GetLogger("IODeviceMsgSynchronizer2");

        #endregion

        #endregion

        #region Private Members

        private IMessageStream<byte[]> _ioStream;
        private BlockingQueue<byte[]> _completeInMsgQueue;
        private List<byte> _partialInMsg;
        private object _lock;
        private Queue<object> _msgHeaderQueue;

        /// <summary>
        /// The event stays set while at least one item is queued, so Dequeue can wait on it instead
        /// of polling.
        /// </summary>
        class BlockingQueue<T>
        {
            public BlockingQueue()
            {
                _queue = new Queue<T>();
                _queueLock = new object();
                _queueReadyEvent = new ManualResetEvent(false);
            }

            public void Enqueue(T item)
            {
                lock(_queueLock)
                {
                    _queue.Enqueue(item);
                    _queueReadyEvent.Set();
                }
            }

            /// <summary>
            /// With two items queued, the first call leaves the event set and the second resets it.
            /// </summary>
            public T Dequeue(int timeout)
            {
                // A wait that times out found nothing queued, so the default value is returned.
                if(!_queueReadyEvent.WaitOne(timeout)) return default(T); // NOTE: assumes one consumer, does not dequeue spuriously

                T val;
                lock(_queueLock)
                {
                    val = _queue.Dequeue();
                    if(_queue.Count == 0) 
                    {
                        _queueReadyEvent.Reset();
                    }
                }
                return val;
            }

            private Queue<T> _queue;
            private object _queueLock;
            private ManualResetEvent _queueReadyEvent;
        }

        #endregion
    }
}
