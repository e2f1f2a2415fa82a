/*
 * Wraps a discovered DirectFiberLib analog camera so it can be passed where an
 * IMicroscopeDevInterface is expected; AnalogMicroscope reads the camera and the connection path
 * ID from it. The connection path is the camera's hash code, or 0 when there is no camera. All
 * connection, messaging and event members of the explicit interfaces throw NotSupportedException,
 * except ConnectionPathID, ModelInfo (which returns null) and Dispose.
 */
using System;
using DirectFiberLib;
using EVTARA.FIT.Devices;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    class AnalogMicroscopeDevInterface : IMicroscopeDevInterface
    {
        public AnalogMicroscopeDevInterface(ICamera DFLibCamera, object discoverer)
        {
            this.DFLibCamera = DFLibCamera;
            if (DFLibCamera != null)
            {
                // The ID is boxed as an int, and only the camera object's hash code identifies the
                // connection.
                this.ConnectionPathID = DFLibCamera.GetHashCode();
            }
            else
            {
                this.ConnectionPathID = 0;
            }
            this.Discoverer = discoverer;
        }

        public ICamera DFLibCamera { get; private set; }

        #region IDeviceInterface implementation
        public object ConnectionPathID
        {
            get;
            private set;
        }
        void IDeviceInterface.Connect()
        {
            throw new NotSupportedException();
        }

        void IDeviceInterface.Disconnect()
        {
            throw new NotSupportedException();
        }

        bool IDeviceInterface.IsConnected
        {
            get { throw new NotSupportedException(); }
        }

        bool IDeviceInterface.IsDisposed
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// The explicit interface member returns the same boxed value as the public property.
        /// </summary>
        object IDeviceInterface.ConnectionPathID
        {
            get { return ConnectionPathID; }
        }

        string IDeviceInterface.ModelInfo
        {
            get { return null; }
        }

        event EventHandler IDeviceInterface.Disconnected
        {
            add { throw new NotSupportedException(); }
            remove { throw new NotSupportedException(); }
        }
        #endregion

        #region ISendInterfaceMessage implementation
        bool ISendInterfaceMessage.SendInterfaceMessage(InterfaceMessage msg)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region IInterfaceMessageReceived implementation
        event EventHandler<InterfaceMessageEventArgs> IInterfaceMessageReceived.InterfaceMessageReceived
        {
            add { throw new NotSupportedException(); }
            remove { throw new NotSupportedException(); }
        }
        #endregion

        #region IDisposable implementation
        /// <summary>
        /// Dispose only drops the discoverer reference. The camera itself is stopped and released
        /// by AnalogMicroscope's own Dispose.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.Discoverer = null;
        }
        #endregion

        #region IDiscoverable implementation
        public object Discoverer { get; private set; }
        #endregion
    }
}
