/*
 * Keeps a keyed collection of microscope interfaces in step with a lower-level discovery. The
 * source is either raw byte streams or already-identified binary message streams, chosen by
 * constructor. Each constructor adds the streams already present, then follows the source's
 * arrival and removal events. A new USB stream goes through speed negotiation with a temporary
 * DolphinDevInterface and DolphinDeviceHost. A DolphinDevInterface is added only when negotiation
 * returns true; a false result follows a USB reset or an unresponsive device, and the stream is
 * disposed. The process environment variable p5kForceFS carries the full-speed decision from one
 * negotiation to the next.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.SmartClassFiber
{
    public class DolphinDevInterfaceDiscovery : DiscoveryBase<IMicroscopeDevInterface, string>, IDisposable
    {
        private static ILogger Logger = LoggingService.GetLogger(typeof(DolphinDevInterfaceDiscovery));
        /// <summary>
        /// Raised with EventArgs.Empty when a probed stream does not answer. This happens either
        /// during device-info population on the byte-stream path or when the negotiation host
        /// reports not responding.
        /// </summary>
        public event EventHandler UnresponsiveDeviceConnected;

        /// <summary>
        /// provides in depth information of the microscope
        /// currently invoked using IMicroscopeScanner
        /// </summary>
        /// <param name="binMsgStreamDisco"></param>
        public DolphinDevInterfaceDiscovery(IDiscovery<ISCFBinaryMsgStream> binMsgStreamDisco)
            : base(mdi => (string)mdi.Cast<SCFDeviceInterfaceBase>().ConnectionPathID)
        {
	        // Only this constructor sets _streamDisco2 and the other only sets _streamDisco, so
	        // one of the two fields stays null.
	        _streamDisco2 = binMsgStreamDisco;

            // Streams present before construction are added here, before the event handlers are
            // attached. The ContainsKey check in AddDeviceImpl makes a later arrival of the same
            // connection a no-op.
            foreach (var binMsgStream in _streamDisco2.GetAvailableItems())
                AddDeviceImpl(binMsgStream);

            _streamDisco2.ItemArrived += streamDisco2_ItemArrived;
            _streamDisco2.ItemRemoved += streamDisco2_ItemRemoved;
        }

        /// <summary>
        /// Only providing basic information, currently used by the application
        /// </summary>
        /// <param name="streamDisco"></param>
        /// <param name="unresponsiveDeviceHandler"></param>
        public DolphinDevInterfaceDiscovery(IDiscovery<IMessageStream<byte[]>> streamDisco, EventHandler unresponsiveDeviceHandler = null)
            : base(mdi => (string)mdi.Cast<SCFDeviceInterfaceBase>().ConnectionPathID)
        {
            // Attached before the initial scan below, because AddDeviceImpl can raise
            // UnresponsiveDeviceConnected during construction and a handler added after the
            // constructor would miss that.
            if (unresponsiveDeviceHandler != null)
                UnresponsiveDeviceConnected += unresponsiveDeviceHandler;
            _streamDisco = streamDisco;

            foreach (var byteStream in streamDisco.GetAvailableItems())
                AddDeviceImpl(byteStream);

            streamDisco.ItemArrived += streamDisco_ItemArrived;
            streamDisco.ItemRemoved += streamDisco_ItemRemoved;
        }

        void streamDisco_ItemArrived(object sender, IMessageStream<byte[]> e)
        {
            AddDeviceImpl(e);
        }

        void streamDisco_ItemRemoved(object sender, IMessageStream<byte[]> e)
        {
            RemoveDeviceImpl(e);
        }

        /// <summary>
        /// Byte-stream entry: wraps the stream, asks the device for its identity, and drops a
        /// silent device before any USB negotiation.
        /// </summary>
        void AddDeviceImpl(IMessageStream<byte[]> byteStream)
        {
            // This is the entry point for microscopes
            // Now that getting a valid dolphin (or bufeo, or boto) is determined by 
            // the connection and not the value of ISCFDeviceInfo.Model,
            // some newer models show extra description in the model name.
            if (!Items.ContainsKey(byteStream.ConnectionString))
            {
                var msgStream = SCFBinaryMsgStream.Get(byteStream);
                // PopulateDeviceInfo sends MOD, SNO and VER, retrying each once with a longer
                // timeout, and sets IsNotResponding when the retry still gets no answer.
                SCFUtils.PopulateDeviceInfo(msgStream);
                if (msgStream.IsNotResponding)
                {
	                if (UnresponsiveDeviceConnected != null)
						UnresponsiveDeviceConnected(this, EventArgs.Empty);
                    msgStream.Dispose();
                    return;
                }
                if (NegotiateUSBSpeed(msgStream))
                {
                    Logger.Debug("Creating new DolphinDevInterface on \"{0}\"", byteStream.ConnectionString);

                    // The interface is built on the original byteStream; msgStream served only for
                    // probing and negotiation.
                    var dev = new DolphinDevInterface(byteStream);
                    AddItem(dev);
                }
                else
                    msgStream.Dispose();
            }
        }

        void streamDisco2_ItemArrived(object sender, ISCFBinaryMsgStream e)
        {
            AddDeviceImpl(e);
        }

        void streamDisco2_ItemRemoved(object sender, ISCFBinaryMsgStream e)
        {
            RemoveDeviceImpl(e);
        }

        /// <summary>
        /// this adds an actual microscope (so that it can be used to perform cnx
        /// </summary>
        /// <param name="msgStream"></param>
        void AddDeviceImpl(ISCFBinaryMsgStream msgStream)
        {
            // Only the three P5000i-family types are handled here and in RemoveDeviceImpl; a
            // stream of any other device type is ignored.
            var devType = ((ISCFDeviceInfo)msgStream).DeviceType;
            if(devType != SCFDeviceType.Dolphin && devType != SCFDeviceType.Bufeo && devType != SCFDeviceType.Boto)
                return;

            if (Items.ContainsKey(msgStream.ConnectionString))
                return;

            // A false result means the device was reset or did not respond, so the stream is
            // disposed and nothing is added. Non-USB streams always get true.
            if (NegotiateUSBSpeed(msgStream))
            {
                Logger.Debug("Creating new DolphinDevInterface on \"{0}\"", msgStream.ConnectionString);
                
                var dolphinDevInt = new DolphinDevInterface(msgStream);
                AddItem(dolphinDevInt);
            }
            else
                msgStream.Dispose();
        }

        /// <summary>
        /// Returns true when the stream can be used at its current speed, and false when the device
        /// was told to reset or did not respond. The temporary interface and host exist only for
        /// this exchange.
        /// </summary>
        bool NegotiateUSBSpeed(ISCFBinaryMsgStream stream)
        {
            if (stream.ConnectionType != ConnectionType.USB)
                return true;

            bool result = true;
            Logger.Trace("=========================NEGOTIATING USB SPEED=====================================");
            try
            {
                var tempInterface = new DolphinDevInterface(stream);
                var host = new DolphinDeviceHost(tempInterface);
                if (host.IsNotResponding)
                {
	                if (UnresponsiveDeviceConnected != null)
						UnresponsiveDeviceConnected(this, EventArgs.Empty);
                    result = false;
                }
                else
                {
                    USBConnectMode? connectMode;
                    // Firmware without connect-mode support is treated as AUTO. A supported query
                    // that yields no value falls back to FULL, which leaves the speed alone and
                    // keeps the result true.
                    if (host.IsUSBConnectModeSupported)
                    {
                        connectMode = host.USBConnectMode;
                        Logger.Trace("USBConnectMode = " + connectMode);
                    }
                    else
                    {
                        connectMode = USBConnectMode.AUTO;
                        Logger.Trace("USBConnectMode not supported. Defaulting to AUTO.");
                    }
                    if (!connectMode.HasValue)
                        connectMode = USBConnectMode.FULL;
                    
                    // the auto, full, etc modes are used when the device is powered up.
                    // Otherwise, rely on the system environment variable p5kForceFS.
                    switch (connectMode.Value)
                    {
                        case USBConnectMode.FULL:
                            break;
                        case USBConnectMode.AUTO:
                            result = AutoNegotiateSpeed(host);
                            break;
                        // HIGH keeps the current speed only if the device unlocks; otherwise the
                        // device is reset to full speed and the result is false.
                        case USBConnectMode.HIGH:
                            if (!host.TryUnlock())
                            {
                                result = ForceFullSpeed(host);
                            }
                            break;
                    }
                }
                // Both detaches run after the unresponsive case and after each switch branch, so
                // neither temporary object stays attached to the stream the caller then wraps or
                // disposes.
                tempInterface.Detach(false);
                host.Detach();

            }
            finally
            {
                Logger.Trace("====================FINISHED NEGOTIATING USB SPEED===================================");
            }
            return result;
        }

        /// <summary>
        /// Decides the speed for AUTO mode and returns false whenever it resets the device.
        /// Firmware whose version cannot be read or is below MinRSUVersion is left alone and
        /// returns true.
        /// </summary>
        bool AutoNegotiateSpeed(DolphinDeviceHost deviceHost)
        {
            Version version;
            var speed = USBSpeed.FS;
            var newSpeed = USBSpeed.FS;
            // The match is case-insensitive, so "TRUE" also counts; an unset variable gives null,
            // which does not match.
            var forceFS = String.Compare(Environment.GetEnvironmentVariable("p5kForceFS"), "true", true) == 0;

            if (deviceHost.GetVersion(out version) && version >= DolphinDeviceHost.MinRSUVersion)
            {
                deviceHost.GetSpeed(out speed);
                // Once p5kForceFS is set in this process, a high-speed device is pushed back to FS
                // and a full-speed one is accepted as it is.
                if (forceFS)
                    return speed == USBSpeed.HS ? ForceFullSpeed(deviceHost) : true;
                int count = 0;
                bool failure = false;
                if (deviceHost.TryUnlock())
                {

                    if (!deviceHost.GetHighSpeedFailure(out failure))
                    {
                        Logger.Error("Unable to get high speed failure count from device");
                        return ForceFullSpeed(deviceHost);
                    }
                    if (!deviceHost.GetResetCount(out count))
                    {
                        Logger.Error("Unable to get reset count from device");
                        return ForceFullSpeed(deviceHost);
                    }
                    // Any recorded reset or high-speed failure sets p5kForceFS, so later
                    // negotiations in this process take the forceFS branch above.
                    if (count > 0 || failure)
                        Environment.SetEnvironmentVariable("p5kForceFS", "true");

                    // Upgrades to HS only from FS with zero resets and no failure. Example: FS,
                    // count 0 and no failure give HS, so the device is reset to HS and false is
                    // returned. HS with count 2 keeps HS and returns true after setting
                    // p5kForceFS, so the next negotiation forces FS.
                    newSpeed = (speed == USBSpeed.FS && count == 0 && failure == false) ? USBSpeed.HS : speed;
                }
                else
                {
                    return ForceFullSpeed(deviceHost);
                }
                if (newSpeed != speed)
                {
                    Logger.Trace("Resetting device to {0}", newSpeed);
                    deviceHost.ResetUSB(newSpeed.ToString());
                    if (newSpeed == USBSpeed.FS)
                        Environment.SetEnvironmentVariable("p5kForceFS", "true");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sets p5kForceFS first so any later negotiation in this process keeps full speed, then
        /// requests FS and always returns false.
        /// </summary>
        bool ForceFullSpeed(DolphinDeviceHost deviceHost)
        {
            Environment.SetEnvironmentVariable("p5kForceFS", "true");
            deviceHost.ResetUSB(USBSpeed.FS.ToString());
            return false;
        }

        /// <summary>
        /// The device is disposed before RemoveItem. A connection that was never added, such as one
        /// dropped as unresponsive, is ignored.
        /// </summary>
        void RemoveDeviceImpl(IMessageStream<byte[]> byteStream)
        {
            // This is the exit point for microscopes
            if (Items.ContainsKey(byteStream.ConnectionString))
            {
                // Both add paths store only DolphinDevInterface objects, so the cast holds for
                // items this class added.
                var dev = (DolphinDevInterface)Items[byteStream.ConnectionString];
                dev.Dispose();

                Logger.Debug("Removing DolphinDevInterface on COM port \"{0}\"", byteStream.ConnectionString);
                RemoveItem(dev);
            }
        }

        void RemoveDeviceImpl(ISCFBinaryMsgStream msgStream)
        {
            var devType = ((ISCFDeviceInfo)msgStream).DeviceType;
            if (devType != SCFDeviceType.Dolphin && devType != SCFDeviceType.Bufeo && devType != SCFDeviceType.Boto)
                return;

            if (!Items.ContainsKey(msgStream.ConnectionString))
                return;

            var dev = (DolphinDevInterface)Items[msgStream.ConnectionString];
            dev.Dispose();

            Logger.Debug("Removing DolphinDevInterface on \"{0}\"", msgStream.ConnectionString);

            RemoveItem(dev);
        }

        /// <summary>
        /// Disposes each stored item that implements IDisposable and empties Items directly rather
        /// than through RemoveItem.
        /// </summary>
        public void Dispose()
        {
            foreach (var dev in Items.Values.OfType<IDisposable>())
                dev.Dispose();
            Items.Clear();
        }

        private IDiscovery<IMessageStream<byte[]>> _streamDisco;
        private IDiscovery<ISCFBinaryMsgStream> _streamDisco2;
    }
}
