/*
 * Bundles several transport links of one device, held under the names "USB", "TCP" and "BT", into
 * one routed SCF message stream. AddStream and RemoveStream wrap the base router's bookkeeping:
 * they subscribe to or unsubscribe from each link's exception and heartbeat events, which the
 * private handlers re-raise as this object's own events. They also raise ConnectionTypeChanged
 * whenever the change alters the combined connection type. Identity values (type, model, serial,
 * firmware) are set once through internal setters, while HardwareID and DeviceFamily are read live
 * from the first SCF link.
 */
using System;
using System.Linq;
using System.ComponentModel;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Adapters;

namespace EVTARA.FIT.SmartClassFiber
{
    public class SCFCompositeStream : StreamRouter<SCFBinaryMessage>, ISCFBinaryMsgStream
    {
        public event EventHandler<ExceptionEventArgs> InputProcException;
        public event EventHandler<ExceptionEventArgs> OutputProcException;

        /// <summary>
        /// The base connection type is read before the add, so a changed combined type can be
        /// detected afterwards. Both reads use base.ConnectionType, not the override, so the added
        /// Network flag plays no part in the comparison. Only links that implement
        /// ISCFBinaryMsgStream get their events forwarded.
        /// </summary>
        public override void AddStream(string name, IMessageStream<SCFBinaryMessage> stream)
        {
            var prevConnectionType = base.ConnectionType;
            base.AddStream(name, stream);
            var scfStream = stream as ISCFBinaryMsgStream;
            if (scfStream != null)
            {
                scfStream.OutputProcException += stream_OutputProcException;
                scfStream.InputProcException += stream_InputProcException;
                scfStream.LostHeartbeat += stream_LostHeartbeat;
                scfStream.RegainedHeartbeat += stream_RegainedHeartbeat;
            }
            if (prevConnectionType != base.ConnectionType)
            {
                if (ConnectionTypeChanged != null)
                {
                    ConnectionTypeChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Unsubscribing happens before base.RemoveStream, while StreamMap still holds the link
        /// under this name. For an unknown name nothing is unsubscribed, and the result is whatever
        /// the base returns.
        /// </summary>
        public override bool RemoveStream(string name)
        {
            var prevConnectionType = base.ConnectionType;
            if (StreamMap.ContainsKey(name))
            {
                var scfStream = StreamMap[name] as ISCFBinaryMsgStream;
                if (scfStream != null)
                {
                    scfStream.OutputProcException -= stream_OutputProcException;
                    scfStream.InputProcException -= stream_InputProcException;
                    scfStream.LostHeartbeat -= stream_LostHeartbeat;
                    scfStream.RegainedHeartbeat -= stream_RegainedHeartbeat;
                }
            }
            bool res = base.RemoveStream(name);
            if (prevConnectionType != base.ConnectionType)
            {
                if (ConnectionTypeChanged != null)
                {
                    ConnectionTypeChanged(this, EventArgs.Empty);
                }
            }
            return res;
        }

        /// <summary>
        /// Each forwarder passes on the original sender and args, so subscribers can tell which
        /// link raised the event.
        /// </summary>
        void stream_InputProcException(object sender, ExceptionEventArgs e)
        {
            if (InputProcException != null)
            {
                InputProcException(sender, e);
            }
        }

        void stream_OutputProcException(object sender, ExceptionEventArgs e)
        {
            if (OutputProcException != null)
            {
                OutputProcException(sender, e);
            }
        }

        /// <summary>
        /// The same CancelEventArgs instance goes through, so a Cancel set by a subscriber here is
        /// visible to the link that raised it.
        /// </summary>
        void stream_LostHeartbeat(object sender, CancelEventArgs e)
        {
            if (LostHeartbeat != null)
            {
                LostHeartbeat(sender, e);
            }
        }

        void stream_RegainedHeartbeat(object sender, EventArgs e)
        {
            if (RegainedHeartbeat != null)
            {
                RegainedHeartbeat(sender, e);
            }
        }

        /// <summary>Detaches every link (and, if recursive, the streams below them).</summary>
        public void Detach(bool recursive = true)
        {
            // Links that do not implement IDetachable are skipped.
            foreach (var stream in StreamMap.Values.OfType<IDetachable>())
                stream.Detach(recursive);
        }

        public void ShowDiagWindow(bool show)
        {
            foreach (var stream in StreamMap.Values.OfType<ISCFBinaryMsgStream>())
            {
                stream.ShowDiagWindow(show);
            }
        }


        public override string ConnectionString
        {
            // Makes the device serial number serve as the connection string.
            get { return SerialNumber; }
        }

        /// <summary>
        /// Adds the Network flag whenever TCP is present. For example, a base value of USB|TCP
        /// comes back as USB|TCP|Network.
        /// </summary>
        public override ConnectionType ConnectionType
        {
            get
            {
                var connectionType = base.ConnectionType;
                if (connectionType.HasFlag(ConnectionType.TCP))
                {
                    connectionType |= ConnectionType.Network;
                }
                return connectionType;
            }
        }

        public event CancelEventHandler LostHeartbeat;

        public event EventHandler RegainedHeartbeat;

        public event EventHandler ConnectionTypeChanged;

        public ISCFBinaryMsgStream USBStream
        {
            // The as cast gives null when the "USB" link is not an ISCFBinaryMsgStream.
            get { return StreamMap.Get("USB") as ISCFBinaryMsgStream; }
        }

        public ISCFBinaryMsgStream TCPStream
        {
            get { return StreamMap.Get("TCP") as ISCFBinaryMsgStream; }
        }

        public ISCFBinaryMsgStream BTStream
        {
            get { return StreamMap.Get("BT") as ISCFBinaryMsgStream; }
        }

        #region ISCFDeviceInfo Members

        /// <summary>
        /// These four are copied from the first link when the composite is built and are not
        /// updated when later links are added.
        /// </summary>
        public SCFDeviceType DeviceType { get; internal set; }

        public string Model { get; internal set; }

        public string SerialNumber { get; internal set; }

        public Version FirmwareVersion { get; internal set; }

        #endregion

        #region IDeviceInfo Members

        DateTime? EVTARA.FIT.Devices.IDeviceInfo.CalibrationDate
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>The device family of the first link (Unknown when there is none).</summary>
        public EVTARA.FIT.Devices.DeviceFamily DeviceFamily
        {
            // Takes the first SCF link in StreamMap enumeration order and falls back to the enum
            // default when there is no such link.
            get { return StreamMap.Values.OfType<ISCFBinaryMsgStream>().Select(s => s.DeviceFamily).FirstOrDefault(); }
        }

        public EVTARA.FIT.Devices.HardwareID HardwareID
        {
            get
            {
                // The default-constructed HardwareID is returned when no link implements
                // ISCFBinaryMsgStream.
                Devices.HardwareID hardwareID = new Devices.HardwareID();
                var stream = StreamMap.Values.OfType<ISCFBinaryMsgStream>().FirstOrDefault();
                if (stream != null)
                {
                    hardwareID = stream.HardwareID;
                }
                return hardwareID;
            }
        }

        #endregion
    }
}
