/*
 * Receives log4net events sent as UDP datagrams and raises LoggingEventReceived on a background
 * listener thread. Each datagram is either one whole serialized event, or, when
 * FragmentedSendBuffers is set, a piece of a message whose first datagram begins with the total
 * length. Deserialize tries FITBinaryFormatter first and falls back to BinaryFormatter. That
 * formatter's MySerializationBinder refuses every type that is not a non-generic log4net type or a
 * simple core-library type. Stop disposes the socket and aborts the thread, and the loop treats
 * the resulting exceptions as a normal end.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using log4net.Core;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Threading;
using EVTARA.FIT.Communication.Streams;

namespace EVTARA.FIT.Logging.Viewer
{
    class UdpBinAppenderListener
    {
        private UdpClient _udpClient;
        private Thread _listenLoopThread;
        private BinaryFormatter _deserializer;
        private FITBinaryFormatter _fitBinFormatter;

        /// <summary>
        /// Holds the message being reassembled; null means the next datagram starts a new message.
        /// </summary>
        private MemoryStream _rxBuffer;
        /// <summary>
        /// Total byte count announced by the first datagram of the current message.
        /// </summary>
        private int _rxBytes;

        public event Action<LoggingEvent> LoggingEventReceived;
        public bool FragmentedSendBuffers { get; set; }

        public UdpBinAppenderListener()
        {
            _deserializer = new BinaryFormatter();
            _deserializer.Binder = new MySerializationBinder();
            _fitBinFormatter = new FITBinaryFormatter();
        }

        public void Start(int port)
        {
            _udpClient = new UdpClient();
            // Address reuse together with non-exclusive use lets more than one socket bind this
            // port.
            _udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _udpClient.Client.ExclusiveAddressUse = false;
            _udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, port));

            _listenLoopThread = new Thread(ListenLoop);
            _listenLoopThread.IsBackground = true;
            _listenLoopThread.Start();
        }

        public void Stop()
        {
            if (_udpClient != null)
            {
                ((IDisposable)_udpClient).Dispose();
            }
            if (_listenLoopThread != null)
            {
                _listenLoopThread.Abort();
            }
        }

        private void ListenLoop()
        {
            try
            {
                while (true)
                {
                    IPEndPoint remoteEndpoint = null;
                    var bytes = _udpClient.Receive(ref remoteEndpoint);

                    // single buffer containing entire message
                    if (!FragmentedSendBuffers)
                    {
                        var evt = Deserialize(new MemoryStream(bytes));
                        if (evt != null)
                        {
                            if (LoggingEventReceived != null)
                            {
                                LoggingEventReceived(evt);
                            }
                        }
                    }
                    else // multiple buffers containing one message
                    {
                        int index = 0;
                        if (_rxBuffer == null)
                        {
                            // The length prefix is read in machine byte order by BitConverter and
                            // is not counted in the total. Example: with a prefix of 3000 and
                            // 1400-byte datagrams, the buffer holds 1396 after the first, then
                            // 2796, and the third completes the message.
                            _rxBytes = BitConverter.ToInt32(bytes, 0);
                            _rxBuffer = new MemoryStream();
                            index = 4;
                        }

                        // add rx buffer to memory stream
                        _rxBuffer.Write(bytes, index, bytes.Length - index);

                        // if received entire message, deserialize
                        if (_rxBuffer.Length >= _rxBytes)
                        {
                            _rxBuffer.Seek(0, SeekOrigin.Begin);
                            var evt = Deserialize(_rxBuffer);
                            // Cleared whether or not deserialization succeeded, so a bad message
                            // does not hold up the ones after it.
                            _rxBuffer = null;

                            // if event received, fire event handler
                            if (evt != null)
                            {
                                if (LoggingEventReceived != null)
                                {
                                    LoggingEventReceived(evt);
                                }
                            }
                        }
                    }
                }
            }
            catch (ObjectDisposedException)
            { }
            catch (SocketException)
            { }
            catch (ThreadAbortException)
            { }
        }

        private LoggingEvent Deserialize(Stream stream)
        {
            try
            {
                // A null result means the stream is not in FIT format; the stream is then rewound
                // so BinaryFormatter reads from the start. Any exception, including one from the
                // binder, yields null and the event is dropped.
                var evt = _fitBinFormatter.Deserialize(stream);
                if (evt != null)
                {
                    return evt;
                }
                else
                {
                    stream.Position = 0;
                    return _deserializer.Deserialize(stream) as LoggingEvent;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    class MySerializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = null;
            // Any assembly name containing log4net resolves against the log4net assembly loaded
            // here, whatever version the stream names.
            if (assemblyName.Contains("log4net"))
            {
                try
                {
                    var log4netAssembly = typeof(log4net.LogManager).Assembly;
                    type = log4netAssembly.GetType(typeName);
                    // Rejects generic types and any type the lookup returned from another
                    // assembly.
                    if (type != null && (type.Assembly != log4netAssembly || type.IsGenericType))
                    {
                        type = null;
                    }
                }
                catch { }
            }
            else if (IsCoreLibrary(assemblyName))
            {
                try
                {
                    type = typeof(object).Assembly.GetType(typeName);
                    // Only simple types from the core library pass: System.String[] is allowed,
                    // while System.Collections.Hashtable is refused.
                    if (type != null && !IsSimpleType(type))
                    {
                        type = null;
                    }
                }
                catch { }
            }

            if (type == null)
            {
                throw new SerializationException("Unexpected type in logging event: " + typeName + ", " + assemblyName);
            }

            return type;
        }

        private static bool IsCoreLibrary(string assemblyName)
        {
            try
            {
                // Compares only the simple name; a string AssemblyName cannot parse counts as not
                // the core library.
                return string.Equals(new AssemblyName(assemblyName).Name, "mscorlib", StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        private static bool IsSimpleType(Type type)
        {
            // Strips every array rank, so int[][] is judged as int.
            while (type.IsArray)
            {
                type = type.GetElementType();
            }

            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime)
                || type == typeof(decimal) || type == typeof(TimeSpan) || type == typeof(Guid);
        }
    }
}
