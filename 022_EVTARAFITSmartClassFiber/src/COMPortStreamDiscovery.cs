/*
 * Hands out one shared COMPortStream per COM port name and tracks the ports that an underlying COM
 * port discovery reports. The stream cache is static, so every instance and every caller of
 * GetStream sees the same stream for a port, and all cache access goes through _SLock. Each
 * instance listens to the underlying discovery and raises its own arrival and removal events once
 * per port. A removal also drops the stream from the shared cache and disposes it. A stream
 * disposed elsewhere removes itself from the cache through its Disposed event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using EVTARA.FIT.Logging;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Streams;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Communication.Discovery;

namespace EVTARA.FIT.SmartClassFiber
{
	public class COMPortStreamDiscovery : IDiscoveryBase<COMPortStream>, IDisposable, IDiscovery<IMessageStream<byte[]>>
	{
		private static ILogger Logger = LoggingService.GetLogger(typeof(COMPortStreamDiscovery));
		private IDiscovery<COMPortInfo> _usbComPortDisco;
		/// <summary>
		/// Ports this instance has already announced; the bool results of Add and Remove gate the
		/// events, so a port is announced once until it is removed.
		/// </summary>
		private DotNetCommons.Collections.Set<string> _availableCOMPorts;
        /// <summary>
        /// Shared by all instances and keyed by port name, each entry pairing the cached stream
        /// with the hardware ID it was created with; read or write it only under _SLock.
        /// </summary>
        private static IDictionary<string, Tuple<COMPortStream, HardwareID>> _Items;
        private static object _SLock;
		private EventHandler45<IMessageStream<byte[]>> _itemArrived;
		private EventHandler45<IMessageStream<byte[]>> _itemRemoved;

        static COMPortStreamDiscovery()
        {
            _Items = new Dictionary<string, Tuple<COMPortStream, HardwareID>>();
            _SLock = new object();
            // Read only when a stream is created, so changing it later leaves already cached
            // streams unchanged.
            UseByteArrayPool = true;
        }

        public static bool UseByteArrayPool
        {
            get;
            set;
        }

        public static COMPortStream GetStream(string portName)
        {
            return GetStream(portName, default(HardwareID));
        }

        /// <summary>
        /// A cached stream is returned as is and the id argument is then ignored: a first call for
        /// "COM3" with id A creates the stream, a later call with id B returns that same stream,
        /// and GetHardwareID still gives A.
        /// </summary>
        private static COMPortStream GetStream(string portName, HardwareID id)
        {
            lock (_SLock)
            {
                if (_Items.ContainsKey(portName))
                {
                    return _Items[portName].Item1;
                }

                COMPortStream stream = new COMPortStream(portName);
                stream.UseByteArrayPool = UseByteArrayPool;
				stream.ConnectionType = EVTARA.FIT.Communication.ConnectionType.USB;
                stream.Properties.Add("HardwareID", id);
                stream.Properties.Add("StreamFormat", "SCF");
                // Lets a stream disposed by its user leave the cache, so the next GetStream for
                // that port builds a fresh stream.
                stream.Disposed += new EventHandler(stream_Disposed);

                _Items.Add(portName, new Tuple<COMPortStream, HardwareID>(stream, id));
                
                return stream;
            }
        }

        /// <summary>
        /// Relies on the stream's ConnectionString being the port name it was cached under;
        /// otherwise RemoveStream finds no entry.
        /// </summary>
        private static void stream_Disposed(object sender, EventArgs e)
        {
            RemoveStream(((COMPortStream)sender).ConnectionString);
        }

        private static void RemoveStream(string portName)
        {
            lock (_SLock)
            {
                if (_Items.ContainsKey(portName))
                {
                    COMPortStream stream = _Items[portName].Item1;
                    // Detached before disposing so the Disposed event raised by Dispose below does
                    // not call back into RemoveStream.
                    stream.Disposed -= stream_Disposed;
                    _Items.Remove(portName);
                    if (stream != null && !stream.IsDisposed)
                    {
                        stream.Dispose();
                    }
                }
            }
        }

        public static HardwareID GetHardwareID(string portName)
        {
            lock (_SLock)
            {
                if (_Items.ContainsKey(portName))
                {
                    return _Items[portName].Item2;
                }
                // Ports not in the cache yield the default HardwareID.
                return default(HardwareID);
            }
        }

        public COMPortStreamDiscovery(IEnumerable<HardwareID> validHardwareIDs)
            : this(new USBCOMPortDiscovery(validHardwareIDs))
        {
        }

        /// <summary>
        /// Hands out streams for the ports that the given COM port discovery (such as a filter over
        /// the USB one) announces.
        /// </summary>
        public COMPortStreamDiscovery(IDiscovery<COMPortInfo> comPortDiscovery)
        {
            _availableCOMPorts = new DotNetCommons.Collections.Set<string>();
            _usbComPortDisco = comPortDiscovery;

            // Ports already present are added before subscribing; no one can have subscribed yet,
            // so they are only recorded and reach callers through GetAvailableItems.
            foreach (var info in _usbComPortDisco.GetAvailableItems())
            {
                TryAddDevice(info);
            }

            _usbComPortDisco.ItemArrived += usbComPortDisco_ItemArrived;
            _usbComPortDisco.ItemRemoved += usbComPortDisco_ItemRemoved;
        }

        private void usbComPortDisco_ItemArrived(object sender, COMPortInfo e)
        {
            TryAddDevice(e);
        }

        private void usbComPortDisco_ItemRemoved(object sender, COMPortInfo e)
        {
            TryRemoveDevice(e);
        }


        private void TryAddDevice(COMPortInfo info)
        {
            COMPortStream stream = GetStream(info.PortName, info.HardwareID);
            if(stream == null)
            {
                Logger.Debug("COM Port {0} detected but another process already has it open. Discarding it.", info.PortName);
                return;
            }

            if (_availableCOMPorts.Add(info.PortName))
            {
                Logger.Debug( "COM Port arrived: " + info.PortName );
                if (ItemArrived != null)
                    ItemArrived(this, new DiscoveryEventArgs<COMPortStream>(stream, DiscoveryEventType.ItemArrived));

                if (_itemArrived != null)
                    _itemArrived(this, stream);
            }
        }

        private void TryRemoveDevice(COMPortInfo info)
        {
            string portName = info.PortName;
            // Looks up the cached stream, or creates one, so the removal events can carry a stream
            // object.
            COMPortStream stream = GetStream(info.PortName, info.HardwareID);

            if(stream != null)
            {
                if (_availableCOMPorts.Remove(portName))
                {
                    Logger.Debug("COM Port removed: " + portName);
                    if (ItemRemoved != null)
                        ItemRemoved(this, new DiscoveryEventArgs<COMPortStream>(stream, DiscoveryEventType.ItemRemoved));

                    if (_itemRemoved != null)
                        _itemRemoved(this, stream);
                }
            }
            
            // Runs whether or not this instance announced the port, and because the cache is
            // static the stream disappears for every instance.
            RemoveStream(portName);
        }

        public IEnumerable<COMPortStream> GetAvailableItems()
        {
            lock (_SLock)
            {
                // Returns a snapshot array built under the lock; ports missing from the cache get
                // new streams with their reported hardware ID.
                return _usbComPortDisco.GetAvailableItems().Select<COMPortInfo, COMPortStream>(info => GetStream(info.PortName, info.HardwareID)).Where(s => s != null).ToArray();
            }
        }

		public event EventHandler<DiscoveryEventArgs<COMPortStream>> ItemArrived;
		public event EventHandler<DiscoveryEventArgs<COMPortStream>> ItemRemoved;

		IEnumerable<IMessageStream<byte[]>> IDiscovery<IMessageStream<byte[]>>.GetAvailableItems()
		{
			return GetAvailableItems();
		}

		/// <summary>
		/// The interface events use their own delegate fields, separate from the public typed
		/// events; TryAddDevice and TryRemoveDevice raise both with the same stream.
		/// </summary>
		event EventHandler45<IMessageStream<byte[]>> IDiscovery<IMessageStream<byte[]>>.ItemArrived
		{
			add { _itemArrived += value; }
			remove { _itemArrived -= value; }
		}

		event EventHandler45<IMessageStream<byte[]>> IDiscovery<IMessageStream<byte[]>>.ItemRemoved
		{
			add { _itemRemoved += value; }
			remove { _itemRemoved -= value;	}
		}

		/// <summary>
		/// Only detaches from and disposes the underlying discovery; cached streams stay in the
		/// shared cache.
		/// </summary>
		public void Dispose()
		{
			_usbComPortDisco.ItemArrived -= usbComPortDisco_ItemArrived;
			_usbComPortDisco.ItemRemoved -= usbComPortDisco_ItemRemoved;
			var disposable = _usbComPortDisco as IDisposable;
			if (disposable != null)
				disposable.Dispose();
		}
	}
}
