/*
 * Watches HID connections of OPM devices and keeps at most one of them connected, logging all
 * traffic on it as timestamped hex lines. InitDiscovery has to run before anything connects. It
 * builds the stream discovery and a device-interface discovery on top of it, connects the first
 * stream already present, then listens for arrivals and removals. A new stream is taken only when
 * none is current. When the current stream is removed, the code disconnects and switches to any
 * other stream still available. Connect pairs the stream with the device interface that has the
 * same connection path and wraps it in an OPMDeviceHost used for unlocking.
 */
using System;
using System.Linq;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.USBPowerMeter;
using System.Text;

namespace EVTARA.FIT.Engineering
{
    public class OPMCommTest : IDisposable
    {
        #region Discovery and initialization related

        HIDByteStreamDiscovery _streamDisco;
        MinnowDeviceInterfaceDiscovery2 _devIntDisco;

        public OPMCommTest()
        {
        }

        public void InitDiscovery()
        {
            // The factory turns each discovered HID path into a HIDByteStream tagged with the OPM
            // device family.
            _streamDisco = new HIDByteStreamDiscovery(OPMHardwareIDs.Minnow, OPMByteStreamFactory);
            _devIntDisco = new MinnowDeviceInterfaceDiscovery2(_streamDisco);

            // go through available streams (currently connected OPM)
            foreach (var s in _streamDisco.GetAvailableItems())
            {
                // Only the first stream connects; the rest are ignored because _curStream is then
                // set.
                OnStreamArrived(s);
            }

            // add listener
            _streamDisco.ItemArrived += opmUsbStream_ItemArrived;
            _streamDisco.ItemRemoved += opmUsbStream_ItemRemoved;
        }

        #endregion


        #region Event handler for USB stream arrival/removal

        HIDByteStream _curStream;
        OPMDeviceHost _curDevice;

        void opmUsbStream_ItemArrived(object sender, HIDByteStream e)
        {
            OnStreamArrived(e);
        }

        void opmUsbStream_ItemRemoved(object sender, HIDByteStream e)
        {
            OnStreamRemoved(e);
        }

        static HIDByteStream OPMByteStreamFactory(HIDConnectionInfo info)
        {
            return new HIDByteStream(info.HIDPath, EVTARA.FIT.Devices.DeviceFamily.OPM, "Minnow");
        }

        void OnStreamArrived(HIDByteStream stream)
        {
            // Only one stream at a time; other devices wait until the current one is removed.
            if (_curStream == null)
                Connect(stream);
        }

        void OnStreamRemoved(HIDByteStream stream)
        {
            // Matched by ConnectionString, so removing a device that is not current changes
            // nothing.
            if (_curStream != null && _curStream.ConnectionString == stream.ConnectionString)
            {
                Disconnect();

                // check other connected streams and reconnect, if any
                var availList = _streamDisco.GetAvailableItems();
                var anotherBss = availList.FirstOrDefault();
                // The first remaining stream, if any, becomes current and gets its own device
                // host.
                if (anotherBss != null)
                    Connect(anotherBss);
            }
        }
        #endregion

        void Connect(HIDByteStream stream)
        {
            _curStream = stream;
            _curStream.MessageSent += stream_MessageSent;
            _curStream.MessageReceived += stream_MessageReceived;

            // The device interface is found by comparing its ConnectionPathID with the stream's
            // ConnectionString.
            var devInt = _devIntDisco.GetAvailableItems().FirstOrDefault(i => stream.ConnectionString.Equals(i.ConnectionPathID));
            _curDevice = new OPMDeviceHost(devInt);
        }

        void Disconnect()
        {
            if (_curStream != null)
            {
                // Handlers are removed before disposal, so a stream being torn down no longer
                // raises log lines here.
                _curStream.MessageSent -= stream_MessageSent;
                _curStream.MessageReceived -= stream_MessageReceived;

                _curDevice.Dispose();
                _curDevice = null;

                _curStream.Dispose();
                _curStream = null;
            }
        }

        void stream_MessageSent(object sender, byte[] bytes)
        {
            // Uses the pattern "MM/dd HH:mm:ss.fff<tab>Write: <hex>". With no subscriber, the line
            // goes to the console instead.
            var msg = string.Format("{0:MM/dd HH:mm:ss.fff}\tWrite: {1}", DateTime.Now, FormatByteArray(bytes));
            if (DeviceMessageLogged != null)
                DeviceMessageLogged.Invoke(this, msg);
            else
                Console.WriteLine(msg);
        }

        void stream_MessageReceived(object sender, byte[] bytes)
        {
            var msg = string.Format("{0:MM/dd HH:mm:ss.fff}\tRead:  {1}", DateTime.Now, FormatByteArray(bytes));
            if (DeviceMessageLogged != null)
                DeviceMessageLogged.Invoke(this, msg);
            else
                Console.WriteLine(msg);

            // The raw bytes are passed on after the line is logged.
            if (MessageReceived != null)
                MessageReceived.Invoke(this, bytes);
        }

        static string FormatByteArray(byte[] bytes)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                // Bytes {0x0A, 0xFF} give "0A FF " and are trimmed to "0A FF"; an empty array
                // gives "".
                sb.AppendFormat("{0:X2} ", bytes[i]);
            }

            return sb.ToString().TrimEnd();
        }

        public bool IsConnected
        {
            get
            {
                // A stream can be current yet no longer open.
                return (_curStream != null) && _curStream.IsOpen;
            }
        }

        public bool IsUnlocked
        {
            get
            {
                return (_curDevice != null) && _curDevice.IsUnlocked;
            }
        }

        public bool TryUnlockDevice()
        {
            return (_curDevice != null) && _curDevice.TryUnlock();
        }

        /// <summary>
        /// A single byte is sent as a one-element array.
        /// </summary>
        public void Send(byte msg)
        {
            if (_curStream != null)
                _curStream.Send(new byte[] { msg });
        }

        public void Send(byte[] msg)
        {
            if (_curStream != null)
                _curStream.Send(msg);
        }

        public event EventHandler45<byte[]> MessageReceived;
        public event EventHandler45<string> DeviceMessageLogged;

        #region IDisposable Members

        /// <summary>
        /// Also works without InitDiscovery; every step checks for null and then does nothing.
        /// </summary>
        public void Dispose()
        {
            Disconnect();

            if (_streamDisco != null)
            {
                _streamDisco.ItemArrived -= opmUsbStream_ItemArrived;
                _streamDisco.ItemRemoved -= opmUsbStream_ItemRemoved;

                _streamDisco.Dispose();
                _streamDisco = null;
            }

            _devIntDisco = null;
        }

        #endregion
    }
}
